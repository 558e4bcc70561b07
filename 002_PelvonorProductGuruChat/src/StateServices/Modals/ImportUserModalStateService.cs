/*
 * An empty subclass of GenericStateService closed over bool, with no members of its own.
 */
using Pelvonor.Product.Guru.Chat.StateServices.Base;

namespace Pelvonor.Product.Guru.Chat.StateServices.Modals;

public class ImportUserModalStateService : GenericStateService<bool>
{
}
