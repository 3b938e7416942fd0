/*
 * Opens an address in the system's preferred browser; because it is async void, callers get no
 * task to await.
 */
using Xamarin.Essentials;

namespace EvvoDex.Services
{
    public static class Util
    {
        public static async void OpenUrlBrowser(string url)
        {
            await Browser.OpenAsync(url, BrowserLaunchMode.SystemPreferred);
        }
    }
}
