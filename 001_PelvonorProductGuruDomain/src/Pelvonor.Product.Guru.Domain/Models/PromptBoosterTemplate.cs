namespace Pelvonor.Product.Guru.Domain
{
    /// <summary>
    /// Unlike the stored types here, this does not derive from CosmosDbBase, so it declares its own
    /// Id.
    /// </summary>
    public class PromptBoosterTemplate
    {
        public Guid Id { get; set; }
        public string Prompt { get; set; }
        public string ExpectedValue { get; set; }
    }
}
