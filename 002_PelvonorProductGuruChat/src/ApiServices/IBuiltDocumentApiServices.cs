/*
 * Declares async operations for built documents: creating one from the record plus raw template
 * bytes, listing them, downloading one as a string, and deleting by id.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;

using System.Threading.Tasks;
using Pelvonor.Product.Guru.Chat.Models;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.ApiServices
{
	public interface IBuiltDocumentApiServices
	{
		Task<BuiltDocument> Create(BuiltDocument document, byte[] templateContent);

		Task<List<BuiltDocument>?> Get();

		Task<string> DownloadBuiltDocument(Guid id);

		Task<bool> Delete(Guid id);
	}
}
