/*
 * Declares ExcelDataDescriptor calls. Create and update return nullable results, while the two
 * lookups, by descriptor Guid or by file upload Guid, are declared non-nullable.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.ApiServices
{
	public interface IExcelDataDescriptorApiServices
    {
        Task<ExcelDataDescriptor?> Create(ExcelDataDescriptor excelDataDescriptor);
        Task<ExcelDataDescriptor?> Update(ExcelDataDescriptor excelDataDescriptor);
        Task<ExcelDataDescriptor> GetById(Guid excelDataDescriptorId);
        Task<ExcelDataDescriptor> GetByFileUploadId(Guid fileUploadId);
    }
}
