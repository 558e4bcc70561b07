/*
 * Request to attach files already in storage, given as one container name and a list of files,
 * each identified by path and file name.
 */
using System.Collections.Generic;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;

namespace Pelvonor.Product.Guru.Domain.Request
{
    public class AttachFromStorage
    {
        public string Container {  get; set; }
        public List<FileFromStorage> Files { get; set; }
    }

    public class FileFromStorage
    {
        public string Path {  get; set; }
        public string FileName { get; set; }
    }
}
