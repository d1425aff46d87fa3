/*
 * Downloads tile bytes over HTTP through one client that sends a user agent and, when both a user
 * name and a password are given, credentials sent pre-emptively.
 */
using System;
using System.Net;
using System.Net.Http;
using BruTile.Web;

namespace iSiMAN5.App.Controls.Map
{
    internal class TileFetcher
    {
        private readonly HttpClient _httpClient = new HttpClient();

        public TileFetcher(string userAgent, string username, string password)
        {
            var handler = new HttpClientHandler();
            // Both values must be non-empty; otherwise requests carry no credentials.
            if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
            {
                handler.Credentials = new NetworkCredential(userName: username, password: password);
                handler.PreAuthenticate = true;
            }

            _httpClient = new HttpClient(handler: handler);
            // Falls back to "iSiMAN5" when no user agent is given.
            _httpClient.DefaultRequestHeaders.UserAgent.ParseAdd(
                input: userAgent ?? "iSiMAN5");
        }

        public byte[] FetchTile(Uri arg)
        {
            // Blocks the caller until the whole body is read; a failed request surfaces as an
            // exception from GetByteArrayAsync.
            return _httpClient.GetByteArrayAsync(requestUri: arg).ConfigureAwait(false).GetAwaiter().GetResult();
        }
    }
}
