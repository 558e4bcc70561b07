using Azure.Search.Documents.Indexes;
using System.Runtime.InteropServices;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.Search;

namespace Pelvonor.Product.Guru.Domain
{
    public class DataIndex : SearchBase
    {
        [SimpleField(IsKey = true, IsFilterable = true)]
        public string Id { get; set; } //Id del documento
        public string FileName { get; set; } //Id del documento que se extrae
        [SearchableField(IsFilterable = true, AnalyzerName = "en.lucene")]
        public string FileId { get; set; } //Id del documento en Cosmos podïa ser null
        [SearchableField(IsFilterable = true, AnalyzerName = "en.lucene")]
        public string ContactBotId { get; set; } //Id del bot al que pertenece el documento
        [SearchableField(IsFilterable = true, AnalyzerName = "en.lucene")]
        public string ContactBotName { get; set; } //Nombre del bot al que pertenece el documento
        public int Page { get; set; } //Página del documento
        public int Paragraph { get; set; } //Parrafo del documento del que se ha extraido los datos
        [SearchableField(IsFilterable = true, AnalyzerName = "es.lucene")]
        public string Text { get; set; } //Contenido
        [SimpleField(IsFilterable = true)]
        public bool Live { get; set; } //Indica si el documento está vigente o no
        public string FileExtension { get; set; }
        public string FullFileName { get; set; }
        public List<float> VectorText { get; set; }
        public List<string> Tags { get; set; }

        /// <summary>
        /// Every new entry starts with a zero vector of 1536 floats, so VectorText has the full
        /// dimension count before any embedding is written.
        /// </summary>
        public DataIndex()
        {
            VectorText = new List<float>();
            Tags = new List<string>();
            float[] emptyEmbeddingArray = new float[1536];
            int vectorDimentions = emptyEmbeddingArray.Length;
            List<float> newVector = new List<float>(vectorDimentions);
            // SetCount sizes the list to 1536 in one step, and the span copy below fills it from
            // the zeroed array.
            CollectionsMarshal.SetCount(newVector, vectorDimentions);

            var destinationArray = CollectionsMarshal.AsSpan(newVector);
            var sourceSpan = new ReadOnlySpan<float>(emptyEmbeddingArray);
            sourceSpan.CopyTo(destinationArray);

            VectorText = newVector;

            // A fresh GUID per instance. base.id takes the same value so both key fields agree.
            Id = Guid.NewGuid().ToString();
            base.id = Id;
        }
    }
}
