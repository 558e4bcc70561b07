namespace Pelvonor.Product.Guru.Domain
{
    public enum KnowledgeBaseType
    {
        Files = 0,
        Cosmos = 1
    }
}
