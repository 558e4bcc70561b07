/*
 * An empty subclass of GenericStateService<T> that adds no members, state or behaviour.
 */
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Chat.StateServices.Base;

namespace Pelvonor.Product.Guru.Chat.StateServices.KnowledgeBases;

public class KnowledgeBaseAdvanceViewStateService<T> : GenericStateService<T>
{
}
