/*
 * Builds in code the view for one car row. It is a two-row Grid with a cached photo on top and a
 * description strip below. Semi-transparent strips for km, location and price, plus share and
 * favourite buttons, sit over the photo. Each control binds by property name to the row's binding
 * context, which must supply Image, Km, Location, Price, Description and FavSource. Image errors
 * and button clicks are handled by the owning CarPage given to the constructor. Sizes switch
 * between tablet and phone values through OnIdiom.
 */
using System;
using FFImageLoading.Cache;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace EvvoDex.Views
{
    public partial class CarPage : ContentPage
    {
        private sealed partial class CarRowTemplate
        {
            /// <summary>
            /// Owning page whose handler methods are attached to every row's controls, so it must
            /// be set before LoadDataTemplate runs.
            /// </summary>
            readonly CarPage root;

            internal CarRowTemplate(CarPage root)
            {
                this.root = root;
            }

            /// <summary>
            /// Each call builds new controls and new handler subscriptions, so no view object is
            /// shared between rows.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var template_root = new Grid();
                // Top row holds the photo and all overlays: 250 units tall on tablet, 150 on
                // phone.
                template_root.RowDefinitions.Add(new RowDefinition
                {
                    Height = new OnIdiom<GridLength> { Tablet = 250d, Phone = 150d }
                });
                // Bottom row holds the description: 50 units on tablet, 20 on phone.
                template_root.RowDefinitions.Add(new RowDefinition
                {
                    Height = new OnIdiom<GridLength> { Tablet = 50d, Phone = 20d }
                });

                // Images are cached in memory only, kept for two days and downsampled to the
                // view's size. Both placeholders are turned from file names into image sources by
                // FFImageLoading's converter.
                var cachedImage = new CachedImage
                {
                    DownsampleToViewSize = true,
                    CacheType = CacheType.Memory,
                    LoadingPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("autoscanner.gif"),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    CacheDuration = TimeSpan.FromDays(2),
                    ErrorPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("image_error.png"),
                    BackgroundColor = Color.Black,
                    WidthRequest = 90d
                };
                // Source comes from the item's Image property. Load failures raise Error, which
                // the page handles.
                cachedImage.SetBinding(CachedImage.SourceProperty, "Image");
                cachedImage.Error += root.CachedImage_Error;
                Grid.SetRow(cachedImage, 0);
                // Request 450 on tablet and 250 on phone. The row height set above still bounds
                // what the grid gives the image.
                cachedImage.HeightRequest = new OnIdiom<double> { Tablet = 450d, Phone = 250d };
                template_root.Children.Add(cachedImage);

                var kmLayout = new StackLayout
                {
                    Padding = new Thickness(1d),
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    BackgroundColor = Color.Black,
                    Opacity = 0.5
                };
                // Shares row 0, column 0 with the photo and is added after it, so it draws on top.
                // EndAndExpand on both axes puts it at the bottom-right corner.
                Grid.SetRow(kmLayout, 0);
                Grid.SetColumn(kmLayout, 0);
                var kmLabel = new Label
                {
                    TextColor = Color.LightBlue,
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    BackgroundColor = Color.Transparent
                };
                // The 0.5 opacity is set on the layout, so it dims this label's text as well as
                // the black backing.
                kmLabel.SetBinding(Label.TextProperty, "Km");
                // Replaces the Micro size from the initializer: Title on tablet, Small on phone.
                kmLabel.FontSize = new OnIdiom<double>
                {
                    Tablet = Device.GetNamedSize(NamedSize.Title, typeof(Label)),
                    Phone = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                };
                kmLayout.Children.Add(kmLabel);
                template_root.Children.Add(kmLayout);

                var locationLayout = new StackLayout
                {
                    Padding = new Thickness(1d),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    BackgroundColor = Color.Black,
                    Opacity = 0.5
                };
                // Same cell as the photo. Start horizontally and End vertically place it at the
                // bottom-left, opposite the km strip.
                Grid.SetRow(locationLayout, 0);
                Grid.SetColumn(locationLayout, 0);
                var locationLabel = new Label
                {
                    TextColor = Color.LightBlue,
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    BackgroundColor = Color.Transparent
                };
                locationLabel.SetBinding(Label.TextProperty, "Location");
                locationLabel.FontSize = new OnIdiom<double>
                {
                    Tablet = Device.GetNamedSize(NamedSize.Title, typeof(Label)),
                    Phone = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                };
                locationLayout.Children.Add(locationLabel);
                template_root.Children.Add(locationLayout);

                var priceLayout = new StackLayout
                {
                    Padding = new Thickness(1d),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    BackgroundColor = Color.Transparent
                };
                // Top-left of the photo. Here the container stays transparent and the label itself
                // carries the black backing and 0.5 opacity.
                Grid.SetRow(priceLayout, 0);
                Grid.SetColumn(priceLayout, 0);
                var priceLabel = new Label
                {
                    TextColor = Color.Yellow,
                    BackgroundColor = Color.Black,
                    Opacity = 0.5,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                priceLabel.SetBinding(Label.TextProperty, "Price");
                // Same Title and Small sizes as the km and location labels, so all three overlays
                // match.
                priceLabel.FontSize = new OnIdiom<double>
                {
                    Tablet = Device.GetNamedSize(NamedSize.Title, typeof(Label)),
                    Phone = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                };
                priceLayout.Children.Add(priceLabel);
                template_root.Children.Add(priceLayout);

                var descriptionLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    BackgroundColor = Color.Black
                };
                // Only row 1 is set; the column stays at its default of 0.
                Grid.SetRow(descriptionLayout, 1);
                var descriptionLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    BackgroundColor = Color.Black,
                    TextColor = Color.White
                };
                descriptionLabel.SetBinding(Label.TextProperty, "Description");
                // Large on tablet and Small on phone, replacing the Small size set in the
                // initializer.
                descriptionLabel.FontSize = new OnIdiom<double>
                {
                    Tablet = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    Phone = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                };
                descriptionLayout.Children.Add(descriptionLabel);
                template_root.Children.Add(descriptionLayout);

                var buttonStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand
                };
                // Top-right of the photo and added last, so both buttons sit above the photo and
                // the other overlays.
                Grid.SetRow(buttonStack, 0);
                var shareButton = new ImageButton
                {
                    Source = "share.png",
                    BackgroundColor = Color.Transparent,
                    HeightRequest = 40,
                    WidthRequest = 40
                };
                // The share icon is fixed. The click handler receives the button as sender, and
                // the button inherits the row's binding context.
                shareButton.Clicked += root.ShareBtn_Clicked;
                buttonStack.Children.Add(shareButton);
                var favouriteButton = new ImageButton
                {
                    BackgroundColor = Color.Transparent,
                    HeightRequest = 40,
                    WidthRequest = 40
                };
                // The favourite icon is bound to FavSource, so it changes whenever the item's
                // value changes.
                favouriteButton.SetBinding(ImageButton.SourceProperty, "FavSource");
                favouriteButton.Clicked += root.FavouriteBtn_Clicked;
                buttonStack.Children.Add(favouriteButton);
                template_root.Children.Add(buttonStack);
                // Returned as object, the root Grid of one row.
                return template_root;
            }
        }
    }
}
