/*
 * Contract to process prompt data and list it, optionally by bot name.
 */
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Application
{
    public interface IPromptDataServices
    {
        Task ProcessData(PromptData data);

        Task<List<PromptData>> GetAll(string botName = "");
    }
}
