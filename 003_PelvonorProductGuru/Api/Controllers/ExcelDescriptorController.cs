/*
 * Manages the column descriptors of an uploaded Excel file under api/ExcelDescriptor, delegating
 * each action to IExcelDataDescriptorServices and wrapping its result as Data or Success. A
 * descriptor can be built from an upload with processExcelToDescriptor, then created, fetched by
 * its own id or by the upload's id, updated and deleted. Every action is open to any authenticated
 * caller, with no role check.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Pelvonor.Product.Guru.Application;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Api.Controllers
{
    /// <summary>The column descriptions of a bot's Excel file.</summary>
    [ApiController]
    [Authorize]
    [Route("api/[controller]")]
    public class ExcelDescriptorController : ControllerBase
    {
        private readonly IExcelDataDescriptorServices _excelDataDescriptorServices;

        public ExcelDescriptorController(IExcelDataDescriptorServices excelDataDescriptorServices)
        {
            _excelDataDescriptorServices = excelDataDescriptorServices;
        }

        [HttpPost("create")]
        public async Task<IActionResult> Create(ExcelDataDescriptor descriptor) => Ok(new { Data = await _excelDataDescriptorServices.Create(descriptor) });

        /// <summary>
        /// A missing descriptor comes back as Ok with null Data, not 404, here and in
        /// getByFileUploadId.
        /// </summary>
        [HttpGet("getById")]
        public async Task<IActionResult> GetById(Guid dataDescriptorId) => Ok(new { Data = await _excelDataDescriptorServices.GetById(dataDescriptorId) });

        /// <summary>
        /// Keyed by the same file upload id that processExcelToDescriptor takes, linking a
        /// descriptor to the file it was read from.
        /// </summary>
        [HttpGet("getByFileUploadId")]
        public async Task<IActionResult> GetByFileUploadId(Guid fileUploadId) => Ok(new { Data = await _excelDataDescriptorServices.GetByFileUploadId(fileUploadId) });

        /// <summary>Saves the change and re-indexes the file when column data types changed.</summary>
        [HttpPost("update")]
        public async Task<IActionResult> Update(ExcelDataDescriptor descriptor) =>
            Ok(new { Data = await _excelDataDescriptorServices.HandleExcelDescriptorChange(descriptor) });

        [HttpGet("delete")]
        public async Task<IActionResult> Delete(Guid dataDescriptorId) => Ok(new { Success = await _excelDataDescriptorServices.Delete(dataDescriptorId) });

        /// <summary>Reads the file's workbook into a new descriptor.</summary>
        [HttpGet("processExcelToDescriptor")]
        public async Task<IActionResult> ProcessExcelToDescriptor(Guid fileUploadId) =>
            Ok(new { Data = await _excelDataDescriptorServices.ProcessExcelToDescriptor(fileUploadId) });
    }
}
