/*
 * An empty subclass of GenericStateService closed over User, with no members of its own.
 */
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Chat.StateServices.Base;

namespace Pelvonor.Product.Guru.Chat.StateServices.Modals;

public class EditUserModalStateService : GenericStateService<User>
{
}
