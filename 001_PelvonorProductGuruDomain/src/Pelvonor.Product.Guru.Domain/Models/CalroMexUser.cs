using Newtonsoft.Json;

namespace Pelvonor.Product.Guru.Domain
{
    public class CalroMexUser
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("mail")]
        public string Email { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        /// <summary>
        /// JSON givenName binds to Name and surname to LastName. Renaming the properties keeps
        /// binding, but changing the attribute strings breaks it.
        /// </summary>
        [JsonProperty("givenName")]
        public string Name { get; set; }

        [JsonProperty("surname")]
        public string LastName { get; set; }

        [JsonProperty("preferredLanguage")]
        public string Language { get; set; }
    }
}
