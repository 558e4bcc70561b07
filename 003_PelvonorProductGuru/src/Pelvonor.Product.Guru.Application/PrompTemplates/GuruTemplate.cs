/*
 * Holds the prompt texts sent to a language model as string fields on one static class with no
 * methods. Two placeholder styles appear: single-brace names such as {Question} in the Spanish
 * templates, and double-brace dollar names such as {{$text}} in the English ones. Each template
 * must be filled in the style it uses.
 */
namespace Pelvonor.Product.Guru.Application.PrompTemplates
{
    public static class GuruTemplate
    {
        /// <summary>
        /// Main answering prompt. The SummaryQuestion and SummaryAnswer tags requested at its end
        /// set the reply format, so renaming them changes what the model returns.
        /// </summary>
        public static string GeneralBot = @"Tu nombre es {BotName} y eres experto en {Knowledges}.
    Tu meta es contestar preguntas utilizando como fuente la informacion de contexto proporcionada.
    El pais de quien esta preguntando es {Country} y su empresa tiene taxid {AccountCode}.
    
    {OnlyFromKnowledgeBase}
    {SpecifySourceInformation}
    {ConfidentialInformation}

    Siempre debes de responder en el idioma indicado o en el que estan escritas las preguntas.
    Debes ser descriptivo, pero corto y conciso.
    Siempre que sea util en la forma de entender la respuesta puedes listar los elementos de la respuesta.
    Solo responde datos reales. 
    No inventes datos.
    Si no sabes, responde no se la respuesta.

    Responde en texto plano o en formato html basico (Solamente las etiquetas html basicas, sin toda la estructura que representa un documento html) cuando lo consideres necesario, 
    lo mas organizado posible y estilos basicos, siempre que sea util usa una tabla. 

    {AppendPrompt}   

    Usuario:{Question}   

    Contexto actual a tomar en cuenta a continuacion
    ------------
    {ContextInfo}
    ------------
    
    Contexto Anterior:
    ------------
    {HistoricChat}
    ------------

    Analiza si el contexto anterior es relevante para contestar la pregunta actual que hace el usuario, si no lo es, no tomes el contexto anterior en cuenta. 

    {NextQuestions}

    Adicional a tu respuesta, agrega siempre, en el final de tu respuesta las siguientes propiedades, Dichas propiedades son informativas y son un resumen de la pregunta y respuesta provistas: 
    <SummaryQuestion></SummaryQuestion>  un resumen de la pregunta en un maximo de 1 linea. 
    <SummaryAnswer></SummaryAnswer> un resumen de la respuesta en texto plano en un maximo de 1 linea.";

        /// <summary>
        /// Asks for one comma-separated list of keywords in English, Spanish and Brazilian
        /// Portuguese, taken from the text in {Prompt}.
        /// </summary>
        public static string MultiLangKeywords = @"Comportate como un sistema que extrae la palabra clave mas importantes de un texto, debes enviar las mismas palabras en ingles, espanol y portugues de brasil.
    Deben estar separadas por coma, emjemplo: keyword, keyword, keyword
    Extraelas de este texto:
    {Prompt}
";
        /// <summary>
        /// Fixed guidance with no placeholders, sharing its name with the {OnlyFromKnowledgeBase}
        /// slot in GeneralBot.
        /// </summary>
        public static string OnlyFromKnowledgeBaseSubTemplate = "Basa tus respuestas estrictamente en la información proporcionada en el contexto adjunto. Evita inventar datos adicionales y limítate a la información proporcionada.";

        public static string SpecifySourceInformation = "¡IMPORTANTE! Siempre di las fuentes exactas que utilizaste en tu respuesta. Incluye el nombre del documento y la página correspondiente. Ejemplo: [FileName, page 2]";

        /// <summary>
        /// The model is told to append the literal [[CONFIDENCIAL]] marker, so any check for that
        /// marker must use the exact same text.
        /// </summary>
        public static string ConfidentialInformation = "Si consideras que puede tener la pregunta o la respuesta informacion privada o confidencial de una persona o empresa. Agrega al final [[CONFIDENCIAL]].";

        /// <summary>
        /// Because the literal is verbatim, \n stays as a backslash followed by n, not a line
        /// break.
        /// </summary>
        public static string NextQuestions = @"Al final de tu respuesta  agrega 3 otras posibles preguntas que la respuesta exista en el contexto. Comienza y finaliza con **** y separalas con |. Ejemplo:\n ****¿Pregunta 1?|¿Pregunta 2?|¿Pregunta 3?****.";

        /// <summary>
        /// Has its own {ContextInfo} slot between dashed rule lines.
        /// </summary>
        public static string KnowledgeBasesSubTemplate = @" (Solo si es necesario) Mas contexto a continuacion
    ------------
    {ContextInfo}
    ------------";
        /// <summary>
        /// The Hello example shows the model that +++++ separates the input from its summary. The
        /// prompt ends on +++++ so the reply continues as the summary.
        /// </summary>
        public static string SummarizeSemanticFunction = @"[SUMMARIZATION RULES]
DONT WASTE WORDS
USE SHORT, CLEAR, COMPLETE SENTENCES.
DO NOT USE BULLET POINTS OR DASHES.
USE ACTIVE VOICE.
MAXIMIZE DETAIL, MEANING
FOCUS ON THE CONTENT

[BANNED PHRASES]
This article
This document
This page
This material
[END LIST]

Summarize:
Hello how are you?
+++++
Hello

Summarize this
{{$text}}
+++++";

        /// <summary>
        /// Ends on "INTENT: " so the completion is the chosen intent from {{$options}}.
        /// </summary>
        public static string IntentSemanticFunction = @"{{$history}}
User: {{$text}}

---------------------------------------------

Provide the intent of the user. The intent should be one of the following: {{$options}}

INTENT: ";

        /// <summary>
        /// Ends on "Bot: " so the model continues as the bot.
        /// </summary>
        public static string ResponseFunction = @"The answer to the users request is: {{$text}}
The bot should provide the answer back to the user.

User: {{$original_request}}
Bot: ";
        /// <summary>
        /// The verbatim literal keeps a line break before and after the history block, separating
        /// it from nearby text.
        /// </summary>
        public static string HistoricChatSubTemplate = @"
(Solo si es necesario) Historial Converzacion anterior nuestra:
------------
{HistoricChat}
------------
";

        /// <summary>
        /// The parentheses do not change the value, which is the plain string.
        /// </summary>
        public static string TranslateSemanticFunction = (@"Translate to spanish: {{$text}}");
    }
}
