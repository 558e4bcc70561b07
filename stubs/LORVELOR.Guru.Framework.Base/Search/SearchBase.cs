// Replacement for the maker's framework (LORVELOR.Guru.Framework.Base), which cannot be had: the base of every search index document.
namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.Search
{
    public abstract class SearchBase
    {
        public string id { get; set; }
    }
}
