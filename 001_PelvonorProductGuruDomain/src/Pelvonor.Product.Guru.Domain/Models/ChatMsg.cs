using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;

namespace Pelvonor.Product.Guru.Domain
{
    public class ChatMsg : CosmosDbBase
    {
        /// <summary>
        /// Every list and Message start empty rather than null, so references, questions, actions
        /// or alerts can be added straight away. The other strings and PromptId stay null until
        /// set.
        /// </summary>
        public ChatMsg()
        {
            References = new List<SourceReference>();
            NextQuestions = new List<string>();
            PersonalInformation = new List<Entity>();
            Actions = new List<PluginAction>();
            Message = "";
            AlertMessages = new List<AlertMessage>();
        }

        public Guid TenantId { get; set; }

        public string TenantName { get; set; }

        public Guid UserId { get; set; }

        public string UserEmail { get; set; }

        public Guid ContactUserId { get; set; }

        public string ContactName { get; set; }

        public ContactType AuthorType { get; set; }

        public string Message { get; set; }

        public List<PluginAction> Actions { get; set; }

        public ContactType ContactType { get; set; }

        /// <summary>
        /// Nullable, so a message need not point to a prompt. The Guid ids above default to
        /// Guid.Empty instead.
        /// </summary>
        public Guid? PromptId { get; set; }

        public List<SourceReference> References { get; set; }

        public List<Entity> PersonalInformation { get; set; }

        public List<string> NextQuestions { get; set; }

        public bool Playground { get; set; }

        public bool Completed { get; set; }

        public List<AlertMessage> AlertMessages { get; set; }

        public Guid InteractionId { get; set; }

        public string? SummaryAnswer { get; set; }

        public string? SummaryQuestion { get; set; }

        public string? Source { get; set; }

        public bool IsGreeting { get; set; }
    }

    public class AlertMessage
    {
        /// <summary>
        /// This is the only constructor, so an alert cannot be created without passing both a type
        /// and a value.
        /// </summary>
        public AlertMessage(string type, string value)
        {
            Type = type;
            Value = value;
        }

        public string Type { get; set; }
        public string Value { get; set; }
    }

    public class SourceReference
    {
        public Guid TenantId { get; set; }
        public Guid UserId { get; set; }
        public string UserName { get; set; }
        public Guid KnowledgeId { get; set; } //Si es con origen Azure Search este el key a la consulta
        public string Name { get; set; } //Nombre del archivo de donde se saca la información
        public string Title { get; set; } //Los 15 primeros caracteres del content
        public string Description { get; set; }
        public double Position { get; set; } //respuesta al servicio de busqueda
        public int Type { get; set; } //(BotFile:1, FileUpload:2, Confluence:3, DatabaseConection:4)
        public string Extension { get; set; }
    }

    public class PluginAction
    {
        // Si tenemos null en plugin y action es que tenemos que llamar a la API
        // Si en acción tenemos null es que hablamos de una KB o de un GPT
        public string Plugin { get; set; }
        public string Action { get; set; }
        public string Parameter { get; set; }
    }
}
