/*
 * Builds a data template for image cards: a rounded 400 by 300 frame holding a cached image, with
 * the image source and frame background both bound to each item's properties.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace EvvoDex.Views
{
    public partial class ItemDetailPage : ContentPage
    {
        private static DataTemplate CreateImageCardTemplate()
        {
            // The factory runs for each templated item, so every card gets its own image and
            // frame.
            return new DataTemplate(() =>
            {
                var image = new CachedImage
                {
                    LoadingPlaceholder = "autoscanner.gif"
                };
                // Binds by name, so bound items need a Source property.
                image.SetBinding(CachedImage.SourceProperty, "Source");

                // Zero padding plus clipping lets the image fill the frame and be cut to its
                // rounded corners.
                var frame = new Frame
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    HeightRequest = 300d,
                    WidthRequest = 400d,
                    Padding = new Thickness(0d),
                    HasShadow = false,
                    IsClippedToBounds = true,
                    CornerRadius = 10f,
                    Content = image
                };
                frame.SetBinding(VisualElement.BackgroundColorProperty, "Color");

                return new ContentView
                {
                    Content = frame
                };
            });
        }
    }
}
