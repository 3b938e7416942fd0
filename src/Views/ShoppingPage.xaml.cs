/*
 * Runs a keyword search against two listing sources in turn, Gumtree then eBay, and shows the
 * combined results in a list that can be sorted by price. Tapping a row opens a popup with its
 * name and description. SearchButton_Clicked builds each source's URL, fetches the HTML through
 * Connection, and hands it to that source's decoder. It passes the returned items to AddItems,
 * which fills in display text and adds them to the items collection bound to listView. The shared
 * searchRun counter lets only the newest search write results.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using PanCardView.EventArgs;
using EvvoDex.Models;
using EvvoDex.Services;
using EvvoDex.Controls;
using EvvoDex.ViewModels;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Color = Xamarin.Forms.Color;

namespace EvvoDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShoppingPage : ContentPage
    {
        private double _previousCardMovement;
        private int searchRun = 0; // the latest search; an older one adds nothing once a newer one started

        public ShoppingPage()
        {
            // Must come before the bindings below, since it is what creates listView.
            InitializeComponent();
            listView.ItemsSource = items;
            listView.ItemTemplate = CreateItemTemplate();
        }

        private void ShowRecordDetails(ItemTappedEventArgs e)
        {
            // The view model supplies ProductName and Description for the popup.
            ShoppingViewModel viewModel = new ShoppingViewModel((Item)e.Item);
            NextPage(viewModel);
        }

        private async void NextPage(ShoppingViewModel viewModel)
        {
            await PopupNavigation.PushAsync(new PopupCategoryPage(viewModel.ProductName, viewModel.Description));
        }

        private void CardView_Swiped(object sender, CardSwipedEventArgs e)
        {
        }

        private void CardView_MovementCommand(object sender, MovementEventArgs e)
        {
            _previousCardMovement = e.Movement;
        }

        private void CardView_SelectCommand(ItemTappedEventArgs e)
        {
        }

        private void listView_ItemSelected(Object sender, SelectedItemChangedEventArgs e)
        {

        }

        private void KeywordEntry_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void listView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // A tap with no item opens nothing.
            if (e.Item == null)
                return;

            ShowRecordDetails(e);
        }

        async void SearchButton_Clicked(object sender, EventArgs e)
        {
            // Spaces become plus signs for the query, e.g. "  red bike " trims to "red bike" and
            // becomes "red+bike".
            string keyword = (KeywordEntry.Text ?? "").Trim().Replace(" ", "+");
            // Taking the number before any await marks this run as newest. If the user searches
            // again during a fetch, searchRun becomes 2, so run 1 returns at its next check
            // without adding items.
            int run = ++searchRun;

            // Clearing here means results from an earlier search never mix with this one.
            items.Clear();
            resultStack.IsVisible = true;
            foundLabel.Text = "Searching...";

            string url = GumtreeDecoder.GetStuffUrlFromSearch("", "", "", keyword, 0);
            string contents = await Connection.GetHtmlStringAsync(url, HttpMethod.Get, false, "");
            // Checked after every await, because a newer search may have cleared items while this
            // fetch was waiting.
            if (run != searchRun)
            {
                return;
            }
            AddItems(new GumtreeDecoder().ExtractCarsAsync(contents, String.Empty, String.Empty, url));

            url = EbayDecoder.GetStuffUrlFromSearch("", "", "", keyword, 0);
            contents = await Connection.GetHtmlStringAsync(url, HttpMethod.Get, false, "");
            if (run != searchRun)
            {
                return;
            }
            AddItems(new EbayDecoder().ExtractCarsAsync(contents, String.Empty, String.Empty, url));

            // The count covers both sources together.
            foundLabel.Text = items.Count.ToString() + " items found";
        }

        void AddItems(List<Item> list)
        {
            foreach (Item x in list)
            {
                // A YearInt of -1 leaves the year out, so year 2015 with Ford, Focus and LX gives
                // "2015 Ford Focus LX" but no year gives "Ford Focus LX".
                if (x.YearInt == -1)
                {
                    x.Description = x.Make + " " + x.Model + " " + x.Badge;
                }
                else
                {
                    x.Description = x.YearInt + " " + x.Make + " " + x.Model + " " + x.Badge;
                }

                // A PriceInt of -1 shows a blank price, and 500 shows "$500".
                if (x.PriceInt == -1)
                {
                    x.Price = "";
                }
                else
                {
                    x.Price = "$" + x.PriceInt;
                }

                x.FavSource = "favorite24.png";
                items.Add(x);
            }
        }

        void ClearButton_Clicked(object sender, EventArgs e)
        {
            KeywordEntry.Text = "";
            items.Clear();
            foundLabel.Text = "";
            resultStack.IsVisible = false;
        }

        void ClearKeywordButton_Clicked(object sender, EventArgs e)
        {
            // Clearing the keyword also drops the results and hides resultStack.
            ClearButton_Clicked(sender, e);
        }

        void KeywordEntry_Focused(object sender, FocusEventArgs e)
        {

        }

        async void SortToolItem_Clicked(object sender, EventArgs e)
        {
            string sort = await DisplayActionSheet("Sort By", "None", null, "Price (Low to High)", "Price (High to Low)");
            // The copy is needed because items is cleared before the sorted rows are added back.
            List<Item> sorted = new List<Item>(items);

            if (sort == "Price (Low to High)")
            {
                // Rows with PriceInt -1 come first here and last in the high-to-low order.
                sorted.Sort((a, b) => a.PriceInt.CompareTo(b.PriceInt));
            }
            else if (sort == "Price (High to Low)")
            {
                sorted.Sort((a, b) => b.PriceInt.CompareTo(a.PriceInt));
            }
            else
            {
                // Choosing "None" or dismissing the sheet leaves the current order untouched.
                return;
            }

            items.Clear();
            foreach (Item x in sorted)
            {
                items.Add(x);
            }
        }

        void FilterToolItem_Clicked(object sender, EventArgs e)
        {
            // Each click flips resultStack between shown and hidden.
            resultStack.IsVisible = !resultStack.IsVisible;
        }
    }
}
