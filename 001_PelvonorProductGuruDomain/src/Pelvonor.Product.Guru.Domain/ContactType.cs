/*
 * Kinds of contact, with explicit values Bot 0, Expert 1 and User 2.
 */
namespace Pelvonor.Product.Guru.Domain
{
    public enum ContactType
    {
        Bot = 0,
        Expert = 1,
        User = 2,
    }
}
