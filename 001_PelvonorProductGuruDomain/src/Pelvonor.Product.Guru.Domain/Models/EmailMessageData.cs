using Newtonsoft.Json;

namespace Pelvonor.Product.Guru.Domain
{
    public class EmailMessageData
    {
        public string To { get; set; }
        public string From { get; set; } 
        public string Subject { get; set; }
        public string Body { get; set; } 
        /// <summary>
        /// Has no initializer, so it is null unless a caller sets it, and Files below also starts
        /// null.
        /// </summary>
        public AttachmentFiles Attach { get; set; }
        public string Template { get; set; }
        public bool Callback { get; set; } = false;       //Indica si queremos que se ejecute una respuesta después del envio del mail
        public string CallbackParam { get; set; }         //El parámetro de la respuesta si la hubiera
        public string CallbackSource { get; set; }
        /// <summary>
        /// [JsonIgnore] leaves ReceiverCode and Country out of the JSON, so they come back null
        /// after a serialize and deserialize round trip.
        /// </summary>
        [JsonIgnore]
        public string ReceiverCode { get; set; }          //La cuenta del receptor del mensaje
        [JsonIgnore]
        public string? Country { get; set; }               //El país del receptor del mensaje
    }

    public class AttachmentFiles
    {
        public string Container { get; set; }
        public List<AttachedFile> Files { get; set; }       //Ficheros adicionales
    }

    public class AttachedFile
    {
        public string Path { get; set; }                    //Puede especificarse el Path donde está el fichero
        public string FileName { get; set; }                //Nombre del fichero
        public byte[] Document { get; set; }                //Si se facilita, el contenido de fichero
    }


}
