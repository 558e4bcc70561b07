/*
 * Extracts slide text from a PowerPoint stream, opened read-only, into an OcrResult with at most
 * one block per slide. Each slide's shape texts are joined with newlines; the block's Page is the
 * slide's position, and TextBlock comes from a counter of text-bearing shapes.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Presentation;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.PiiEntityRecognition;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Domain.OCR;

namespace Pelvonor.Product.Guru.Application.OCRServices.OCRFileTypes;

public class PowerPointDocumentServices : IPowerPointDocumentServices
{
    public PowerPointDocumentServices(IPiiEntityRecognitionServices entityRecognitionServices)
    {
    }

    public Task<OcrResult> Process(Stream file, FileUpload doc)
    {
        var ocrResult = new OcrResult
        {
            FileName = doc.FileName,
            FileId = doc.Id
        };
        using (var presentationDocument = PresentationDocument.Open(file, false))
        {
            // A package without a presentation part produces an empty result instead of an error.
            var slideParts = presentationDocument.PresentationPart?.SlideParts.ToArray();
            if (slideParts == null)
            {
                return Task.FromResult(ocrResult);
            }
            // Page increases for every slide, including slides that produce no block, so each page
            // number always matches the slide's position.
            int page = 1;

            foreach (var slidePart in slideParts)
            {
                // The counter starts at 1 and rises once per shape with a text body, so three such
                // shapes give a TextBlock of 4.
                int textBlock = 1;
                var content = "";

                foreach (var shape in slidePart.Slide.Descendants<Shape>())
                {
                    if (shape.TextBody != null)
                    {
                        var text = shape.TextBody.InnerText;
                        // Each shape's text is preceded by a newline, so the content of any block
                        // starts with "\n".
                        content += "\n" + text;
                        textBlock++;
                    }
                }

                // A slide with no text-bearing shape produces no block, but a shape whose text
                // body is empty still adds a newline and so still produces a block.
                if (!string.IsNullOrEmpty(content))
                {
                    ocrResult.Blocks.Add(new OcrBlockResult
                    {
                        Page = page,
                        Text = content,
                        TextBlock = textBlock,
                    });

                }

                page++;
            }
        }

        return Task.FromResult(ocrResult);
    }
}
