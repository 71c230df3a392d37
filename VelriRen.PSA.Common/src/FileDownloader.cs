/*
 * Downloads a URL into memory while reporting progress, then undoes gzip or deflate transfer
 * compression. DownloadBinaryFileAsync reads the response body in 2 KB chunks into a MemoryStream
 * and adds each chunk's size to bytesRead with Interlocked. Meanwhile a 100 ms timer on another
 * thread copies that count into the shared Details object and reports it through the IProgress
 * given at construction. When reading ends, the buffered body and the encoding parsed from the
 * Content-Encoding header go to decompressAsync, which returns the final bytes. bytesRead and
 * Details belong to the instance and are reset at the start of each download.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using VelriRen.PSA.Common.Exceptions;

namespace VelriRen.PSA.Common
{
    public class FileDownloader
    {
        /// <summary>
        /// Running byte count of the current download; the reading loop writes it and the timer
        /// thread reads it, hence the Interlocked calls.
        /// </summary>
        private long bytesRead;
        private readonly IProgress<FileDownloadDetails> progress;

        /// <summary>
        /// The same object is mutated and passed to every progress report, so a receiver that keeps
        /// the reference sees later values.
        /// </summary>
        public FileDownloadDetails Details { get; set; }

        public FileDownloader(FileInfo file, IProgress<FileDownloadDetails> progress)
        {
            Details = new FileDownloadDetails(file);
            this.progress = progress;
        }

        private void pollDataArrived(object source, System.Timers.ElapsedEventArgs e)
        {
            notifyDataArrived();
        }

        /// <summary>
        /// Copies the byte count into Details and reports it; with no progress receiver it does
        /// nothing, though bytesRead still advances.
        /// </summary>
        private void notifyDataArrived()
        {
            if (progress != null)
            {
                Details.BytesDownloaded = Interlocked.Read(ref bytesRead);
                progress.Report(Details);
            }
        }

        /// <summary>
        /// The Content-Encoding header is matched against these names case-insensitively, so "gzip"
        /// maps to Gzip; an unmatched value falls back to None.
        /// </summary>
        private enum HttpContentEncoding
        {
            Gzip,
            Deflate,
            None
        }

        public async Task<byte[]> DownloadBinaryFileAsync(string url)
        {
            Debug.WriteLine("[PsaClientLogin] Downloading file: " + url);
            const int NumBytesToRead = 1024 * 2;  // 2KB
            const int NumRetriesAllowed = 3;
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            // Allows the server to compress the transfer; decompressAsync undoes gzip or deflate
            // encoding afterwards.
            request.Headers.Add("Accept-Encoding", "gzip,deflate");
            HttpContentEncoding encoding;
            MemoryStream dllData;
            using (WebResponse webResponse = await request.GetResponseAsync())
            {
                string contentEncoding = webResponse.Headers["Content-Encoding"];
                // A missing header, or a value such as "br" that names no member, leaves the body
                // treated as uncompressed.
                if (string.IsNullOrWhiteSpace(contentEncoding) ||
                    !Enum.TryParse(contentEncoding, true, out encoding))
                {
                    encoding = HttpContentEncoding.None;
                }
                using (Stream dataStream = webResponse.GetResponseStream())
                {
                    dllData = new MemoryStream();
                    bytesRead = 0;
                    // ContentLength is -1 when the server sends no length, and TotalBytes then
                    // takes that value too.
                    Details.TotalBytes = webResponse.ContentLength;
                    notifyDataArrived();
                    // Reports progress every 100 ms from a thread-pool thread rather than after
                    // every chunk.
                    using (var timer = new System.Timers.Timer(100.0))
                    {
                        timer.AutoReset = true;
                        timer.Elapsed += pollDataArrived;
                        timer.Start();
                        byte[] bytesInFile = new byte[NumBytesToRead];
                        int retryCount = 0;
                        // Starts at 1 so the first pass reads at once instead of counting as a
                        // retry.
                        int numBytesRead = 1;
                        // Runs until the count equals ContentLength or three zero-length reads
                        // have occurred; with a ContentLength of -1 the count never matches, so
                        // only the retries end it, adding about three seconds of delay after the
                        // stream ends.
                        do
                        {
                            // A zero-byte read counts as one retry and waits a second before
                            // reading again; later data never resets the count.
                            if (numBytesRead == 0)
                            {
                                ++retryCount;
                                await Task.Delay(1000);
                            }
                            // May return fewer than 2048 bytes, and only numBytesRead bytes are
                            // copied; for a 5000-byte body, reads of 2048, 2048 and 904 bring
                            // bytesRead to 5000, matching ContentLength and ending the loop.
                            numBytesRead = await dataStream.ReadAsync(bytesInFile, 0, NumBytesToRead);
                            await dllData.WriteAsync(bytesInFile, 0, numBytesRead);
                            Interlocked.Add(ref bytesRead, numBytesRead);
                        } while (Interlocked.Read(ref bytesRead) != webResponse.ContentLength && retryCount < NumRetriesAllowed);
                        timer.Stop();
                        // Reset Bytes downloaded, because sometimes the ContentLengh is -1 which throws our progress off.
                        // Some error handling to catch if we never get the number of bytes downloaded to the content length.
                        if (retryCount == NumRetriesAllowed &&
                            webResponse.ContentLength > 0 &&
                            Interlocked.Read(ref bytesRead) != webResponse.ContentLength)
                        {
                            // Reached only when a known positive length was not met after the
                            // retries; with an unknown length (-1), whatever was read is returned.
                            throw new ModuleFileDownloadException("Failed to download file from URL: [" + url + "]");
                        }
                        dataStream.Close();
                    }
                    // The final report shows the download as complete by setting the count to
                    // TotalBytes.
                    bytesRead = Details.TotalBytes;
                    notifyDataArrived();
                }
            }
            Debug.WriteLine("[PsaClientLogin] ==Finished download for: " + url);
            // dllData is handed over here, and decompressAsync disposes it.
            return await decompressAsync(dllData, encoding)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the raw buffer when encoding is None; otherwise it wraps the buffer in a
        /// DeflateStream or GZipStream and drains that stream 2 KB at a time into a new array.
        /// </summary>
        private async Task<byte[]> decompressAsync(MemoryStream dllData,
            HttpContentEncoding encoding)
        {
            byte[] decompressedData;
            const int NUM_BYTES = 1024 * 2;
            byte[] unzipBytes = new byte[NUM_BYTES];
            using (dllData)
            using (Stream s = encoding == HttpContentEncoding.Deflate
                ? (Stream)new DeflateStream(dllData, CompressionMode.Decompress)
                : encoding == HttpContentEncoding.Gzip
                    ? new GZipStream(dllData, CompressionMode.Decompress)
                    : null)
            {
                // Uncompressed bodies skip the seek, because ToArray copies the whole buffer
                // whatever its position.
                if (s == null)
                {
                    return dllData.ToArray();
                }
                // go to the beginning of the stream
                dllData.Seek(0, SeekOrigin.Begin);
                // Writing the download left the buffer positioned at its end, so the seek just
                // before this lets the decompressor read from the first byte.
                using (MemoryStream decompressStream = new MemoryStream())
                {
                    while (true)
                    {
                        const int OFFSET = 0;

                        // A return of 0 marks the end of the decompressed data and breaks the
                        // loop.
                        var sizeRead = await s.ReadAsync(unzipBytes, OFFSET, NUM_BYTES).ConfigureAwait(false);
                        if (sizeRead > 0)
                        {
                            await decompressStream.WriteAsync(unzipBytes, OFFSET, sizeRead).ConfigureAwait(false);
                        }
                        else
                        {
                            break;
                        }
                    }
                    decompressedData = decompressStream.ToArray();
                }
            }
            return decompressedData;
        }
    }
}
