namespace Pelvonor.Product.Guru.Chat.Shared.Component
{
    public partial class LoadingSkeleton
    {
    }
}
