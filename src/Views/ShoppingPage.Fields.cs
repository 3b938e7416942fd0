/*
 * Holds the static state shared by every ShoppingPage instance: a server base address and relative
 * paths, a SignalR hub connection and proxy, an observable item collection and a public item slot.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Collections.ObjectModel;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

using EvvoDex.Models;
using EvvoDex.Controls;
using EvvoDex.CustomRenders;

using System.Runtime.InteropServices.ComTypes;
using FFImageLoading;
using Rg.Plugins.Popup.Services;
using EvvoDex;
using EvvoDex.Helper;
using Microsoft.AspNet.SignalR.Client;

namespace EvvoDex.Views
{
    public partial class ShoppingPage : ContentPage
    {
        #region param
        internal static string server_url = "https://stock-server.example";
        internal static string models_url = "/CarModels/GetModelList";
        internal static string badges_url = "/CarModels/GetBadgeList";

        private static string site_logo_url = "/content/images/";

        /// <summary>
        /// Both hub fields start null, so any use must come after they are assigned.
        /// </summary>
        private static HubConnection hubConnection = null;
        private static IHubProxy hubProxy = null;

        /// <summary>
        /// Being static and observable, this one list raises change notifications for additions and
        /// removals, whichever page instance makes them.
        /// </summary>
        private static ObservableCollection<Item> items = new ObservableCollection<Item>();

        public static Item tempItem = null;
        #endregion
    }
}
