/*
 * Contract that processes one layout, identified by its id.
 */
namespace Pelvonor.Product.Guru.Application.Layouts
{
    public interface IProcessLayoutServices
    {
        Task Process(Guid layoutId);
    }
}
