/*
 * Declares one async lookup of comparison-file details by message id, whose result may be null.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

using Pelvonor.Product.Guru.Chat.Models;
using Pelvonor.Product.Guru.Domain.Plugins.Compare;

namespace Pelvonor.Product.Guru.Chat.ApiServices
{
	public interface IPluginApiServices
	{
        Task<CompareFileDetail?> GetCompareFileDetail(Guid messageId);
	}
}
