// Stand-in for Xamarin.Forms views and layouts, written from how EvvoDex calls them. Views hold
// their values and raise their events when code or a test driver says so; nothing is drawn.
// Properties that EvvoDex binds or styles are bindable; the rest are plain.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public class VisualElement : Element
    {
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create("BackgroundColor", typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create("IsVisible", typeof(bool), typeof(VisualElement), true);

        private ResourceDictionary resources;
        private Style style;

        public Color BackgroundColor { get { return (Color)GetValue(BackgroundColorProperty); } set { SetValue(BackgroundColorProperty, value); } }
        public bool IsVisible { get { return (bool)GetValue(IsVisibleProperty); } set { SetValue(IsVisibleProperty, value); } }
        public bool IsEnabled { get; set; } = true;
        public double Opacity { get; set; } = 1;
        public double WidthRequest { get; set; } = -1;
        public double HeightRequest { get; set; } = -1;
        public double MinimumHeightRequest { get; set; }
        public double ScaleX { get; set; } = 1;
        public double ScaleY { get; set; } = 1;
        public bool IsFocused { get; private set; }

        public event EventHandler<FocusEventArgs> Focused;

        // Setting a style applies its setters; values set on the element itself win.
        public Style Style
        {
            get { return style; }
            set
            {
                style = value;
                if (value != null)
                {
                    value.Apply(this);
                }
            }
        }

        public ResourceDictionary Resources
        {
            get
            {
                if (resources == null)
                {
                    resources = new ResourceDictionary();
                }
                return resources;
            }
            set { resources = value; }
        }

        public virtual INavigation Navigation
        {
            get
            {
                Element e = Parent;
                while (e != null && !(e is Page))
                {
                    e = e.Parent;
                }
                return e == null ? null : ((Page)e).Navigation;
            }
        }

        // Driver: the element gets the focus (raises Focused).
        public bool Focus()
        {
            IsFocused = true;
            if (Focused != null)
            {
                Focused(this, new FocusEventArgs(this, true));
            }
            return true;
        }

        public void Unfocus()
        {
            IsFocused = false;
        }
    }

    public class FocusEventArgs : EventArgs
    {
        public VisualElement VisualElement { get; private set; }
        public bool IsFocused { get; private set; }

        public FocusEventArgs(VisualElement visualElement, bool isFocused)
        {
            VisualElement = visualElement;
            IsFocused = isFocused;
        }
    }

    public class View : VisualElement
    {
        public Thickness Margin { get; set; }
        public LayoutOptions HorizontalOptions { get; set; } = LayoutOptions.Fill;
        public LayoutOptions VerticalOptions { get; set; } = LayoutOptions.Fill;
    }

    [ContentProperty("Children")]
    public abstract class Layout : View
    {
        public Thickness Padding { get; set; }
        public bool IsClippedToBounds { get; set; }
    }

    [ContentProperty("Children")]
    public abstract class Layout<T> : Layout where T : View
    {
        private ElementCollection<T> children;

        protected Layout()
        {
            children = new ElementCollection<T>(this);
        }

        public IList<T> Children
        {
            get { return children; }
        }

        internal override IEnumerable<Element> LogicalChildren()
        {
            return children;
        }
    }

    public class StackLayout : Layout<View>
    {
        public StackOrientation Orientation { get; set; }
        public double Spacing { get; set; }
    }

    public class AbsoluteLayout : Layout<View>
    {
        public static readonly BindableProperty LayoutBoundsProperty = BindableProperty.Create("LayoutBounds", typeof(Rectangle), typeof(AbsoluteLayout));
        public static readonly BindableProperty LayoutFlagsProperty = BindableProperty.Create("LayoutFlags", typeof(AbsoluteLayoutFlags), typeof(AbsoluteLayout));

        public static void SetLayoutBounds(BindableObject bindable, Rectangle bounds) { bindable.SetValue(LayoutBoundsProperty, bounds); }
        public static void SetLayoutFlags(BindableObject bindable, AbsoluteLayoutFlags flags) { bindable.SetValue(LayoutFlagsProperty, flags); }
    }

    public class Grid : Layout<View>
    {
        public static readonly BindableProperty RowProperty = BindableProperty.Create("Row", typeof(int), typeof(Grid));
        public static readonly BindableProperty ColumnProperty = BindableProperty.Create("Column", typeof(int), typeof(Grid));

        public IList<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
        public IList<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();
        public double RowSpacing { get; set; }
        public double ColumnSpacing { get; set; }

        public static void SetRow(BindableObject bindable, int value) { bindable.SetValue(RowProperty, value); }
        public static int GetRow(BindableObject bindable) { return (int)bindable.GetValue(RowProperty); }
        public static void SetColumn(BindableObject bindable, int value) { bindable.SetValue(ColumnProperty, value); }
        public static int GetColumn(BindableObject bindable) { return (int)bindable.GetValue(ColumnProperty); }
    }

    [ContentProperty("Content")]
    public class ContentView : Layout
    {
        private View content;

        public View Content
        {
            get { return content; }
            set
            {
                content = value;
                AdoptChild(value);
            }
        }

        internal override IEnumerable<Element> LogicalChildren()
        {
            return new Element[] { content };
        }
    }

    public class Frame : ContentView
    {
        public float CornerRadius { get; set; }
        public bool HasShadow { get; set; }
    }

    public class ScrollView : ContentView
    {
        public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BindableProperty.Create("VerticalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollView));
    }

    [ContentProperty("Text")]
    public class Label : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(Label));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(Label), Color.Default);

        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
        public Color TextColor { get { return (Color)GetValue(TextColorProperty); } set { SetValue(TextColorProperty, value); } }
        public double FontSize { get; set; } = 14;
        public FontAttributes FontAttributes { get; set; }
        public TextAlignment HorizontalTextAlignment { get; set; }
        public TextAlignment VerticalTextAlignment { get; set; }
        public LineBreakMode LineBreakMode { get; set; }
        public int MaxLines { get; set; }
        public Thickness Padding { get; set; }
    }

    public class Button : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(Button));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(Button), Color.Default);

        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
        public Color TextColor { get { return (Color)GetValue(TextColorProperty); } set { SetValue(TextColorProperty, value); } }
        public double FontSize { get; set; } = 14;
        public Color BorderColor { get; set; }
        public double BorderWidth { get; set; }
        public int CornerRadius { get; set; }
        public ICommand Command { get; set; }

        public event EventHandler Clicked;

        // Driver: presses the button (runs Command, then Clicked).
        public void SendClicked()
        {
            // The command runs even when the button is disabled, and its CanExecute is never
            // checked; in Xamarin.Forms a disabled button runs neither Command nor Clicked, and a
            // command whose CanExecute is false disables the button.
            if (Command != null)
            {
                Command.Execute(null);
            }
            if (Clicked != null && IsEnabled)
            {
                Clicked(this, EventArgs.Empty);
            }
        }
    }

    public class Image : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create("Source", typeof(ImageSource), typeof(Image), null, BindingMode.OneWay,
            delegate(BindableObject b, object o, object n) { ((Element)b).AdoptChild((Element)n); });

        public ImageSource Source { get { return (ImageSource)GetValue(SourceProperty); } set { SetValue(SourceProperty, value); } }
        public Aspect Aspect { get; set; }

        internal override IEnumerable<Element> LogicalChildren()
        {
            return new Element[] { Source };
        }
    }

    public class ImageButton : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create("Source", typeof(ImageSource), typeof(ImageButton), null, BindingMode.OneWay,
            delegate(BindableObject b, object o, object n) { ((Element)b).AdoptChild((Element)n); });

        public ImageSource Source { get { return (ImageSource)GetValue(SourceProperty); } set { SetValue(SourceProperty, value); } }
        public Thickness Padding { get; set; }
        public Color BorderColor { get; set; }

        public event EventHandler Clicked;

        internal override IEnumerable<Element> LogicalChildren()
        {
            return new Element[] { Source };
        }

        // Driver: presses the button (raises Clicked).
        public void SendClicked()
        {
            if (Clicked != null && IsEnabled)
            {
                Clicked(this, EventArgs.Empty);
            }
        }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public string OldTextValue { get; private set; }
        public string NewTextValue { get; private set; }

        public TextChangedEventArgs(string oldTextValue, string newTextValue)
        {
            OldTextValue = oldTextValue;
            NewTextValue = newTextValue;
        }
    }

    public class Entry : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(Entry), null, BindingMode.TwoWay,
            delegate(BindableObject b, object o, object n)
            {
                Entry e = (Entry)b;
                if (e.TextChanged != null)
                {
                    e.TextChanged(e, new TextChangedEventArgs((string)o, (string)n));
                }
            });
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(Entry), Color.Default);
        public static readonly BindableProperty PlaceholderColorProperty = BindableProperty.Create("PlaceholderColor", typeof(Color), typeof(Entry), Color.Default);

        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
        public Color TextColor { get { return (Color)GetValue(TextColorProperty); } set { SetValue(TextColorProperty, value); } }
        public Color PlaceholderColor { get { return (Color)GetValue(PlaceholderColorProperty); } set { SetValue(PlaceholderColorProperty, value); } }
        public string Placeholder { get; set; }
        public double FontSize { get; set; } = 14;

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler Completed;

        // Driver: the user pressed return.
        public void SendCompleted()
        {
            if (Completed != null)
            {
                Completed(this, EventArgs.Empty);
            }
        }
    }

    // Items are strings; setting SelectedIndex (by code or driver) raises SelectedIndexChanged.
    public class Picker : View
    {
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(Picker), Color.Default);

        private ObservableCollection<string> items = new ObservableCollection<string>();
        private int selectedIndex = -1;

        public Color TextColor { get { return (Color)GetValue(TextColorProperty); } set { SetValue(TextColorProperty, value); } }
        public string Title { get; set; }
        public double FontSize { get; set; } = 14;

        public IList<string> Items
        {
            get { return items; }
        }

        // the choices shown: ItemsSource when set (shown by ToString), else Items
        public IList ItemsSource { get; set; }

        private IList Shown
        {
            get { return ItemsSource != null ? ItemsSource : items; }
        }

        public event EventHandler SelectedIndexChanged;

        public Picker()
        {
            items.CollectionChanged += delegate
            {
                if (selectedIndex >= items.Count)
                {
                    SelectedIndex = items.Count - 1;
                }
            };
        }

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                // An out-of-range index becomes -1 here, which clears the selection; Xamarin.Forms
                // instead clamps the index into -1..Count-1, so an index that is too large selects
                // the last item.
                if (value < -1 || value >= Shown.Count)
                {
                    value = -1;
                }
                if (value == selectedIndex)
                {
                    return;
                }
                selectedIndex = value;
                OnPropertyChanged("SelectedIndex");
                if (SelectedIndexChanged != null)
                {
                    SelectedIndexChanged(this, EventArgs.Empty);
                }
            }
        }

        public object SelectedItem
        {
            get { return selectedIndex >= 0 && selectedIndex < Shown.Count ? Shown[selectedIndex] : null; }
            set { SelectedIndex = Shown.IndexOf(value); }
        }
    }

    public class ToggledEventArgs : EventArgs
    {
        public bool Value { get; private set; }

        public ToggledEventArgs(bool value)
        {
            Value = value;
        }
    }

    public class Switch : View
    {
        private bool toggled;

        public event EventHandler<ToggledEventArgs> Toggled;

        public bool IsToggled
        {
            get { return toggled; }
            set
            {
                if (value != toggled)
                {
                    toggled = value;
                    if (Toggled != null)
                    {
                        Toggled(this, new ToggledEventArgs(value));
                    }
                }
            }
        }
    }

    public class ActivityIndicator : View
    {
        public bool IsRunning { get; set; }
        public Color Color { get; set; }
    }

    public class BoxView : View
    {
        public Color Color { get; set; }
    }

    public class ToolbarItem : Element
    {
        public string Text { get; set; }
        public ImageSource IconImageSource { get; set; }
        public bool IsEnabled { get; set; } = true;
        public ToolbarItemOrder Order { get; set; }

        public event EventHandler Clicked;

        // Driver: the user chose this item (raises Clicked when enabled).
        public void Activate()
        {
            if (Clicked != null && IsEnabled)
            {
                Clicked(this, EventArgs.Empty);
            }
        }

        public void SendClicked()
        {
            Activate();
        }
    }

    public abstract class Cell : Element
    {
    }

    [ContentProperty("View")]
    public class ViewCell : Cell
    {
        private View view;

        public View View
        {
            get { return view; }
            set
            {
                view = value;
                AdoptChild(value);
            }
        }

        internal override IEnumerable<Element> LogicalChildren()
        {
            return new Element[] { view };
        }
    }

    public class TextCell : Cell
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(TextCell));
        public static readonly BindableProperty DetailProperty = BindableProperty.Create("Detail", typeof(string), typeof(TextCell));

        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
        public string Detail { get { return (string)GetValue(DetailProperty); } set { SetValue(DetailProperty, value); } }
    }

    public class ImageCell : TextCell
    {
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create("ImageSource", typeof(ImageSource), typeof(ImageCell));

        public ImageSource ImageSource { get { return (ImageSource)GetValue(ImageSourceProperty); } set { SetValue(ImageSourceProperty, value); } }
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public object Group { get; private set; }
        public object Item { get; private set; }
        public int ItemIndex { get; private set; }

        public ItemTappedEventArgs(object group, object item, int itemIndex)
        {
            Group = group;
            Item = item;
            ItemIndex = itemIndex;
        }
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public object SelectedItem { get; private set; }
        public int SelectedItemIndex { get; private set; }

        public SelectedItemChangedEventArgs(object selectedItem, int selectedItemIndex)
        {
            SelectedItem = selectedItem;
            SelectedItemIndex = selectedItemIndex;
        }
    }

    internal static class ItemsHelper
    {
        internal static int IndexOf(IEnumerable source, object item)
        {
            int i = 0;
            foreach (object o in source == null ? new object[0] : source)
            {
                if (Object.Equals(o, item))
                {
                    return i;
                }
                i++;
            }
            return -1;
        }

        internal static object ItemAt(IEnumerable source, int index)
        {
            int i = 0;
            foreach (object o in source == null ? new object[0] : source)
            {
                if (i++ == index)
                {
                    return o;
                }
            }
            throw new ArgumentOutOfRangeException("index", "No item " + index + " in the items source.");
        }

        // The row the platform would show: the template's content, bound to the item.
        internal static object CreateRow(Element owner, DataTemplate template, object item)
        {
            object content = template.CreateContent();
            Element e = content as Element;
            if (e != null)
            {
                e.BindingContext = item;
                e.Parent = owner;
            }
            return content;
        }
    }

    public class ListView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IEnumerable), typeof(ListView));
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create("IsRefreshing", typeof(bool), typeof(ListView), false, BindingMode.TwoWay);
        public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create("RefreshCommand", typeof(ICommand), typeof(ListView));

        private object header;
        private object selectedItem;

        public IEnumerable ItemsSource { get { return (IEnumerable)GetValue(ItemsSourceProperty); } set { SetValue(ItemsSourceProperty, value); } }
        public bool IsRefreshing { get { return (bool)GetValue(IsRefreshingProperty); } set { SetValue(IsRefreshingProperty, value); } }
        public ICommand RefreshCommand { get { return (ICommand)GetValue(RefreshCommandProperty); } set { SetValue(RefreshCommandProperty, value); } }
        public DataTemplate ItemTemplate { get; set; }
        public bool IsPullToRefreshEnabled { get; set; }
        public bool HasUnevenRows { get; set; }
        public SelectionMode SelectionMode { get; set; } = SelectionMode.Single;
        public ListViewCachingStrategy CachingStrategy { get; set; }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

        public object Header
        {
            get { return header; }
            set
            {
                header = value;
                AdoptChild(value as Element);
            }
        }

        // Setting it raises ItemSelected.
        public object SelectedItem
        {
            get { return selectedItem; }
            set
            {
                if (Object.Equals(value, selectedItem))
                {
                    return;
                }
                selectedItem = value;
                if (ItemSelected != null)
                {
                    ItemSelected(this, new SelectedItemChangedEventArgs(value, ItemsHelper.IndexOf(ItemsSource, value)));
                }
            }
        }

        internal override IEnumerable<Element> LogicalChildren()
        {
            return new Element[] { header as Element };
        }

        // Driver: the user tapped row `index`: selects it (unless SelectionMode is None), then ItemTapped.
        public void NotifyRowTapped(int index)
        {
            object item = ItemsHelper.ItemAt(ItemsSource, index);
            if (SelectionMode != SelectionMode.None)
            {
                SelectedItem = item;
            }
            if (ItemTapped != null)
            {
                ItemTapped(this, new ItemTappedEventArgs(null, item, index));
            }
        }

        // Driver: the cell the platform would show for row `index`, bound to its item.
        public object CreateRow(int index)
        {
            return ItemsHelper.CreateRow(this, ItemTemplate, ItemsHelper.ItemAt(ItemsSource, index));
        }
    }

    public abstract class ItemsLayout
    {
        public ItemsLayoutOrientation Orientation { get; set; }
    }

    public class LinearItemsLayout : ItemsLayout
    {
    }

    public class GridItemsLayout : ItemsLayout
    {
        public int Span { get; set; }
        public double VerticalItemSpacing { get; set; }
        public double HorizontalItemSpacing { get; set; }

        public GridItemsLayout(ItemsLayoutOrientation orientation)
        {
            Orientation = orientation;
        }
    }

    public class ItemsView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IEnumerable), typeof(ItemsView));

        public IEnumerable ItemsSource { get { return (IEnumerable)GetValue(ItemsSourceProperty); } set { SetValue(ItemsSourceProperty, value); } }
        public DataTemplate ItemTemplate { get; set; }
        public ItemsLayout ItemsLayout { get; set; }
        public ItemSizingStrategy ItemSizingStrategy { get; set; }

        // Driver: the view the platform would show for item `index`, bound to it.
        public object CreateRow(int index)
        {
            return ItemsHelper.CreateRow(this, ItemTemplate, ItemsHelper.ItemAt(ItemsSource, index));
        }
    }

    public class CollectionView : ItemsView
    {
        public SelectionMode SelectionMode { get; set; }
        /// <summary>
        /// This is a plain property, so setting it raises no SelectionChanged event; CollectionView
        /// in Xamarin.Forms raises SelectionChanged when its selection changes.
        /// </summary>
        public object SelectedItem { get; set; }
    }
}
