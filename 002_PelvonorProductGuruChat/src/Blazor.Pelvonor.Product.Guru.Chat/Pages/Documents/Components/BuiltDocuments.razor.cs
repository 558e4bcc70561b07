using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using MudBlazor;
using Pelvonor.Product.Guru.Application.Models.Resquest.Documents;
using Pelvonor.Product.Guru.Chat.Models;

namespace Pelvonor.Product.Guru.Chat.Pages.Documents.Components;

public partial class BuiltDocuments
{
    private MudTable<BuiltDocumentViewModel>? builtDocumentsTable;
    private bool isLoading = true;
    private MudTextField<string>? searchField;
    private bool _isDragging = false;
    private ElementReference dropZoneElement;
    private int selectedLanguageIndex = 0;

    private readonly string[] languages =
    [
        "Português",
        "Inglês",
        "Electrónico",
        "Mobile",
        "Todos os itens"
    ];
}
