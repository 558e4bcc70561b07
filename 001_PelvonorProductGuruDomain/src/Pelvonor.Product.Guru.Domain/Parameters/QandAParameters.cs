/*
 * Inputs for a question-and-answer run: questions keyed by Guid, context and about text, a source,
 * and the uploaded file record.
 */
using System;
using System.Collections.Generic;

namespace Pelvonor.Product.Guru.Domain.Parameters
{
    public class QandAParameters
    {
        public Dictionary<Guid, string> Questions { get; set; }
        public string ContextData { get; set; }
        public string About { get; set; }
        public string Source { get; set; }
        public FileUpload FileUpload { get; set; }
    }
}
