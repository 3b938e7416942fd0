// Stand-in for Xamarin.Essentials (Connectivity, Browser, Share), written from how EvvoDex calls it.
// Connectivity answers from this machine's network interfaces; Browser and Share print what the
// device would open or share.
using System;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }
    public enum BrowserLaunchMode { SystemPreferred, External }

    public static class Connectivity
    {
        // Internet when a network interface other than loopback is up, else None.
        public static NetworkAccess NetworkAccess
        {
            get
            {
                try
                {
                    foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (ni.OperationalStatus == OperationalStatus.Up && ni.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                        {
                            return NetworkAccess.Internet;
                        }
                    }
                }
                catch (NetworkInformationException)
                {
                    return NetworkAccess.Unknown;
                }
                return NetworkAccess.None;
            }
        }
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri)
        {
            return OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
        }

        public static Task OpenAsync(Uri uri)
        {
            return OpenAsync(uri.ToString(), BrowserLaunchMode.SystemPreferred);
        }

        public static Task<bool> OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            Console.WriteLine("[browser] open " + uri);
            return Task.FromResult(true);
        }
    }

    public class ShareTextRequest
    {
        public string Title { get; set; }
        public string Subject { get; set; }
        public string Text { get; set; }
        public string Uri { get; set; }

        public ShareTextRequest()
        {
        }

        public ShareTextRequest(string text)
        {
            Text = text;
        }

        public ShareTextRequest(string text, string title)
        {
            Text = text;
            Title = title;
        }
    }

    public static class Share
    {
        public static Task RequestAsync(string text)
        {
            return RequestAsync(new ShareTextRequest(text));
        }

        public static Task RequestAsync(string text, string title)
        {
            return RequestAsync(new ShareTextRequest(text, title));
        }

        public static Task RequestAsync(ShareTextRequest request)
        {
            Console.WriteLine("[share] title: " + request.Title + (request.Subject != null ? "; subject: " + request.Subject : ""));
            Console.WriteLine("[share] text: " + request.Text + (request.Uri != null ? "; uri: " + request.Uri : ""));
            return Task.CompletedTask;
        }
    }
}
