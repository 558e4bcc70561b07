/*
 * Contract for layout process templates, with their stored file bytes and a per-user layout.
 */
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Domain.Layouts;

namespace Pelvonor.Product.Guru.Application
{
    public interface ILayoutTemplateServices
    {
        Task<LayoutProcess> Get(Guid id);
        Task<IEnumerable<LayoutProcess>> GetByTenant(Guid tenantId);
        Task<Tuple<LayoutProcess, byte[]>> GetFile(Guid id);
        Task<LayoutProcess> Create(LayoutProcess process, string content);

        Task<LayoutProcess> Update(LayoutProcess process);

        /// <summary>
        /// Delete needs the author as well as the id.
        /// </summary>
        Task<bool> Delete(Guid id,string author);

        Task<byte[]> GetUserLayout();
    }
}
