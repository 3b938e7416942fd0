/*
 * Fetches web pages as text. Both fetch methods pass the address through SiteUrl, so an
 * environment variable can send their requests to another base address. An empty address, a
 * non-success status, a request failure or a timeout is logged and turned into an empty string, so
 * callers test for "" rather than catching. GetHtmlStringAsync relies on the handler to undo gzip
 * or deflate, while GetHtmlGzip asks for gzip and unpacks it itself.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace EvvoDex.Services
{
    public static class Connection
    {
        // EVVODEX_SITES holds a base address (e.g. http://127.0.0.1:8085): https://host/path?query
        // is then fetched as EVVODEX_SITES/host/path?query; unset, the real address is used
        static string SiteUrl(string url)
        {
            // The variable is read on each call, so a change to it takes effect on the next fetch.
            string sites = Environment.GetEnvironmentVariable("EVVODEX_SITES");
            if (String.IsNullOrEmpty(sites) || String.IsNullOrEmpty(url))
            {
                return url;
            }

            // Everything after the scheme is kept whole; an address with no "://" is returned
            // unchanged.
            int inx = url.IndexOf("://");
            if (inx < 0)
            {
                return url;
            }
            return sites.TrimEnd('/') + "/" + url.Substring(inx + 3);
        }

        public static async Task<string> GetHtmlStringAsync(string url, HttpMethod method, bool useUserAgent, string userAgent)
        {
            if (String.IsNullOrEmpty(url))
            {
                return "";
            }

            try
            {
                // A new handler and client are made for each call and disposed when the fetch
                // ends.
                using (var handler = new HttpClientHandler())
                {
                    handler.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                    using (var client = new HttpClient(handler))
                    {
                        var request = new HttpRequestMessage(method, SiteUrl(url));
                        // The header is added only when asked for and non-empty;
                        // TryAddWithoutValidation skips the format check on the value.
                        if (useUserAgent && !String.IsNullOrEmpty(userAgent))
                        {
                            request.Headers.TryAddWithoutValidation("User-Agent", userAgent);
                        }

                        using (var response = await client.SendAsync(request))
                        {
                            // Only the status code is logged; the body of a failed response is not
                            // read.
                            if (!response.IsSuccessStatusCode)
                            {
                                Console.WriteLine("fetch " + url + ": " + (int)response.StatusCode);
                                return "";
                            }
                            return await response.Content.ReadAsStringAsync();
                        }
                    }
                }
            }
            catch (HttpRequestException e)
            {
                Console.WriteLine("fetch " + url + ": " + e.Message);
            }
            catch (TaskCanceledException e)
            {
                Console.WriteLine("fetch " + url + ": " + e.Message);
            }
            // Reached only after a caught exception; other exception types go to the caller.
            return "";
        }

        public static async Task<string> GetHtmlGzip(string url)
        {
            if (String.IsNullOrEmpty(url))
            {
                return "";
            }

            try
            {
                using (var client = new HttpClient())
                {
                    var request = new HttpRequestMessage(HttpMethod.Get, SiteUrl(url));
                    request.Headers.TryAddWithoutValidation("Accept-Encoding", "gzip");

                    using (var response = await client.SendAsync(request))
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            Console.WriteLine("fetch " + url + ": " + (int)response.StatusCode);
                            return "";
                        }

                        Stream stream = await response.Content.ReadAsStreamAsync();
                        // The stream is wrapped only when the server says gzip; any other body is
                        // read as it came.
                        if (response.Content.Headers.ContentEncoding.Contains("gzip"))
                        {
                            stream = new GZipStream(stream, CompressionMode.Decompress);
                        }
                        using (var reader = new StreamReader(stream))
                        {
                            return await reader.ReadToEndAsync();
                        }
                    }
                }
            }
            catch (HttpRequestException e)
            {
                Console.WriteLine("fetch " + url + ": " + e.Message);
            }
            catch (TaskCanceledException e)
            {
                Console.WriteLine("fetch " + url + ": " + e.Message);
            }
            return "";
        }
    }
}
