/*
 * Streams one URL into one file and reports progress through the ProgressChanged event.
 * StartDownload fetches with ResponseHeadersRead so the body is not buffered in memory.
 * DownloadFileFromHttpResponseMessage checks the status and reads Content-Length.
 * ProcessContentStream copies the body in 1024-byte reads, raising progress every 100 reads and
 * once at the end, and Dispose releases the HttpClient that StartDownload created.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace SharedCode
{
    /// <summary>
    /// A helper class for HttpClient class which has progress tracking for
    /// downloading files from Http server.
    /// </summary>
    public class HttpClientWithProgress : IDisposable
    {
        /// <summary>
        /// totalFileSize and progressPercentage are null when the response carries no
        /// Content-Length.
        /// </summary>
        public delegate void ProgressChangedHandler(
            long? totalFileSize, long totalBytesDownloaded, double? progressPercentage);

        public event ProgressChangedHandler ProgressChanged;

        private readonly string _downloadUrl;
        private readonly string _destinationFilePath;
        
        private HttpClient _httpClient;

        public HttpClientWithProgress(string downloadUrl, string destinationFilePath)
        {
            _downloadUrl = downloadUrl;
            _destinationFilePath = destinationFilePath;
        }

        /// <summary>
        /// Errors, including HTTP failure status, are written to the console and then rethrown, so
        /// callers can tell a failed download from a successful one.
        /// </summary>
        public async Task StartDownload()
        {
            try
            {
                _httpClient = new HttpClient { Timeout = TimeSpan.FromMinutes(1) };

                using var response = await _httpClient.GetAsync(_downloadUrl, HttpCompletionOption.ResponseHeadersRead);
                await DownloadFileFromHttpResponseMessage(response);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.InnerException?.Message);
                throw;
            }
        }

        private async Task DownloadFileFromHttpResponseMessage(HttpResponseMessage response)
        {
            // Throws HttpRequestException on a non-success status before the destination file is
            // opened, so an error body is never written to it.
            response.EnsureSuccessStatusCode();

            var totalBytes = response.Content.Headers.ContentLength;

            using var contentStream = await response.Content.ReadAsStreamAsync();

            await ProcessContentStream(totalBytes, contentStream);
        }

        private async Task ProcessContentStream(long? totalDownloadSize, Stream contentStream)
        {
            long totalBytesRead = 0;
            long readCount = 0;
            var buffer = new byte[1024];
            var isMoreToRead = true;

            // FileMode.Create overwrites any existing file, and FileShare.None keeps others from
            // opening it until the copy ends.
            using var fileStream = new FileStream(_destinationFilePath, FileMode.Create, FileAccess.Write, FileShare.None, 1024, true);
            do
            {
                var bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length);

                // A read of 0 marks end of stream; this final event reports the full count even
                // when it is not a multiple of 100 reads.
                if (bytesRead == 0)
                {
                    isMoreToRead = false;
                    TriggerProgressChanged(totalDownloadSize, totalBytesRead);
                    continue;
                }

                await fileStream.WriteAsync(buffer, 0, bytesRead);

                totalBytesRead += bytesRead;
                readCount += 1;

                // Counts reads, not bytes, and a read may return fewer than 1024 bytes. With full
                // reads of a 256000-byte body, events come at 102400 bytes (40%), 204800 (80%) and
                // finally 256000 (100%).
                if (readCount % 100 == 0)
                    TriggerProgressChanged(totalDownloadSize, totalBytesRead);
            } while (isMoreToRead);
        }

        private void TriggerProgressChanged(long? totalDownloadSize, long totalBytesRead)
        {
            if (ProgressChanged == null)
                return;

            double? progressPercentage = null;
            if (totalDownloadSize.HasValue)
                progressPercentage = Math.Round((double)totalBytesRead / totalDownloadSize.Value * 100, 2);

            ProgressChanged(totalDownloadSize, totalBytesRead, progressPercentage);
        }

        public void Dispose()
        {
            _httpClient?.Dispose();
        }
    }
}
