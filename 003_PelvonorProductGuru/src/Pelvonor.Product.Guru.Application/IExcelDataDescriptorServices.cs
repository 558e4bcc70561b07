/*
 * Contract for the descriptors of Excel file data: plain create, update, fetch and delete, plus
 * building a descriptor from an uploaded workbook and rendering its metadata as text.
 */
using Pelvonor.Product.Guru.Domain;
using System.Threading.Tasks;
using Pelvonor.Product.Guru.Domain.APIModels;
using LORVELOR.Guru.Framework.Base.Office.Excel;

namespace Pelvonor.Product.Guru.Application;

public interface IExcelDataDescriptorServices
{
    Task<ExcelDataDescriptor> Create(ExcelDataDescriptor dataDescriptor);
    Task<ExcelDataDescriptor> Update(ExcelDataDescriptor dataDescriptor);
    Task<ExcelDataDescriptor> GetById(Guid structureId);
    Task<bool> Delete(Guid structureId);
    Task<ExcelDataDescriptor> GetByFileUploadId(Guid fileUploadId);
    /// <summary>
    /// The two overloads differ in input. One takes only a file upload id, and the other takes an
    /// already opened blob stream together with its FileUpload record.
    /// </summary>
    Task<ExcelDataDescriptor> ProcessExcelToDescriptor(Guid fileUploadId);
    Task<ExcelDataDescriptor> ProcessExcelToDescriptor(Stream blob, FileUpload fileUpload);
    Task<ExcelDataDescriptor> GenerateExcelDataDescriptor(DocumentExcelStructure excelStructure, FileUpload fileUpload);
    Task<ExcelDataDescriptor> HandleExcelDescriptorChange(ExcelDataDescriptor dataDescriptor);
    /// <summary>
    /// This is the only synchronous member and returns a text form of a descriptor.
    /// </summary>
    string GetMetadataStr(ExcelDataDescriptor excelStructure);
}
