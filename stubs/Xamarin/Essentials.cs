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

        public static Task<bool> OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            Console.WriteLine("[browser] open " + uri);
            return Task.FromResult(true);
        }
    }

    public static class Share
    {
        public static Task RequestAsync(string text)
        {
            Console.WriteLine("[share] text: " + text);
            return Task.CompletedTask;
        }
    }
}
