// Replaces the maker's framework (LORVELOR.Guru.Framework.Base), which cannot be had: the PII service type, injected by the application but never called.
namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.PiiEntityRecognition
{
    public interface IPiiEntityRecognitionServices { }

    public class PiiEntityRecognitionServices : IPiiEntityRecognitionServices { }
}
