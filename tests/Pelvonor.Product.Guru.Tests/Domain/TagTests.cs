using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Tests.Domain
{
    public class TagTests
    {
        /// <summary>
        /// Key and value are trimmed and lower-cased. An empty or null part is left out, and two
        /// set parts join with a colon.
        /// </summary>
        [Theory]
        [InlineData(" Area ", " Sales ", "area:sales")]
        [InlineData(null, " Sales ", "sales")]
        [InlineData("Area", "", "area")]
        [InlineData(null, null, "")]
        public void Body_is_the_lower_trimmed_key_and_value_that_are_set(string key, string value, string body)
        {
            var tag = new Tag { Key = key, Value = value };

            Assert.Equal(body, tag.Body);
        }
    }
}
