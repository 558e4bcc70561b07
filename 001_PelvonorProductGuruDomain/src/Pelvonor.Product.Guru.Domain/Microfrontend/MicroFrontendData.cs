/*
 * Generic context for a micro-frontend: app, country, account code, tenant, user and area, plus
 * claims, pages, features and a query list of T.
 */
namespace Pelvonor.Product.Guru.Domain.Microfrontend
{
    public class MicroFrontendData<T>
    {
        /// <summary>
        /// All four collections start empty so callers can add items without null checks, while the
        /// string fields stay null until set.
        /// </summary>
        public MicroFrontendData()
        {
            Claims = new Dictionary<string,string>();
            Pages= new List<string>();
            Query = new List<T>();
            Features= new List<string>();
        }
        public string AppName { get; set; }
        public string Country { get; set; }
        public string AccountCode { get; set; }
        public string Tenant { get; set; }
        public String UserName { get; set; }
        public string Area { get; set; }
        public Dictionary<string,string> Claims { get; set;}

        public List<string> Pages { get; set;}
        public List<string> Features { get; set; }
        public List<T> Query { get; set; }
    }
}
