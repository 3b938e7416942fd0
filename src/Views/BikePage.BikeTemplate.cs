/*
 * Builds the visual row for each bike in the page's list and handles that row's share and
 * favourite taps. CreateBikeTemplate returns a DataTemplate whose factory makes a BikeRow grid.
 * The grid stacks a photo with semi-transparent price, site, distance and location strips in its
 * top row, and puts the description in its second row. Every control binds by property name to the
 * row's binding context, a Bike. The buttons are wired to that same BikeRow instance, so a tap
 * acts on the Bike shown in the row where it happened.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EvvoDex.Services;
using Xamarin.Essentials;
using EvvoDex.Models;
using Plugin.Share;
using Plugin.Settings;

namespace EvvoDex.Views
{
    public partial class BikePage : ContentPage
    {
        AdControlView AdBanner = new AdControlView();

        /// <summary>
        /// The factory lambda runs each time the list needs a new row, so every row gets its own
        /// controls and its own BikeRow to handle its clicks.
        /// </summary>
        private DataTemplate CreateBikeTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new BikeRow();
                // Row 0 holds the image and its overlays, and row 1 holds the description; on a
                // phone they are 150 and 20 units high.
                grid.RowDefinitions.Add(new RowDefinition { Height = new OnIdiom<GridLength> { Tablet = 450, Phone = 150 } });
                grid.RowDefinitions.Add(new RowDefinition { Height = new OnIdiom<GridLength> { Tablet = 50, Phone = 20 } });

                // Both sizes are looked up once per row and shared by every label below: Title on
                // tablets, Small on phones.
                var titleSize = Device.GetNamedSize(NamedSize.Title, typeof(Label));
                var smallSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));

                // The image is cached in memory only, is retried up to 3 times, and is scaled down
                // to its view size before decoding.
                var image = new FFImageLoading.Forms.CachedImage
                {
                    DownsampleToViewSize = true,
                    RetryCount = 3,
                    CacheType = FFImageLoading.Cache.CacheType.Memory,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Black,
                    WidthRequest = 90,
                    HeightRequest = new OnIdiom<double> { Tablet = 450, Phone = 250 }
                };
                image.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "Image");
                image.Error += CachedImage_Error;
                Grid.SetRow(image, 0);
                grid.Children.Add(image);

                var actionsLayout = new StackLayout
                {
                    Padding = new Thickness(1),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    BackgroundColor = Color.Transparent
                };
                // The actions strip, site, km and location layouts all go in row 0, column 0 with
                // the image. Their Start/End options pin them to different corners, and the grid
                // draws children in the order they are added, so each later strip covers the
                // image.
                Grid.SetRow(actionsLayout, 0);
                Grid.SetColumn(actionsLayout, 0);

                // The 0.5 opacity fades the black background and the green text together, so the
                // price reads as a translucent tag over the photo.
                var priceLabel = new Label
                {
                    TextColor = Color.LightGreen,
                    BackgroundColor = Color.Black,
                    Opacity = 0.5,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = new OnIdiom<double> { Tablet = titleSize, Phone = smallSize }
                };
                priceLabel.SetBinding(Label.TextProperty, "Price");
                actionsLayout.Children.Add(priceLabel);

                var shareButton = new ImageButton
                {
                    Margin = new Thickness(5),
                    Padding = new Thickness(0),
                    Source = "share.png",
                    HorizontalOptions = LayoutOptions.Start,
                    HeightRequest = 20,
                    WidthRequest = 20,
                    BorderColor = Color.Transparent,
                    BackgroundColor = Color.Transparent
                };
                // Handlers are attached to the grid rather than the page because the grid's
                // binding context is the Bike that the tap belongs to.
                shareButton.Clicked += grid.ShareBtn_Clicked;
                actionsLayout.Children.Add(shareButton);

                var favouriteButton = new ImageButton
                {
                    Margin = new Thickness(5),
                    Padding = new Thickness(0),
                    HorizontalOptions = LayoutOptions.Start,
                    HeightRequest = 20,
                    WidthRequest = 20
                };
                // The icon comes from the Bike's FavSource, so a recycled row shows that item's
                // state. FavouriteBtn_Clicked rebinds this same path after changing it.
                favouriteButton.SetBinding(ImageButton.SourceProperty, "FavSource");
                favouriteButton.Clicked += grid.FavouriteBtn_Clicked;
                actionsLayout.Children.Add(favouriteButton);
                grid.Children.Add(actionsLayout);

                // The site strip's size depends on the idiom: 150 by 150 on tablets and 35 wide by
                // 20 high on phones.
                var siteLayout = new StackLayout
                {
                    Padding = new Thickness(1),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    BackgroundColor = Color.Transparent,
                    Opacity = 0.5,
                    HeightRequest = new OnIdiom<double> { Tablet = 150, Phone = 20 },
                    WidthRequest = new OnIdiom<double> { Tablet = 150, Phone = 35 }
                };
                Grid.SetRow(siteLayout, 0);
                Grid.SetColumn(siteLayout, 0);

                var siteLabel = new Label
                {
                    TextColor = Color.Yellow,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalTextAlignment = TextAlignment.Center,
                    BackgroundColor = Color.Transparent,
                    FontSize = new OnIdiom<double> { Tablet = titleSize, Phone = smallSize }
                };
                siteLabel.SetBinding(Label.TextProperty, "Site");
                siteLayout.Children.Add(siteLabel);
                grid.Children.Add(siteLayout);

                var kmLayout = new StackLayout
                {
                    Padding = new Thickness(1),
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    BackgroundColor = Color.Black,
                    Opacity = 0.5
                };
                Grid.SetRow(kmLayout, 0);
                Grid.SetColumn(kmLayout, 0);

                var kmLabel = new Label
                {
                    TextColor = Color.LightBlue,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    BackgroundColor = Color.Transparent,
                    FontSize = new OnIdiom<double> { Tablet = titleSize, Phone = smallSize }
                };
                kmLabel.SetBinding(Label.TextProperty, "Km");
                kmLayout.Children.Add(kmLabel);
                grid.Children.Add(kmLayout);

                var locationLayout = new StackLayout
                {
                    Padding = new Thickness(1),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    BackgroundColor = Color.Black,
                    Opacity = 0.5
                };
                Grid.SetRow(locationLayout, 0);
                Grid.SetColumn(locationLayout, 0);

                var locationLabel = new Label
                {
                    TextColor = Color.LightBlue,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    BackgroundColor = Color.Transparent,
                    FontSize = new OnIdiom<double> { Tablet = titleSize, Phone = smallSize }
                };
                locationLabel.SetBinding(Label.TextProperty, "Location");
                locationLayout.Children.Add(locationLabel);
                grid.Children.Add(locationLayout);

                var descriptionLayout = new StackLayout { Orientation = StackOrientation.Vertical };
                // This is the only element placed in row 1, below the photo.
                Grid.SetRow(descriptionLayout, 1);

                var descriptionLabel = new Label
                {
                    FontSize = new OnIdiom<double> { Tablet = titleSize, Phone = smallSize }
                };
                descriptionLabel.SetBinding(Label.TextProperty, "Description");
                descriptionLayout.Children.Add(descriptionLabel);
                grid.Children.Add(descriptionLayout);

                var adLayout = new StackLayout();
                var adBanner = new AdControlView { HorizontalOptions = LayoutOptions.CenterAndExpand };
                // Visibility follows the item's showAd value, so only the bikes that set it show a
                // banner.
                adBanner.SetBinding(VisualElement.IsVisibleProperty, "showAd");
                // Both resource keys must exist and hold Color values, or the cast or lookup
                // throws while the row is being built.
                adBanner.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                    (Color)Application.Current.Resources["LightPrimaryColor"],
                    (Color)Application.Current.Resources["DarkPrimaryColor"]);
                adLayout.Children.Add(adBanner);
                // No row is set on the ad layout, so Grid puts it in row 0 together with the
                // image.
                grid.Children.Add(adLayout);

                return grid;
            });
        }

        private async void CachedImage_Error(object sender, FFImageLoading.Forms.CachedImageEvents.ErrorEventArgs e)
        {
        }
    }

    // a bike row of the list: its binding context is the Bike
    public class BikeRow : Grid
    {
        /// <summary>
        /// Reads and writes go straight to the Bike in BindingContext. If the context is not a
        /// Bike, `as` yields null and both accessors throw NullReferenceException.
        /// </summary>
        string FavSource
        {
            get { return (BindingContext as Bike).FavSource; }
            set { (BindingContext as Bike).FavSource = value; }
        }

        internal void ShareBtn_Clicked(object sender, EventArgs e)
        {
            // The Bike's Title is used for both the message text and its title, and the Bike's Url
            // is attached as the link.
            CrossShare.Current.Share(new Plugin.Share.Abstractions.ShareMessage
            {
                Text = (BindingContext as Bike).Title ,
                Title = (BindingContext as Bike).Title,
                Url = (BindingContext as Bike).Url
            }) ;
        }

        internal async void FavouriteBtn_Clicked(object sender, EventArgs e)
        {
            (BindingContext as Bike).IsFavourite = !(BindingContext as Bike).IsFavourite;
            // The new state is saved under the Bike's FormattedAdId, so every ad has its own
            // boolean entry in the settings. It must be written after the toggle so the saved
            // value matches IsFavourite.
            CrossSettings.Current.AddOrUpdateValue((BindingContext as Bike).FormattedAdId, (BindingContext as Bike).IsFavourite);
            // The favourites page gets the updated flag and the Bike so it can match the change.
            FavPage.UpdateFav((BindingContext as Bike).IsFavourite, (BindingContext as Bike));
            // For example, if IsFavourite was false it becomes true above, true is saved, and the
            // icon becomes "favorite.png". Tapping again sets it back to false and "fav.png".
            var fav = (BindingContext as Bike).IsFavourite ? "favorite.png" : "fav.png";
            // The icon name is written into the Bike itself through the FavSource accessor, so the
            // value stays with the item and not with this row.
            FavSource = fav;
            (sender as ImageButton).SetBinding(ImageButton.SourceProperty, "FavSource");
        }
    }
}
