/*
 * Renders a modal for reviewing and editing how an Excel data descriptor's worksheets and columns
 * are described, then sends the result through the descriptor API service. The render tree is
 * built by hand. The body holds one expandable panel per worksheet, each with a paged table of its
 * columns, and the footer holds submit and close buttons. Row editors write straight into the
 * column objects of DataDescriptor, so submitting sends that same edited object. The captured
 * Modal reference, Instance, carries the loading flag that the submit handler toggles and the
 * footer reads.
 */
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Shared.Component;
using Pelvonor.Product.Guru.Domain;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Pelvonor.Product.Guru.Chat.ApiServices;
using MudBlazor;

namespace Pelvonor.Product.Guru.Chat.Pages.ChatBots.Modals;

public class ModalExcelDescriptor : ComponentBase
{
    private Guid _formId = Guid.NewGuid();
    /// <summary>
    /// Assigned by the reference capture in BuildRenderTree. The handlers and footer use it to
    /// reach IsLoading and Close.
    /// </summary>
    public Modal Instance { get; set; }
    public ExcelDataDescriptor DataDescriptor { get; set; }
    /// <summary>
    /// Keys are the SQL column types stored in a column's DataType, and values are the labels shown
    /// in the select. For example, "DECIMAL(18, 4)" is shown as Decimal.
    /// </summary>
    private static Dictionary<string, string> dataTypes = new()
    {
        { "NVARCHAR(MAX)", "Text" },
        { "DECIMAL(18, 4)", "Decimal" },
        { "FLOAT", "Float" },
        { "INT", "Integer" },
    };

    /// <summary>
    /// Looks up the label with the dictionary indexer, which throws KeyNotFoundException for any
    /// string that is not one of the four keys.
    /// </summary>
    Func<string, string> convertFunc = dataType => dataTypes[dataType];

    [Inject] private ClaimsChecker ClaimsChecker { get; set; }
    [Inject]
    private IExcelDataDescriptorApiServices _excelDataDescriptorApiServices { get; set; }

    protected override async Task OnInitializedAsync()
    {

    }

    /// <summary>
    /// Sends the descriptor, already edited in place by the row editors, to the API. IsLoading is
    /// raised for the duration so the footer disables its buttons and shows the in-progress label.
    /// </summary>
    private async Task HandleSubmit()
    {
        Instance.IsLoading = true;
        await _excelDataDescriptorApiServices.Update(DataDescriptor);
        Instance.IsLoading = false;
    }

    /// <summary>
    /// Runs through the OnClose parameter or as the callback given to Instance.Close. Clearing
    /// DataDescriptor makes the body show the spinner until a new descriptor is assigned.
    /// </summary>
    private void HandleClose()
    {
        DataDescriptor = null;
        Instance.IsLoading = false;
    }

    /// <summary>
    /// Sequence numbers are fixed constants that identify each call site for Blazor's diffing. They
    /// need not be contiguous, but each must stay unique, so new calls should take unused numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Modal>(0);
        builder.AddComponentParameter(1, "Id", "modal-excel-descriptor");
        builder.AddComponentParameter(2, "OnClose", EventCallback.Factory.Create(this, HandleClose));
        builder.AddAttribute(3, "Title", (RenderFragment)(title => title.AddMarkupContent(4, "Excel Descriptor Configuration")));
        builder.AddAttribute(5, "Body", (RenderFragment)BuildBody);
        builder.AddAttribute(67, "Footer", (RenderFragment)BuildFooter);
        builder.AddComponentReferenceCapture(83, modal => Instance = (Modal)modal);
        builder.CloseComponent();
    }

    private void BuildBody(RenderTreeBuilder builder)
    {
        if (DataDescriptor == null)
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "style", "width: 100%; text-align: center");
            builder.OpenComponent<MudProgressCircular>(8);
            builder.AddComponentParameter(9, "Color", Color.Default);
            builder.AddComponentParameter(10, "Indeterminate", true);
            builder.AddComponentParameter(11, "Size", Size.Large);
            builder.CloseComponent();
            builder.CloseElement();
        }

        // The panel container is emitted whether or not a descriptor is present.
        // BuildWorksheetPanels adds no panels when the descriptor or its worksheet list is null or
        // empty.
        builder.OpenComponent<MudExpansionPanels>(12);
        builder.AddComponentParameter(13, "MultiExpansion", true);
        builder.AddAttribute(14, "ChildContent", (RenderFragment)BuildWorksheetPanels);
        builder.CloseComponent();
    }

    private void BuildWorksheetPanels(RenderTreeBuilder builder)
    {
        if (DataDescriptor != null && DataDescriptor.Worksheets != null && DataDescriptor.Worksheets.Any())
        {
            foreach (var worksheet in DataDescriptor.Worksheets)
            {
                // The same sequence numbers repeat for every worksheet in the loop, because they
                // mark a source position rather than an item.
                builder.OpenComponent<MudExpansionPanel>(15);
                builder.AddComponentParameter(16, "Text", worksheet.Name);
                builder.AddAttribute(17, "ChildContent", (RenderFragment)(panel => BuildWorksheetTable(panel, worksheet)));
                builder.CloseComponent();
            }
        }
    }

    /// <summary>
    /// The table calls RowTemplate once for each entry in the worksheet's Columns and pages the
    /// rows with BuildPager.
    /// </summary>
    private void BuildWorksheetTable(RenderTreeBuilder builder, WorksSheetExtructure worksheet)
    {
        builder.OpenComponent<MudTable<ColumStructure>>(18);
        builder.AddComponentParameter(19, "Items", worksheet.Columns);
        builder.AddComponentParameter(20, "Hover", true);
        builder.AddComponentParameter(21, "Breakpoint", Breakpoint.Sm);
        builder.AddComponentParameter(22, "LoadingProgressColor", Color.Info);
        builder.AddComponentParameter(23, "Dense", true);
        builder.AddComponentParameter(24, "Striped", true);
        builder.AddComponentParameter(25, "Bordered", true);
        builder.AddComponentParameter(26, "FixedHeader", true);
        builder.AddAttribute(27, "HeaderContent", (RenderFragment)BuildColumnHeaders);
        builder.AddAttribute(39, "RowTemplate", (RenderFragment<ColumStructure>)(column => row => BuildColumnRow(row, column)));
        builder.AddAttribute(64, "PagerContent", (RenderFragment)BuildPager);
        builder.CloseComponent();
    }

    /// <summary>
    /// The header order Name, Alias, Data Type, Description must match the cell order in
    /// BuildColumnRow.
    /// </summary>
    private static void BuildColumnHeaders(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTh>(28);
        builder.AddAttribute(29, "ChildContent", (RenderFragment)(cell => cell.AddContent(30, "Name")));
        builder.CloseComponent();
        builder.OpenComponent<MudTh>(84);
        builder.AddAttribute(85, "ChildContent", (RenderFragment)(cell => cell.AddContent(86, "Alias")));
        builder.CloseComponent();
        builder.OpenComponent<MudTh>(32);
        builder.AddAttribute(33, "ChildContent", (RenderFragment)(cell => cell.AddContent(34, "Data Type")));
        builder.CloseComponent();
        builder.OpenComponent<MudTh>(36);
        builder.AddAttribute(37, "ChildContent", (RenderFragment)(cell => cell.AddContent(38, "Description")));
        builder.CloseComponent();
    }

    private void BuildColumnRow(RenderTreeBuilder builder, ColumStructure column)
    {
        builder.OpenComponent<MudTd>(40);
        builder.AddComponentParameter(41, "DataLabel", "Name");
        // The name is display-only, with underscores shown as spaces: "unit_price" becomes "unit
        // price" while the stored name stays unchanged.
        builder.AddAttribute(42, "ChildContent", (RenderFragment)(cell => cell.AddContent(43, column.Name.Replace("_", " "))));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(87);
        builder.AddComponentParameter(88, "DataLabel", "Alias");
        builder.AddAttribute(89, "ChildContent", (RenderFragment)(cell =>
        {
            cell.OpenComponent<MudTextField<string>>(90);
            cell.AddComponentParameter(91, "Value", column.Alias);
            // Writes the typed alias straight into the column object. Nothing is saved until
            // HandleSubmit sends the whole descriptor.
            cell.AddComponentParameter(92, "ValueChanged", EventCallback.Factory.Create<string>(this, value => column.Alias = value));
            cell.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(45);
        builder.AddComponentParameter(46, "DataLabel", "Data Type");
        builder.AddAttribute(47, "ChildContent", (RenderFragment)(cell =>
        {
            cell.OpenComponent<MudSelect<string>>(48);
            // The select's value stays the SQL type key, and convertFunc turns it into its label
            // for display.
            cell.AddComponentParameter(49, "ToStringFunc", convertFunc);
            cell.AddComponentParameter(50, "Value", column.DataType);
            cell.AddComponentParameter(51, "ValueChanged", EventCallback.Factory.Create<string>(this, value => column.DataType = value));
            cell.AddAttribute(52, "ChildContent", (RenderFragment)BuildDataTypeItems);
            cell.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(58);
        builder.AddComponentParameter(59, "DataLabel", "Description");
        builder.AddAttribute(60, "ChildContent", (RenderFragment)(cell =>
        {
            cell.OpenComponent<MudTextField<string>>(61);
            cell.AddComponentParameter(62, "Value", column.Description);
            cell.AddComponentParameter(63, "ValueChanged", EventCallback.Factory.Create<string>(this, value => column.Description = value));
            cell.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Adds one option per dataTypes entry, using the SQL type key as its value and the display
    /// name as its label.
    /// </summary>
    private static void BuildDataTypeItems(RenderTreeBuilder builder)
    {
        foreach (var dataType in dataTypes)
        {
            builder.OpenComponent<MudSelectItem<string>>(53);
            builder.AddComponentParameter(54, "Value", dataType.Key);
            builder.AddAttribute(55, "ChildContent", (RenderFragment)(item => item.AddContent(56, dataType.Value)));
            builder.CloseComponent();
        }
    }

    private static void BuildPager(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTablePager>(65);
        // Lets the user page the columns 8 or 16 at a time.
        builder.AddComponentParameter(66, "PageSizeOptions", new int[] { 8, 16 });
        builder.CloseComponent();
    }

    private void BuildFooter(RenderTreeBuilder builder)
    {
        builder.OpenElement(68, "button");
        builder.AddAttribute(69, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSubmit));
        // While loading, the submit button is disabled, drops its submit type and reads
        // "Adding..." instead of "Add".
        builder.AddAttribute(70, "style", "cursor: " + (Instance.IsLoading ? "not-allowed" : "pointer"));
        builder.AddAttribute(71, "type", Instance.IsLoading ? "" : "submit");
        builder.AddAttribute(72, "class", "btn btn-action-modal");
        builder.AddAttribute(73, "disabled", Instance.IsLoading);
        builder.AddContent(74, Instance.IsLoading ? "Adding..." : "Add");
        builder.CloseElement();

        builder.OpenElement(76, "button");
        builder.AddAttribute(77, "type", "button");
        builder.AddAttribute(78, "class", "btn btn-cancel-modal");
        // Closes through the Modal's own Close method and hands it HandleClose to run.
        builder.AddAttribute(79, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { Instance.Close(HandleClose); }));
        builder.AddAttribute(80, "style", "cursor: " + (Instance.IsLoading ? "not-allowed" : "pointer"));
        builder.AddAttribute(81, "disabled", Instance.IsLoading);
        builder.AddContent(82, "Close");
        builder.CloseElement();
    }
}
