/*
 * Page bounds InitPage and LastPage plus a ReadAllDocument flag.
 */
namespace Pelvonor.Product.Guru.Domain.Interfaces
{
    public interface IDocumentReaderRange
    {
        int InitPage { get; set; }
        int LastPage { get; set; }
        bool ReadAllDocument { get; set; }
    }
}
