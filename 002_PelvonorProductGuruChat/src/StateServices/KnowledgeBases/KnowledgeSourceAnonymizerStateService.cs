/*
 * Declares no members and takes all behaviour from GenericStateService closed over bool, whatever
 * type argument T it is given.
 */
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Domain.APIModels;
using Pelvonor.Product.Guru.Chat.ApiServices;
using Pelvonor.Product.Guru.Chat.StateServices.ContactBots;
using Pelvonor.Product.Guru.Chat.StateServices.Base;

namespace Pelvonor.Product.Guru.Chat.StateServices.KnowledgeBases;

public class KnowledgeSourceAnonymizerStateService<T> : GenericStateService<bool>
{
}
