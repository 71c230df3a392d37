/*
 * Pairs a FileInfo, which is fixed at construction, with settable counts of downloaded bytes and
 * total bytes.
 */
namespace VelriRen.PSA.Common
{
    public class FileDownloadDetails
    {
        public FileDownloadDetails(FileInfo file)
        {
            File = file;
        }

        public FileInfo File { get; }

        public long BytesDownloaded { get; set; }

        public long TotalBytes { get; set; }
    }
}
