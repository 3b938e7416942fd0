/*
 * Builds the cells of the offer list and handles the share and favourite buttons on each row, plus
 * what the page does when it is left. CreateItemTemplate hands LoadItemCell to a DataTemplate, and
 * each cell's controls bind to properties of the row's Item. Each button handler gets that Item
 * back from the button's BindingContext. Favouriting switches the Item's FavSource between two
 * image names, reports the change through ToggleFavorite, and keeps a running count in persisted
 * settings. Labels share a "LabelStyle" style, looked up in the page's resources first and then in
 * the application's.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using FFImageLoading;
using EvvoDex.Models;
using EvvoDex.Services;
using EvvoDex.Services.Account_Related_Services;
using EvvoDex.Services.Session_Related_Services;
using EvvoDex.Helper;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;
using Plugin.Settings;
using Plugin.Share;
using Plugin.Share.Abstractions;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvvoDex.Views
{
    public partial class ShoppingPage : ContentPage
    {
        /// <summary>
        /// Calls the base handler and returns false, which reports the press as unhandled so the
        /// platform carries out its normal back navigation.
        /// </summary>
        [ExcludeFromCodeCoverage]
        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();

            return false;
        }

        async void FavouriteBtn_Clicked(object sender, EventArgs e)
        {
            ToggleFavorite toggle = new ToggleFavorite();
            // The count defaults to 0 when nothing is stored yet. Each toggle moves it by one, and
            // it is saved only at the end of the method.
            int favouriteCount = CrossSettings.Current.GetValueOrDefault("favourite_count", 0);
            // The sender must be an ImageButton whose BindingContext is an Item; any other sender
            // makes this cast throw.
            Item item = (Item)((ImageButton)sender).BindingContext;
            string message;

            // Only the "favorite24png.png" image marks an item as a favourite. Any other value,
            // including null, takes the add branch below.
            if (item.FavSource == "favorite24png.png")
            {
                // Besides changing the item's FavSource, the handler also sets the button's Source
                // directly, next to its FavSource binding.
                item.FavSource = "favorite24.png";
                ((ImageButton)sender).Source = item.FavSource;
                favouriteCount--;

                // Sends to DB
                toggle.ToggleFavoriteMethod(Global.loggedInUserID, item.Id, false);

                message = "Borttagen från favoriter";
                DependencyService.Get<IToast>().Show(message);

            }
            else
            {
                // A guest user (ID 0) can remove favourites but cannot add them. They get a popup
                // instead, and the method returns before the item, the server or the stored count
                // change.
                if (Global.loggedInUserID == 0)
                {
                    var notLoggedInView = new NotLoggedInPopupView();
                    await Navigation.PushPopupAsync(notLoggedInView);
                    return;
                }

                item.FavSource = "favorite24png.png";
                ((ImageButton)sender).Source = item.FavSource;
                favouriteCount++;

                // Sends to DB
                toggle.ToggleFavoriteMethod(Global.loggedInUserID, item.Id, true);

                message = "Tillagd i favoriter";
                DependencyService.Get<IToast>().Show(message);
            }

            // For example, a stored count of 3 becomes 2 after a removal and is written back under
            // the same key.
            CrossSettings.Current.AddOrUpdateValue("favourite_count", favouriteCount);
        }

        async void ShareBtn_Clicked(object sender, EventArgs e)
        {
            Item item = (Item)((ImageButton)sender).BindingContext;
            // The title joins the description and the price with a single space, so "Bike" and 500
            // give "Bike 500".
            await CrossShare.Current.Share(new ShareMessage
            {
                Title = item.Description + "\u0020" + item.Price,
                Text = item.ToStringEmbedded(),
                Url = item.Url
            });
        }
        [ExcludeFromCodeCoverage]
        protected override void OnDisappearing()
        {
            // Each time the page leaves the screen, this empties its item list if it has entries
            // and switches off the loadNewInForeground flag.
            if (items.Count != 0)
            {
                items.Clear();
            }
            Global.loadNewInForeground = false;
        }

        // Offer row: photo with price and action buttons, description, then distance, location and category
        DataTemplate CreateItemTemplate()
        {
            // A DataTemplate built from a factory calls LoadItemCell for every cell it creates, so
            // each row gets its own controls and its own handler subscriptions.
            return new DataTemplate(LoadItemCell);
        }

        object LoadItemCell()
        {
            var cell = new ViewCell();
            var rowLayout = new StackLayout { Margin = new Thickness(1), Padding = new Thickness(0) };

            // Every child goes into row 0 and column 0, so the photo, the price overlay and the
            // action column are stacked on top of each other. The price sits at the top left, and
            // the actions sit at the right edge, centred vertically.
            var headerGrid = new Grid();

            // With caching off, the photo is fetched from the bound URI each time it loads instead
            // of coming from the image cache.
            var photoSource = new UriImageSource { CacheValidity = TimeSpan.Zero, CachingEnabled = false };
            photoSource.SetBinding(UriImageSource.UriProperty, "Image");
            var photo = new Image
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.AspectFit,
                HeightRequest = 180,
                BackgroundColor = Color.Black,
                Source = photoSource
            };
            headerGrid.Children.Add(photo);

            // Opacity 0.5 applies to the whole strip, so the green price text also shows at half
            // opacity over the photo.
            var priceLayout = new StackLayout
            {
                Padding = new Thickness(1),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Black,
                Opacity = 0.5
            };
            Grid.SetRow(priceLayout, 0);
            Grid.SetColumn(priceLayout, 0);
            var priceLabel = new Label
            {
                TextColor = Color.LightGreen,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                BackgroundColor = Color.Transparent
            };
            priceLabel.SetBinding(Label.TextProperty, "Price");
            priceLayout.Children.Add(priceLabel);
            headerGrid.Children.Add(priceLayout);

            var actionsLayout = new StackLayout
            {
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(actionsLayout, 0);
            Grid.SetColumn(actionsLayout, 0);

            // Shows the item's bound Source value as a small image above the two buttons.
            var sourceImage = new Image { HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 25 };
            sourceImage.SetBinding(Image.SourceProperty, "Source");
            actionsLayout.Children.Add(sourceImage);

            var shareButton = new ImageButton
            {
                Margin = new Thickness(10),
                Padding = new Thickness(5),
                Source = "share.png",
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 40,
                WidthRequest = 40
            };
            shareButton.Clicked += ShareBtn_Clicked;
            actionsLayout.Children.Add(shareButton);

            // This button has no fixed Source. Its image comes only from the FavSource binding,
            // which the click handler switches.
            var favouriteButton = new ImageButton
            {
                Margin = new Thickness(10),
                Padding = new Thickness(5),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HeightRequest = 40,
                WidthRequest = 40
            };
            favouriteButton.SetBinding(ImageButton.SourceProperty, "FavSource");
            favouriteButton.Clicked += FavouriteBtn_Clicked;
            actionsLayout.Children.Add(favouriteButton);

            headerGrid.Children.Add(actionsLayout);
            rowLayout.Children.Add(headerGrid);

            var descriptionLabel = CreateRowLabel("Description", NamedSize.Large);
            rowLayout.Children.Add(descriptionLabel);

            var detailsLayout = new StackLayout { Orientation = StackOrientation.Horizontal };

            // Each detail label has a fixed width of 100. The location label centres and expands,
            // so it takes the space between the distance and the category.
            var distanceLabel = CreateRowLabel("Km", NamedSize.Small);
            distanceLabel.WidthRequest = 100;
            detailsLayout.Children.Add(distanceLabel);

            var locationLabel = CreateRowLabel("Location", NamedSize.Small);
            locationLabel.WidthRequest = 100;
            locationLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            detailsLayout.Children.Add(locationLabel);

            var categoryLabel = CreateRowLabel("Catagory", NamedSize.Small);
            categoryLabel.WidthRequest = 100;
            detailsLayout.Children.Add(categoryLabel);

            rowLayout.Children.Add(detailsLayout);

            var separator = new BoxView { HeightRequest = 1, BackgroundColor = Color.LightGray };
            Grid.SetRow(separator, 1);
            rowLayout.Children.Add(separator);

            cell.View = rowLayout;
            return cell;
        }

        /// <summary>
        /// Binds the text to the given property path and the background to the row's RowColor.
        /// NoWrap keeps each label on a single line. The explicit FontSize is a local value, so it
        /// overrides any size set in the shared style.
        /// </summary>
        Label CreateRowLabel(string textPath, NamedSize fontSize)
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, textPath);
            label.SetBinding(VisualElement.BackgroundColorProperty, "RowColor");
            label.Style = FindLabelStyle();
            label.LineBreakMode = LineBreakMode.NoWrap;
            label.FontSize = Device.GetNamedSize(fontSize, typeof(Label));
            return label;
        }

        /// <summary>
        /// Page resources win over application resources. If neither has the key, the method
        /// returns null and the label stays unstyled. If the resource under that key is not a
        /// Style, the cast throws.
        /// </summary>
        Style FindLabelStyle()
        {
            object style;
            if (Resources != null && Resources.TryGetValue("LabelStyle", out style))
            {
                return (Style)style;
            }
            if (Application.Current != null && Application.Current.Resources.TryGetValue("LabelStyle", out style))
            {
                return (Style)style;
            }
            return null;
        }
    }
}
