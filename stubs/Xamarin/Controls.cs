// Stand-ins for FFImageLoading(.Forms), PanCardView (CardsView) and Rg.Plugins.Popup, and the
// Xamarin.Forms.PlatformConfiguration namespaces, written from how EvvoDex calls them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FFImageLoading
{
    // FFImageLoading's loader; the stand-in loads nothing.
    public class ImageService
    {
        private static ImageService instance = new ImageService();

        public static ImageService Instance
        {
            get { return instance; }
        }
    }
}

namespace FFImageLoading.Cache
{
    public enum CacheType { Memory, Disk, All, None }
}

namespace FFImageLoading.Forms
{
    public static class CachedImageEvents
    {
        public class ErrorEventArgs : System.EventArgs
        {
            public Exception Exception { get; private set; }

            public ErrorEventArgs(Exception exception)
            {
                Exception = exception;
            }
        }
    }

    public class CachedImage : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create("Source", typeof(ImageSource), typeof(CachedImage), null, BindingMode.OneWay,
            delegate(BindableObject b, object o, object n) { ((CachedImage)b).AdoptChild(n as Element); });

        public ImageSource Source { get { return (ImageSource)GetValue(SourceProperty); } set { SetValue(SourceProperty, value); } }
        /// <summary>
        /// Aspect and the properties below are plain properties in this stub, so a Binding or a
        /// style cannot set them. FFImageLoading declares them as bindable properties.
        /// </summary>
        public Aspect Aspect { get; set; }
        public ImageSource LoadingPlaceholder { get; set; }
        public ImageSource ErrorPlaceholder { get; set; }
        public bool DownsampleToViewSize { get; set; }
        public int RetryCount { get; set; }
        public double DownsampleHeight { get; set; }
        public FFImageLoading.Cache.CacheType? CacheType { get; set; }
        public TimeSpan? CacheDuration { get; set; }

        public event EventHandler<CachedImageEvents.ErrorEventArgs> Error;

        // Driver: the image failed to load.
        public void SendError(Exception exception)
        {
            if (Error != null)
            {
                Error(this, new CachedImageEvents.ErrorEventArgs(exception));
            }
        }
    }

    public class ImageSourceConverter : Xamarin.Forms.TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            return (ImageSource)value;
        }
    }
}

namespace PanCardView.Processors
{
    public interface ICardProcessor
    {
    }

    public class CarouselProcessor : ICardProcessor
    {
        public double ScaleFactor { get; set; }
        public double OpacityFactor { get; set; }
        public double RotationFactor { get; set; }
    }
}

namespace PanCardView.EventArgs
{
    public enum ItemSwipeDirection { Left, Right, Up, Down }

    public class CardSwipedEventArgs : System.EventArgs
    {
        public object Item { get; private set; }
        public int Index { get; private set; }
        public ItemSwipeDirection Direction { get; private set; }

        public CardSwipedEventArgs(object item, int index, ItemSwipeDirection direction)
        {
            Item = item;
            Index = index;
            Direction = direction;
        }
    }

    public class MovementEventArgs : System.EventArgs
    {
        public double Movement { get; private set; }

        public MovementEventArgs(double movement)
        {
            Movement = movement;
        }
    }
}

namespace PanCardView.Controls
{
    public class IndicatorsControl : View
    {
        public static readonly BindableProperty ToFadeDurationProperty = BindableProperty.Create("ToFadeDuration", typeof(int), typeof(IndicatorsControl));

    }

    public class ArrowControl : View
    {
        public static readonly BindableProperty ToFadeDurationProperty = BindableProperty.Create("ToFadeDuration", typeof(int), typeof(ArrowControl));

    }

    public class LeftArrowControl : ArrowControl
    {
    }

    public class RightArrowControl : ArrowControl
    {
    }
}

namespace PanCardView
{
    using PanCardView.EventArgs;
    using PanCardView.Processors;

    // Shows one item of ItemsSource at a time; the stand-in keeps the values.
    public class CardsView : Layout<View>
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IList), typeof(CardsView));
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create("SelectedIndex", typeof(int), typeof(CardsView), -1, BindingMode.TwoWay);
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create("ItemTemplate", typeof(DataTemplate), typeof(CardsView));

        public CardsView()
        {
        }

        public CardsView(ICardProcessor processor)
        {
            Processor = processor;
        }

        public ICardProcessor Processor { get; private set; }
        public IList ItemsSource { get { return (IList)GetValue(ItemsSourceProperty); } set { SetValue(ItemsSourceProperty, value); } }
        public int SelectedIndex { get { return (int)GetValue(SelectedIndexProperty); } set { SetValue(SelectedIndexProperty, value); } }
        public DataTemplate ItemTemplate { get { return (DataTemplate)GetValue(ItemTemplateProperty); } set { SetValue(ItemTemplateProperty, value); } }
        public double PanInterval { get; set; }
        public double InertialMotionTempo { get; set; }

    }

    public class CarouselView : CardsView
    {
        public CarouselView()
        {
        }

        public CarouselView(ICardProcessor processor) : base(processor)
        {
        }

        public double ItemScale { get; set; }
        public double PageScale { get; set; }
        public double ItemHorizontalSize { get; set; }
        public double ItemVerticalSize { get; set; }
        public double HorizontalSize { get; set; }
        public LayoutAlignment ItemVerticalAlignment { get; set; }
    }
}

namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions { Center, Left, Right, Top, Bottom }
}

namespace Rg.Plugins.Popup.Pages
{
    // A page shown over the current one.
    public class PopupPage : ContentPage
    {
    }
}

namespace Rg.Plugins.Popup.Services
{
    using Rg.Plugins.Popup.Pages;

    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
    }

    internal class PopupList : IPopupNavigation
    {
        private List<PopupPage> stack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack
        {
            get { return stack.AsReadOnly(); }
        }

        /// <summary>
        /// The page is only added to the list and sent Appearing. The animate argument is ignored.
        /// Pushing a page that is already on the stack adds it a second time here, while
        /// Rg.Plugins.Popup throws InvalidOperationException.
        /// </summary>
        public Task PushAsync(PopupPage page, bool animate = true)
        {
            Console.WriteLine("[popup] push " + page.GetType().Name);
            stack.Add(page);
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            // An empty stack gives a completed task here, while Rg.Plugins.Popup throws
            // IndexOutOfRangeException when there is no page to pop.
            if (stack.Count > 0)
            {
                return RemovePageAsync(stack[stack.Count - 1], animate);
            }
            return Task.CompletedTask;
        }

        private Task RemovePageAsync(PopupPage page, bool animate)
        {
            if (stack.Remove(page))
            {
                Console.WriteLine("[popup] pop " + page.GetType().Name);
                page.SendDisappearing();
            }
            return Task.CompletedTask;
        }
    }

    public static class PopupNavigation
    {
        private static IPopupNavigation instance = new PopupList();

        public static IPopupNavigation Instance
        {
            get { return instance; }
        }

        public static IReadOnlyList<PopupPage> PopupStack
        {
            get { return instance.PopupStack; }
        }

        public static Task PushAsync(PopupPage page, bool animate = true)
        {
            return instance.PushAsync(page, animate);
        }

        public static Task PopAsync(bool animate = true)
        {
            return instance.PopAsync(animate);
        }

    }
}

namespace Rg.Plugins.Popup.Extensions
{
    using Rg.Plugins.Popup.Pages;
    using Rg.Plugins.Popup.Services;

    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation sender, PopupPage page, bool animate = true)
        {
            return PopupNavigation.Instance.PushAsync(page, animate);
        }

        public static Task PopPopupAsync(this INavigation sender, bool animate = true)
        {
            return PopupNavigation.Instance.PopAsync(animate);
        }
    }
}

namespace Xamarin.Forms.PlatformConfiguration
{
    public interface IConfigPlatform
    {
    }

    public sealed class Android : IConfigPlatform
    {
    }

}

namespace Xamarin.Forms.PlatformConfiguration.AndroidSpecific
{
    public enum WindowSoftInputModeAdjust { Pan, Resize, Unspecified }
}
