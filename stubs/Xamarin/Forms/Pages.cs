// Stand-in for Xamarin.Forms pages, navigation, Application, Shell and Device, written from how
// EvvoDex calls them. Dialogs ask on the console and read the answer from standard input.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        IReadOnlyList<Page> ModalStack { get; }
        Task PushAsync(Page page);
        Task PushModalAsync(Page page);
        Task<Page> PopAsync();
        Task<Page> PopModalAsync();
    }

    // One stack of pages (and one of modal pages); pushing shows the page (Appearing), popping hides it.
    internal class NavigationList : INavigation
    {
        private List<Page> stack = new List<Page>();
        private List<Page> modal = new List<Page>();

        internal NavigationList(Page root)
        {
            stack.Add(root);
        }

        public IReadOnlyList<Page> NavigationStack
        {
            get { return stack.AsReadOnly(); }
        }

        public IReadOnlyList<Page> ModalStack
        {
            get { return modal.AsReadOnly(); }
        }

        private Page Top()
        {
            if (modal.Count > 0)
            {
                return modal[modal.Count - 1];
            }
            return stack.Count > 0 ? stack[stack.Count - 1] : null;
        }

        private Task Push(List<Page> list, Page page)
        {
            Page old = Top();
            Console.WriteLine("[navigation] push " + page.GetType().Name);
            page.SetNavigation(this);
            list.Add(page);
            if (old != null)
            {
                old.SendDisappearing();
            }
            page.SendAppearing();
            return Task.CompletedTask;
        }

        private Task<Page> Pop(List<Page> list, int keep)
        {
            if (list.Count <= keep)
            {
                return Task.FromResult<Page>(null);
            }
            Page page = list[list.Count - 1];
            Console.WriteLine("[navigation] pop " + page.GetType().Name);
            list.RemoveAt(list.Count - 1);
            page.SendDisappearing();
            Page top = Top();
            if (top != null)
            {
                top.SendAppearing();
            }
            return Task.FromResult(page);
        }

        public Task PushAsync(Page page) { return Push(stack, page); }
        public Task PushModalAsync(Page page) { return Push(modal, page); }
        public Task<Page> PopAsync() { return Pop(stack, 1); }
        public Task<Page> PopModalAsync() { return Pop(modal, 0); }
    }

    public class Page : VisualElement
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), typeof(Page));

        private INavigation navigation;
        private ObservableCollection<ToolbarItem> toolbarItems;

        public string Title { get { return (string)GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }

        public event EventHandler Appearing;
        public event EventHandler Disappearing;

        public Page()
        {
            toolbarItems = new ElementCollection<ToolbarItem>(this);
        }

        public IList<ToolbarItem> ToolbarItems
        {
            get { return toolbarItems; }
        }

        public override INavigation Navigation
        {
            get
            {
                if (navigation == null)
                {
                    navigation = new NavigationList(this);
                }
                return navigation;
            }
        }

        internal void SetNavigation(INavigation value)
        {
            navigation = value;
        }

        internal override IEnumerable<Element> LogicalChildren()
        {
            return toolbarItems;
        }

        protected virtual void OnAppearing()
        {
        }

        protected virtual void OnDisappearing()
        {
        }

        protected virtual bool OnBackButtonPressed()
        {
            return false;
        }

        // Driver: the page is shown (OnAppearing, then Appearing).
        public void SendAppearing()
        {
            OnAppearing();
            if (Appearing != null)
            {
                Appearing(this, EventArgs.Empty);
            }
        }

        public void SendDisappearing()
        {
            OnDisappearing();
            if (Disappearing != null)
            {
                Disappearing(this, EventArgs.Empty);
            }
        }

        // Driver: the hardware back button.
        public bool SendBackButtonPressed()
        {
            return OnBackButtonPressed();
        }

        public Task DisplayAlert(string title, string message, string cancel)
        {
            return DisplayAlert(title, message, null, cancel);
        }

        // Prints the question; the answer line is the accept text or yes/y (true), anything else or no input is Cancel (false).
        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            Console.WriteLine("[alert] " + title + ": " + message);
            Console.WriteLine("[alert] choices: " + (accept != null ? "[" + accept + "] " : "") + "[" + cancel + "]");
            string answer = Console.In.ReadLine();
            bool result = false;
            if (answer != null && accept != null)
            {
                answer = answer.Trim();
                result = answer.Length > 0 && (String.Equals(answer, accept.Trim(), StringComparison.OrdinalIgnoreCase)
                    || String.Equals(answer, "yes", StringComparison.OrdinalIgnoreCase) || String.Equals(answer, "y", StringComparison.OrdinalIgnoreCase));
            }
            Console.WriteLine("[alert] answer: " + (result ? accept : cancel));
            return Task.FromResult(result);
        }

        // Prints the choices numbered from 1; the answer line is a choice's text or number. No input gives cancel.
        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            List<string> choices = new List<string>();
            if (destruction != null)
            {
                choices.Add(destruction);
            }
            if (buttons != null)
            {
                choices.AddRange(buttons);
            }
            if (cancel != null)
            {
                choices.Add(cancel);
            }
            Console.WriteLine("[action sheet] " + title);
            for (int i = 0; i < choices.Count; i++)
            {
                Console.WriteLine("  " + (i + 1) + ". " + choices[i]);
            }
            string answer = Console.In.ReadLine();
            string result = cancel;
            if (answer != null && answer.Trim().Length > 0)
            {
                answer = answer.Trim();
                int n;
                if (Int32.TryParse(answer, out n) && n >= 1 && n <= choices.Count)
                {
                    result = choices[n - 1];
                }
                else
                {
                    foreach (string c in choices)
                    {
                        if (String.Equals(c, answer, StringComparison.OrdinalIgnoreCase))
                        {
                            result = c;
                        }
                    }
                }
            }
            Console.WriteLine("[action sheet] answer: " + result);
            return Task.FromResult(result);
        }
    }

    [ContentProperty("Content")]
    public class ContentPage : Page
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create("Content", typeof(View), typeof(ContentPage), null, BindingMode.OneWay,
            delegate(BindableObject b, object o, object n) { ((Element)b).AdoptChild((Element)n); });

        public View Content { get { return (View)GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }

        internal override IEnumerable<Element> LogicalChildren()
        {
            List<Element> list = new List<Element>(base.LogicalChildren());
            list.Add(Content);
            return list;
        }
    }

    public class Application : Element
    {
        private static Application current;
        private Page mainPage;
        private ResourceDictionary resources = new ResourceDictionary();

        public Application()
        {
            current = this;
        }

        public static Application Current
        {
            get { return current; }
            set { current = value; }
        }

        public Page MainPage
        {
            get { return mainPage; }
            set
            {
                mainPage = value;
                AdoptChild(value);
            }
        }

        public ResourceDictionary Resources
        {
            get { return resources; }
            set { resources = value; }
        }

        /// <summary>
        /// Always Light here; Xamarin reports the theme that the operating system is using.
        /// </summary>
        public OSAppTheme RequestedTheme
        {
            get { return OSAppTheme.Light; }
        }

        protected virtual void OnStart()
        {
        }

        // Driver: the app was launched.
        public void SendStart()
        {
            OnStart();
        }
    }

    public static class Forms
    {
        // on a phone this sets up the platform's renderers; nothing is drawn here
        public static void Init()
        {
        }
    }

    public static class Device
    {
        public const string Android = "Android";
        public const string iOS = "iOS";
        public const string UWP = "UWP";

        // The stand-in answers as an Android phone.
        public static string RuntimePlatform
        {
            get { return Android; }
        }

        public static TargetPlatform OS
        {
            get { return TargetPlatform.Android; }
        }

        public static TargetIdiom Idiom
        {
            get { return TargetIdiom.Phone; }
        }

        /// <summary>
        /// Ignores targetElementType and returns the same fixed sizes on every platform, while
        /// Xamarin asks the platform for the size, which can differ by platform and element type.
        /// </summary>
        public static double GetNamedSize(NamedSize size, Type targetElementType)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        public static double GetNamedSize(NamedSize size, Element targetElement)
        {
            return GetNamedSize(size, targetElement == null ? typeof(Label) : targetElement.GetType());
        }

        // Calls back on a timer thread every interval until the callback returns false.
        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            int busy = 0;
            timer = new Timer(delegate
            {
                if (Interlocked.Exchange(ref busy, 1) == 1)
                {
                    return;
                }
                bool again = false;
                try
                {
                    again = callback();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Device.StartTimer callback failed: " + ex);
                }
                if (!again)
                {
                    timer.Dispose();
                }
                else
                {
                    Interlocked.Exchange(ref busy, 0);
                }
            }, null, interval, interval);
        }

        /// <summary>
        /// Runs the action at once on the calling thread and returns only after it finishes, while
        /// Xamarin queues the action to run later on the UI thread.
        /// </summary>
        public static void BeginInvokeOnMainThread(Action action)
        {
            action();
        }
    }

    // Shell: plain containers, and the attached values pages set on it.
    public class Shell : Page
    {
        public static readonly BindableProperty NavBarIsVisibleProperty = BindableProperty.Create("NavBarIsVisible", typeof(bool), typeof(Shell), true);
        public static new readonly BindableProperty BackgroundColorProperty = BindableProperty.Create("BackgroundColor", typeof(Color), typeof(Shell), Color.Default);
        public static readonly BindableProperty ForegroundColorProperty = BindableProperty.Create("ForegroundColor", typeof(Color), typeof(Shell), Color.Default);
        public static readonly BindableProperty PresentationModeProperty = BindableProperty.Create("PresentationMode", typeof(PresentationMode), typeof(Shell), PresentationMode.Animated);

        public IList<ShellItem> Items { get; private set; }

        public Shell()
        {
            Items = new ElementCollection<ShellItem>(this);
        }

        public static Shell Current
        {
            get { return Application.Current == null ? null : Application.Current.MainPage as Shell; }
        }

        public static void SetNavBarIsVisible(BindableObject obj, bool value) { obj.SetValue(NavBarIsVisibleProperty, value); }
        public static void SetBackgroundColor(BindableObject obj, Color value) { obj.SetValue(BackgroundColorProperty, value); }
        public static void SetForegroundColor(BindableObject obj, Color value) { obj.SetValue(ForegroundColorProperty, value); }
        public static void SetPresentationMode(BindableObject obj, PresentationMode value) { obj.SetValue(PresentationModeProperty, value); }

        internal override IEnumerable<Element> LogicalChildren()
        {
            return Items;
        }
    }

    [ContentProperty("Items")]
    public class ShellGroupItem : Element
    {
        public string Title { get; set; }
        public string Route { get; set; }
    }

    [ContentProperty("Items")]
    public class ShellItem : ShellGroupItem
    {
        public IList<ShellSection> Items { get; private set; }

        public ShellItem()
        {
            Items = new ElementCollection<ShellSection>(this);
        }

        public static implicit operator ShellItem(ShellSection section)
        {
            ShellItem item = new ShellItem();
            item.Title = section.Title;
            item.Route = section.Route;
            item.Items.Add(section);
            return item;
        }

        public static implicit operator ShellItem(ShellContent content)
        {
            return (ShellItem)(ShellSection)content;
        }

        internal override IEnumerable<Element> LogicalChildren()
        {
            return Items;
        }
    }

    public class FlyoutItem : ShellItem
    {
    }

    public class TabBar : ShellItem
    {
    }

    [ContentProperty("Items")]
    public class ShellSection : ShellGroupItem
    {
        public IList<ShellContent> Items { get; private set; }

        public ShellSection()
        {
            Items = new ElementCollection<ShellContent>(this);
        }

        public static implicit operator ShellSection(ShellContent content)
        {
            ShellSection section = new ShellSection();
            section.Title = content.Title;
            section.Route = content.Route;
            section.Items.Add(content);
            return section;
        }

        internal override IEnumerable<Element> LogicalChildren()
        {
            return Items;
        }
    }

    public class Tab : ShellSection
    {
    }

    [ContentProperty("Content")]
    public class ShellContent : ShellGroupItem
    {
        private object content;

        public object Content
        {
            get { return content; }
            set
            {
                content = value;
                AdoptChild(value as Element);
            }
        }

        public DataTemplate ContentTemplate { get; set; }
    }
}
