/*
 * Search index document for system plugins, extending a search base type. Azure Cognitive Search
 * attributes mark its fields searchable with the English Lucene analyzer.
 */
using Azure.Search.Documents.Indexes;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.Search;

namespace Pelvonor.Product.Guru.Domain.Plugins
{
    public class SystemPlugins: SearchBase
    {
        [SearchableField(IsFilterable = true, AnalyzerName = "en.lucene")]
        public string Name { get; set; }
        [SearchableField(IsFilterable = true, AnalyzerName = "en.lucene")]
        public string Action { get; set; }
        [SearchableField(IsFilterable = true, AnalyzerName = "en.lucene")]
        public string Description { get; set; }
        [SearchableField(IsFilterable = true, AnalyzerName = "en.lucene")]
        public string ContactBotId { get; set; }
        /// <summary>
        /// Keywords is searchable but not filterable, unlike the four fields above.
        /// </summary>
        [SearchableField(AnalyzerName = "en.lucene")]
        public List<string> Keywords { get; set; }

    }
}
