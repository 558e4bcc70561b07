/*
 * Carries a table's page, page size, sort, and search text, together with the bot and tenant whose
 * rows it asks for.
 */
namespace Pelvonor.Product.Guru.Domain.APIModels
{
    public class TablePaginationState
    {
        public int Page { get; set; }
        public int PageSize { get; set; }
        public string SortLabel { get; set; }
        public SortDirection SortDirection { get; set; }
        public string SearchText { get; set; }
        public Guid ContactBotId { get; set; }
        public Guid TenantId { get; set; }
    }
}
