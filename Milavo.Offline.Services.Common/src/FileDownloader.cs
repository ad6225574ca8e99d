/*
 * Downloads a URL to a local file resolved through FileTools, optionally AES-encrypting it with
 * the pair from AESKeyManager. A copy in the trash location is moved back instead of downloading,
 * and an already present file returns at once. Otherwise the body streams in 8 KB chunks into a
 * ".tmp" file, raising ProgressChanged on whole-percent changes, and is then moved into place.
 * DownloadCompleted fires after a restore or a finished download, not when the file already
 * existed. Any exception is logged and rethrown; the return value is the relative filePath given.
 */
using Milavo.Offline.Shared.Communication;
using Microsoft.Extensions.Logging;
using System.Security.Cryptography;

namespace Milavo.Offline.Services.Common
{
    public class FileDownloader
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Carries an integer percent and fires only when Content-Length is known and the value
        /// changes.
        /// </summary>
        public event Action<int>? ProgressChanged;
        public event Action? DownloadCompleted;

        public FileDownloader(ILogger logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async Task<string> DownloadFileAsync(string url, string filePath, bool common = false, bool encrypt = false)
        {
            try
            {
                var fullPath = FileTools.GetFullPath(filePath, common: common);
                var trashPath = FileTools.GetFullPath(filePath, trash: true, common: common);

                // Check if the file exists in the trash
                if (File.Exists(trashPath))
                {
                    File.Move(trashPath, fullPath);
                    DownloadCompleted?.Invoke();
                    return filePath; // Return the file path
                }
                else if (File.Exists(fullPath))
                {
                    return filePath; // Return the relative path
                }

                // Perform the download operation using HttpClient
                using (var client = new HttpClient())
                {
                    // Add the custom Referer header
                    client.DefaultRequestHeaders.Add("Referer", TenantTools.Referer);

                    // ResponseHeadersRead lets the body be read as a stream instead of being
                    // buffered in memory first.
                    using (var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
                    {
                        response.EnsureSuccessStatusCode();

                        var directoryPath = Path.GetDirectoryName(fullPath);
                        Directory.CreateDirectory(directoryPath); // Ensure the directory exists

                        // A value of -1 marks an unknown length and switches progress reporting
                        // off.
                        var totalBytes = response.Content.Headers.ContentLength ?? -1;
                        long totalReadBytes = 0;
                        int lastProgress = 0;

                        // Write to a temporary file
                        var tempPath = fullPath + ".tmp";

                        // The key pair is loaded even when encrypt is false, so the first download
                        // creates the registry entries either way.
                        using (Aes aes = Aes.Create())
                        {
                            (aes.Key, aes.IV) = AESKeyManager.GetOrCreateKeyAndIV();

                            // FileMode.Create truncates any .tmp left by an interrupted run;
                            // FileShare.None keeps other openers out while writing.
                            using (var fileStream = new FileStream(tempPath, FileMode.Create, FileAccess.Write, FileShare.None))
                            {
                                Stream outputStream = fileStream;

                                CryptoStream? cryptoStream = null;

                                if (encrypt)
                                {
                                    // Every encrypted file uses the same stored key and IV, so
                                    // decryption needs only that pair; the output is padded up to
                                    // a multiple of 16 bytes.
                                    cryptoStream = new CryptoStream(fileStream, aes.CreateEncryptor(), CryptoStreamMode.Write);
                                    outputStream = cryptoStream;
                                }
                                using (var contentStream = await response.Content.ReadAsStreamAsync())
                                {
                                    var buffer = new byte[8192];
                                    int readBytes;

                                    while ((readBytes = await contentStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                                    {
                                        await outputStream.WriteAsync(buffer, 0, readBytes);
                                        totalReadBytes += readBytes;

                                        if (totalBytes != -1)
                                        {
                                            // Report progress
                                            int progress = (int)(totalReadBytes * 100 / totalBytes);
                                            // Integer division truncates: with totalBytes 20000,
                                            // reads of 8192, 16384 and 20000 bytes give 40, 81 and
                                            // 100, and because lastProgress starts at 0 a 0% value
                                            // is never raised.
                                            if (progress != lastProgress)
                                            {
                                                ProgressChanged?.Invoke(progress);
                                                lastProgress = progress;
                                            }
                                        }
                                    }
                                }
                                if (cryptoStream != null)
                                {
                                    await cryptoStream.FlushAsync();
                                    // Disposing writes the final padded block; it must run while
                                    // fileStream is still open, inside its using block, or the
                                    // file ends truncated.
                                    cryptoStream.Dispose();
                                }
                            }
                        }

                        // Replace the target file with the temp file
                        File.Move(tempPath, fullPath);

                        // Notify subscribers that the file has been downloaded and processing has finished
                        DownloadCompleted?.Invoke();

                        return filePath; // Return the relative path
                    }

                }
            }
            catch (Exception ex)
            {
                // The bare throw keeps the original stack trace for the caller after logging.
                _logger.LogError(ex, "Error downloading file from {Url} to {FilePath}", url, filePath);
                throw;
            }
        }
    }
}
