// Stand-in for Xamarin.Forms value types (Color, Thickness, LayoutOptions, GridLength, enums,
// ImageSource, OnIdiom/OnPlatform, Style, ResourceDictionary, DataTemplate), written from how
// EvvoDex calls them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace Xamarin.Forms
{
    /// <summary>
    /// Plain Xamarin.Forms value types and helpers. Colors are parsed from hex and compared by
    /// channel and by whether they were set. Image sources are chosen from strings. Styles are
    /// applied through BindableObject, and resource dictionaries look in their merged dictionaries
    /// after their own keys. Data templates are built from a factory, and the theme binding applies
    /// its value through SetValueFromBinding.
    /// </summary>
    public enum StackOrientation { Vertical, Horizontal }
    public enum TextAlignment { Start, Center, End }
    public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }
    [Flags] public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }
    public enum Aspect { AspectFit, AspectFill, Fill }
    public enum NamedSize { Default, Micro, Small, Medium, Large, Body, Header, Title, Subtitle, Caption }
    public enum TargetPlatform { Other, iOS, Android, WinPhone, Windows }
    public enum TargetIdiom { Unsupported, Phone, Tablet, Desktop, TV, Watch }
    public enum SelectionMode { None, Single, Multiple }
    public enum ListViewCachingStrategy { RetainElement, RecycleElement, RecycleElementAndDataTemplate }
    public enum ScrollBarVisibility { Default, Always, Never }
    public enum ToolbarItemOrder { Default, Primary, Secondary }
    public enum ItemsLayoutOrientation { Vertical, Horizontal }
    public enum ItemSizingStrategy { MeasureAllItems, MeasureFirstItem }
    public enum OSAppTheme { Unspecified, Light, Dark }
    public enum GridUnitType { Absolute, Star, Auto }
    public enum LayoutAlignment { Start, Center, End, Fill }
    /// <summary>
    /// In this stub NotAnimated is 0 and ModalNotAnimated has the same value as Modal. In Xamarin
    /// the modes are flags (NotAnimated 1, Animated 2, Modal 4), so each combination has its own
    /// value.
    /// </summary>
    public enum PresentationMode { NotAnimated = 0, Animated = 1, Modal = 2, ModalAnimated = 3, ModalNotAnimated = 2 }
    [Flags] public enum AbsoluteLayoutFlags { None = 0, XProportional = 1, YProportional = 2, WidthProportional = 4, HeightProportional = 8, PositionProportional = 3, SizeProportional = 12, All = 15 }

    public struct Color
    {
        public double R { get; private set; }
        public double G { get; private set; }
        public double B { get; private set; }
        public double A { get; private set; }
        private bool isSet;

        public Color(double r, double g, double b, double a) : this()
        {
            R = r;
            G = g;
            B = b;
            A = a;
            isSet = true;
        }

        public Color(double r, double g, double b) : this(r, g, b, 1)
        {
        }

        public bool IsDefault
        {
            get { return !isSet; }
        }

        public static Color FromRgb(int r, int g, int b)
        {
            return new Color(r / 255.0, g / 255.0, b / 255.0, 1);
        }

        public static Color FromRgba(int r, int g, int b, int a)
        {
            return new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);
        }

        // "#RGB", "#ARGB", "#RRGGBB" or "#AARRGGBB".
        public static Color FromHex(string hex)
        {
            string h = hex.Trim().TrimStart('#');
            if (h.Length == 3 || h.Length == 4)
            {
                string longer = "";
                foreach (char c in h)
                {
                    longer += new string(c, 2);
                }
                h = longer;
            }
            if (h.Length == 6)
            {
                h = "FF" + h;
            }
            // Any length other than 3, 4, 6 or 8 throws here, and a non-hex digit makes
            // UInt32.Parse throw; Xamarin returns Color.Default for an unsupported length.
            if (h.Length != 8)
            {
                throw new FormatException("Not a hex color: " + hex);
            }
            uint v = UInt32.Parse(h, NumberStyles.HexNumber);
            return FromRgba((int)((v >> 16) & 255), (int)((v >> 8) & 255), (int)(v & 255), (int)(v >> 24));
        }

        public string ToHex()
        {
            return String.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", (int)(A * 255), (int)(R * 255), (int)(G * 255), (int)(B * 255));
        }

        public override string ToString()
        {
            return isSet ? ToHex() : "Default";
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Color))
            {
                return false;
            }
            Color o = (Color)obj;
            return o.isSet == isSet && o.R == R && o.G == G && o.B == B && o.A == A;
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        public static bool operator ==(Color a, Color b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(Color a, Color b)
        {
            return !a.Equals(b);
        }

        /// <summary>
        /// Here Default has every channel at 0 and the set flag off, while Xamarin's Default
        /// reports -1 for R, G, B and A.
        /// </summary>
        public static readonly Color Default = new Color();
        public static readonly Color Transparent = new Color(1, 1, 1, 0);
        public static readonly Color Black = FromHex("#000000");
        public static readonly Color White = FromHex("#FFFFFF");
        public static readonly Color WhiteSmoke = FromHex("#F5F5F5");
        public static readonly Color Red = FromHex("#FF0000");
        public static readonly Color Green = FromHex("#008000");
        public static readonly Color Blue = FromHex("#0000FF");
        public static readonly Color Yellow = FromHex("#FFFF00");
        public static readonly Color Teal = FromHex("#008080");
        public static readonly Color Gray = FromHex("#808080");
        public static readonly Color DarkGray = FromHex("#A9A9A9");
        public static readonly Color LightGray = FromHex("#D3D3D3");
        public static readonly Color DarkSlateGray = FromHex("#2F4F4F");
        public static readonly Color LightBlue = FromHex("#ADD8E6");
        public static readonly Color LightCyan = FromHex("#E0FFFF");
        public static readonly Color LightGreen = FromHex("#90EE90");
    }

    public struct Thickness
    {
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }

        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform)
        {
        }

        public Thickness(double horizontal, double vertical) : this(horizontal, vertical, horizontal, vertical)
        {
        }

        public Thickness(double left, double top, double right, double bottom) : this()
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public static implicit operator Thickness(double uniform)
        {
            return new Thickness(uniform);
        }

        public override string ToString()
        {
            return Left + "," + Top + "," + Right + "," + Bottom;
        }
    }

    public struct LayoutOptions
    {
        public LayoutAlignment Alignment { get; set; }
        public bool Expands { get; set; }

        public LayoutOptions(LayoutAlignment alignment, bool expands) : this()
        {
            Alignment = alignment;
            Expands = expands;
        }

        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);
    }

    public struct GridLength
    {
        public double Value { get; private set; }
        public GridUnitType GridUnitType { get; private set; }

        public GridLength(double value) : this(value, GridUnitType.Absolute)
        {
        }

        public GridLength(double value, GridUnitType type) : this()
        {
            Value = value;
            GridUnitType = type;
        }

        public static readonly GridLength Auto = new GridLength(1, GridUnitType.Auto);
        public static readonly GridLength Star = new GridLength(1, GridUnitType.Star);

        public static implicit operator GridLength(double value)
        {
            return new GridLength(value);
        }

        public override string ToString()
        {
            return GridUnitType == GridUnitType.Auto ? "Auto" : GridUnitType == GridUnitType.Star ? Value + "*" : Value.ToString();
        }
    }

    public struct Rectangle
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        public Rectangle(double x, double y, double width, double height) : this()
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }

    public class RowDefinition
    {
        public GridLength Height { get; set; } = GridLength.Star;
    }

    public class ColumnDefinition
    {
        public GridLength Width { get; set; } = GridLength.Star;
    }

    // Images: a source names what would be shown.
    public abstract class ImageSource : Element
    {
        public static ImageSource FromFile(string file)
        {
            FileImageSource s = new FileImageSource();
            s.File = file;
            return s;
        }

        public static ImageSource FromUri(Uri uri)
        {
            UriImageSource s = new UriImageSource();
            s.Uri = uri;
            return s;
        }

        public static implicit operator ImageSource(string source)
        {
            if (source == null)
            {
                return null;
            }
            Uri uri;
            if (Uri.TryCreate(source, UriKind.Absolute, out uri) && uri.Scheme != "file")
            {
                return FromUri(uri);
            }
            return FromFile(source);
        }

        public static implicit operator ImageSource(Uri uri)
        {
            return uri == null ? null : FromUri(uri);
        }
    }

    public sealed class FileImageSource : ImageSource
    {
        public string File { get; set; }

        public override string ToString()
        {
            return "File: " + File;
        }
    }

    public sealed class UriImageSource : ImageSource
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create("Uri", typeof(Uri), typeof(UriImageSource));

        public Uri Uri
        {
            get { return (Uri)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        /// <summary>
        /// Both start at false and zero here; in Xamarin caching is on by default, with a validity
        /// of one day.
        /// </summary>
        public bool CachingEnabled { get; set; }
        public TimeSpan CacheValidity { get; set; }

        public override string ToString()
        {
            return "Uri: " + Uri;
        }
    }

    public class OnIdiom<T>
    {
        public T Phone { get; set; }
        public T Tablet { get; set; }
        public T Default { get; set; }

        /// <summary>
        /// Always returns Phone, whatever Tablet, Default or Device.Idiom hold; Xamarin returns the
        /// member that matches the device's idiom.
        /// </summary>
        public static implicit operator T(OnIdiom<T> onIdiom)
        {
            return onIdiom.Phone;
        }
    }

    public class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
    }

    public class Style
    {
        public Type TargetType { get; private set; }
        public IList<Setter> Setters { get; private set; }

        public Style(Type targetType)
        {
            TargetType = targetType;
            Setters = new List<Setter>();
        }

        // Values set on the target itself win over the style's, as in Xamarin.
        internal void Apply(BindableObject target)
        {
            foreach (Setter s in Setters)
            {
                BindingBase b = s.Value as BindingBase;
                if (b != null)
                {
                    target.SetBindingCore(s.Property, b, true);
                }
                else
                {
                    target.SetValueFromStyle(s.Property, s.Value);
                }
            }
        }
    }

    public class ResourceDictionary : IEnumerable<KeyValuePair<string, object>>
    {
        private Dictionary<string, object> items = new Dictionary<string, object>();

        public ICollection<ResourceDictionary> MergedDictionaries { get; private set; }

        public ResourceDictionary()
        {
            MergedDictionaries = new List<ResourceDictionary>();
        }

        public object this[string key]
        {
            get
            {
                object v;
                if (TryGetValue(key, out v))
                {
                    return v;
                }
                throw new KeyNotFoundException("The resource '" + key + "' is not present in the dictionary.");
            }
            set { items[key] = value; }
        }

        public void Add(string key, object value)
        {
            items.Add(key, value);
        }

        // An implicit style (no key) is kept under its target type's full name.
        public void Add(Style style)
        {
            items[style.TargetType.FullName] = style;
        }

        public bool TryGetValue(string key, out object value)
        {
            if (items.TryGetValue(key, out value))
            {
                return true;
            }
            foreach (ResourceDictionary d in MergedDictionaries)
            {
                if (d.TryGetValue(key, out value))
                {
                    return true;
                }
            }
            return false;
        }

        public bool ContainsKey(string key)
        {
            object v;
            return TryGetValue(key, out v);
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    public class DataTemplate
    {
        private Func<object> factory;

        public DataTemplate()
        {
        }

        public DataTemplate(Func<object> loadTemplate)
        {
            factory = loadTemplate;
        }

        internal void SetFactory(Func<object> loadTemplate)
        {
            factory = loadTemplate;
        }

        public object CreateContent()
        {
            if (factory == null)
            {
                throw new InvalidOperationException("DataTemplate has no content.");
            }
            return factory();
        }
    }

    public abstract class TypeConverter
    {
        public abstract object ConvertFromInvariantString(string value);
    }

    public class FontSizeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            double d;
            if (Double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
            {
                return d;
            }
            return Device.GetNamedSize((NamedSize)Enum.Parse(typeof(NamedSize), value.Trim(), true), typeof(Label));
        }
    }

    public class ImageSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            return (ImageSource)value;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public string Name { get; private set; }

        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }
    }

    public interface IProvideValueTarget
    {
        object TargetObject { get; }
        object TargetProperty { get; }
    }
}

namespace Xamarin.Forms.Xaml
{
    public interface IMarkupExtension
    {
        object ProvideValue(IServiceProvider serviceProvider);
    }

    public interface IMarkupExtension<out T> : IMarkupExtension
    {
        new T ProvideValue(IServiceProvider serviceProvider);
    }

    public enum XamlCompilationOptions
    {
        Skip = 1,
        Compile = 2
    }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationOptions XamlCompilationOptions { get; set; }

        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions)
        {
            XamlCompilationOptions = xamlCompilationOptions;
        }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message)
        {
        }

        public XamlParseException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    // {AppThemeBinding}: the stand-in has no dark mode, so it gives Light (else Default).
    [ContentProperty("Default")]
    public class AppThemeBindingExtension : IMarkupExtension<BindingBase>
    {
        public object Light { get; set; }
        public object Dark { get; set; }
        public object Default { get; set; }

        public BindingBase ProvideValue(IServiceProvider serviceProvider)
        {
            AppThemeBinding b = new AppThemeBinding();
            b.Light = Light;
            b.Dark = Dark;
            b.Default = Default;
            return b;
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}

namespace Xamarin.Forms
{
    public class AppThemeBinding : BindingBase
    {
        public object Light { get; set; }
        public object Dark { get; set; }
        public object Default { get; set; }

        internal override BindingExpression CreateExpression(BindableObject target, BindableProperty property)
        {
            ThemeExpression e = new ThemeExpression();
            e.Binding = this;
            e.Target = target;
            e.Property = property;
            return e;
        }

        private class ThemeExpression : BindingExpression
        {
            internal AppThemeBinding Binding;

            internal override void Apply()
            {
                object v = Binding.Light != null ? Binding.Light : Binding.Default;
                if (v != null)
                {
                    Target.SetValueFromBinding(Property, v);
                }
            }
        }
    }
}
