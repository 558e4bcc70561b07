/*
 * Carries the results of personal-data recognition: the redacted text, and for each entity found
 * its text, category, offset, length and confidence score. The entity list starts empty.
 */
namespace Pelvonor.Product.Guru.Domain
{
    public class PiiEntityRecognitionResults
    {
        public PiiEntityRecognitionResults()
        {
            Entities = new List<Entity>();
        }
        public string RedactedText { get; set; }
        public  List<Entity> Entities { get; set; }
    }
    public class Entity
    {
        public string Text { get; set; }
        public string Category { get; set; }
        public int Offset { get; set; }
        public int Length { get; set; }
        public double ConfidenceScore { get; set; }
    }
}
