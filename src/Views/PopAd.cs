using System;
using EvvoDex.Models;
using Plugin.Settings;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace EvvoDex.Views
{
    // popup of choices; the one picked is kept in the settings under the popup's key
    public class PopAd : PopupPage
    {
        public enum eSortType
        {
            Yearasc,
            YearDesc,
            KmAsc,
            KmDesc,
            PriceAsc,
            PriceDesc,
            BodyTypeAsc
        }

        public PopAd(string key, FormFactor formFactor)
        {
            var layout = new StackLayout { BackgroundColor = Color.White };
            // One button per sort type, skipping BodyTypeAsc. The setting stores the member name,
            // e.g. "PriceDesc", so renaming a member changes the stored values.
            foreach (eSortType sortType in Enum.GetValues(typeof(eSortType)))
            {
                // body type order is the page's own, for a picked body type
                if (sortType == eSortType.BodyTypeAsc)
                {
                    continue;
                }
                var button = new Button { Text = sortType.ToString() };
                button.Clicked += async (sender, e) =>
                {
                    // Saved before the popup closes, so the choice stands even if closing fails.
                    CrossSettings.Current.AddOrUpdateValue(key, sortType.ToString());
                    await Navigation.PopPopupAsync();
                };
                layout.Children.Add(button);
            }
            Content = layout;
        }
    }
}
