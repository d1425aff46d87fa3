/*
 * Static helpers for temporary file and folder creation under a given directory, URL probing with
 * HTTP HEAD, uncached text downloads and forced recursive deletion, with no shared state. The
 * temp-name helpers draw names from Path.GetRandomFileName and retry with fresh names.
 * GetTempFileName and CreateTempFile throw an IOException after ten attempts.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace CalroNia.Wpf.Tools {
    public static class Io {
        /// <summary>
        /// Creates a uniquely named, temporary file on disk and returns the full path of that file.
        /// </summary>
        /// <returns>The full path of the temporary file.</returns>
        /// <exception cref="System.IO.IOException">No unique temporary file name is available.</exception>
        public static string GetTempFileName(string path, string extension) {
            // Only picks a free name and creates nothing, so another process may take the same
            // path before the caller uses it. The random name's own extension is replaced by
            // extension; a null extension leaves none.
            int attemptCount = 0;
            string tempFileName;
            do {
                tempFileName = Path.GetRandomFileName();
                tempFileName = Path.ChangeExtension(tempFileName, extension);
                tempFileName = Path.Combine(path, tempFileName);
                if (!File.Exists(tempFileName)) {
                    return tempFileName;
                }
            }
            while (++attemptCount != 10);

            throw new IOException("No unique temporary file name is available.");
        }

        /// <summary>
        /// Creates a uniquely named, empty, temporary file on disk and returns the full path of that file.
        /// </summary>
        /// <returns>The full path of the temporary file.</returns>
        /// <exception cref="System.IO.IOException">No unique temporary file name is available.</exception>
        public static string CreateTempFile(string path, string extension) {
            int attemptCount = 0;
            while (true) {
                string tempFileName = Path.GetRandomFileName();
                tempFileName = Path.ChangeExtension(tempFileName, extension);
                tempFileName = Path.Combine(path, tempFileName);
                if (File.Exists(tempFileName)) {
                    if (++attemptCount == 10) {
                        throw new IOException("No unique temporary file name is available.");
                    }

                    continue;
                }

                try {
                    // CreateNew throws if the file already exists, so the existence check above is
                    // backed by an atomic create. The stream is closed at once, leaving an empty
                    // file. An IOException, such as losing that race, costs one attempt and a new
                    // name is tried.
                    using (new FileStream(tempFileName, FileMode.CreateNew)) {}
                    
                    return tempFileName;
                }
                catch (IOException exception) {
                    if (++attemptCount == 10) {
                        throw new IOException("No unique temporary file name is available.", exception);
                    }
                }
            }
        }

        public static string CreateTempFile(string extension) => CreateTempFile(Path.GetTempPath(), extension);

        /// <summary>
        /// Creates a uniquely named, empty, temporary folder on disk and returns the full path of that folder.
        /// </summary>
        /// <returns>The full path of the temporary folder.</returns>
        /// <exception cref="System.IO.IOException">No unique temporary folder name is available.</exception>
        public static string CreateTempFolder(string path) {
            int attemptCount = 0;
            while (true) {
                string tempDirectoryName = Path.GetRandomFileName();
                tempDirectoryName = Path.Combine(path, tempDirectoryName);
                if (!Directory.Exists(tempDirectoryName)) {
                    try {
                        // An IOException here costs one attempt and a new name is drawn. When the
                        // counter reaches ten in this branch, the exception is rethrown wrapped.
                        Directory.CreateDirectory(tempDirectoryName);

                        return tempDirectoryName;
                    }
                    catch (IOException exception) {
                        if (++attemptCount == 10) {
                            throw new IOException("No unique temporary folder name is available.", exception);
                        }
                    }
                }
                else {
                    attemptCount++;
                }
            }
        }

        /// <summary>
        /// Sends a HEAD request without following redirects, so only a direct 200 reply counts. A
        /// redirect, an error status, a timeout or a network failure all yield false.
        /// WebRequest.Create runs outside the try, so a malformed URL still throws.
        /// </summary>
        public static async Task<bool> UrlExistsAsync(string url, int timeout = 4000) {
            bool result = false;
            HttpWebResponse response = null;

            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "HEAD";
            request.Timeout = timeout;
            request.AllowAutoRedirect = false;
            try {
                var responseTask = request.GetResponseAsync();
                if (await Task.WhenAny(responseTask, Task.Delay(timeout)) != responseTask) {
                    request.Abort();
                }
                response = (HttpWebResponse)await responseTask;
                result = response.StatusCode == HttpStatusCode.OK;
            }
            catch {
                result = false;
            }
            finally {
                // Closing the response releases its connection; response stays null when the
                // request threw.
                if (response != null) {
                    response.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Blocking twin of UrlExistsAsync, with the same request settings and the same mapping of
        /// outcomes to true or false.
        /// </summary>
        public static bool UrlExists(string url, int timeout = 4000) {
            bool result = false;
            HttpWebResponse response = null;

            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "HEAD";
            request.Timeout = timeout;
            request.AllowAutoRedirect = false;
            try {
                response = (HttpWebResponse)request.GetResponse();
                result = response.StatusCode == HttpStatusCode.OK;
            }
            catch {
                result = false;
            }
            finally {
                if (response != null) {
                    response.Close();
                }
            }

            return result;
        }

        public static string DownloadString(this string url) {
            // Caching is turned off both locally, through the policy, and toward servers and
            // proxies, through the Cache-Control header. UTF-8 is the client's text encoding.
            using (var client = new System.Net.WebClient {
                Encoding = System.Text.Encoding.UTF8,
                CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore)
            }) {
                client.Headers.Add("Cache-Control", "no-cache");

                return client.DownloadString(url);
            }
        }

        public static void DeleteDir(string path) {
            // First clears attributes such as read-only on the folder and on every file and folder
            // below it, because a recursive delete fails on read-only entries.
            var directoryInfo = new DirectoryInfo(path) { Attributes = FileAttributes.Normal };
            foreach (FileSystemInfo fileSystemInfo in directoryInfo.GetFileSystemInfos("*", SearchOption.AllDirectories)) {
                fileSystemInfo.Attributes = FileAttributes.Normal;
            }
            directoryInfo.Delete(true);
        }
    }
}
