/*
 * Lists the sort orders a request can ask for, each tagged with a Description text.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace Pelvonor.Product.Guru.Domain.APIModels
{
    public enum SortDirection
    {
        /// <summary>
        /// None has an empty Description, unlike the ASC and DESC texts of the other two values.
        /// </summary>
        [Description("")]
        None = 0,
        [Description("ASC")]
        Ascending = 1,
        [Description("DESC")]
        Descending = 2,
    }
}
