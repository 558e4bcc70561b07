/*
 * Contract for built documents: create one from a base64 template, list them by tenant, fetch one
 * with its bytes, build one, or delete one.
 */
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Application;

public interface IBuiltDocumentServices
{
    Task<BuiltDocument> Create(BuiltDocument document, string base64TemplateContent);

    Task<List<BuiltDocument>> GetAll(Guid tenantId);

    Task<Tuple<BuiltDocument, byte[]>> GetBuiltDocument(Guid id);

    Task<bool> BuiltDocument(Guid id);

    Task<bool> Delete(Guid id);

}
