/*
 * Uploads one local file to a remote storage zone with an HTTP PUT, streaming the file as the
 * request body and printing the response text to the console.
 */
using System.Net;

namespace Milavo.Offline.Services.Background
{
    internal static class Bunny
    {
        private const string BASE_HOSTNAME = "storage.bunnycdn.com";
        private const string STORAGE_ZONE_NAME = "restored";
        private const string ACCESS_KEY = "YOUR_ACCESS_KEY";

        internal static async Task UploadFileAsync(string user, string localPath, string webPath)
        {
            // Backslashes become forward slashes so that a Windows-style relative path forms a URL
            // path; for example, a\b.mp4 becomes a/b.mp4.
            string url = $"https://{BASE_HOSTNAME}/{STORAGE_ZONE_NAME}/{webPath.Replace('\\', '/')}";

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "PUT";
            request.Headers.Add("AccessKey", ACCESS_KEY);

            using (Stream fileStream = File.OpenRead(localPath))
            {
                // The request stream is closed before the response is requested, which ends the
                // upload body.
                using (Stream requestStream = await request.GetRequestStreamAsync())
                {
                    await fileStream.CopyToAsync(requestStream);
                }
            }

            // A non-success status makes GetResponseAsync throw WebException, so the caller sees a
            // failed upload as an exception.
            var response = (HttpWebResponse)await request.GetResponseAsync();
            using (Stream responseStream = response.GetResponseStream())
            {
                using (StreamReader reader = new StreamReader(responseStream))
                {
                    var responseString = await reader.ReadToEndAsync();
                    Console.WriteLine(responseString);
                }
            }
        }
    }
}
