// Stand-in for Xamarin.Forms (bindable objects, bindings, elements, commands), written from
// how EvvoDex calls it. It holds values and raises change notifications; it draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public enum BindingMode
    {
        Default,
        TwoWay,
        OneWay,
        OneWayToSource,
        OneTime
    }

    public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);

    public class BindableProperty
    {
        public string PropertyName { get; private set; }
        public Type ReturnType { get; private set; }
        public Type DeclaringType { get; private set; }
        public object DefaultValue { get; private set; }
        public BindingMode DefaultBindingMode { get; private set; }
        internal BindingPropertyChangedDelegate Changed;

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, BindingPropertyChangedDelegate propertyChanged = null)
        {
            BindableProperty p = new BindableProperty();
            p.PropertyName = propertyName;
            p.ReturnType = returnType;
            p.DeclaringType = declaringType;
            if (defaultValue == null && returnType.IsValueType)
            {
                defaultValue = Activator.CreateInstance(returnType);
            }
            p.DefaultValue = defaultValue;
            p.DefaultBindingMode = defaultBindingMode;
            p.Changed = propertyChanged;
            return p;
        }

        public override string ToString()
        {
            return DeclaringType.Name + "." + PropertyName;
        }
    }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture);
    }

    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }

        internal abstract BindingExpression CreateExpression(BindableObject target, BindableProperty property);
    }

    // One binding applied to one target property.
    internal class BindingExpression
    {
        internal BindableObject Target;
        internal BindableProperty Property;
        internal bool FromStyle;

        internal virtual void Apply()
        {
        }

        internal virtual void Detach()
        {
        }

        // false: the binding is one-way, and a value set by hand replaces it
        internal virtual bool WriteBack(object value)
        {
            return false;
        }
    }

    public class Binding : BindingBase
    {
        public string Path { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }

        public Binding()
        {
            Path = ".";
        }

        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null,
            object converterParameter = null, string stringFormat = null, object source = null)
        {
            Path = path;
            Mode = mode;
            Converter = converter;
            ConverterParameter = converterParameter;
            StringFormat = stringFormat;
            Source = source;
        }

        internal override BindingExpression CreateExpression(BindableObject target, BindableProperty property)
        {
            PathExpression e = new PathExpression();
            e.Binding = this;
            e.Target = target;
            e.Property = property;
            return e;
        }

        private class PathExpression : BindingExpression
        {
            internal Binding Binding;
            private List<INotifyPropertyChanged> watched = new List<INotifyPropertyChanged>();

            private BindingMode EffectiveMode()
            {
                return Binding.Mode == BindingMode.Default ? Property.DefaultBindingMode : Binding.Mode;
            }

            private object SourceObject()
            {
                return Binding.Source != null ? Binding.Source : Target.BindingContext;
            }

            private string[] Parts()
            {
                string path = Binding.Path == null ? "." : Binding.Path.Trim();
                if (path == "." || path == "")
                {
                    return new string[0];
                }
                return path.Split('.');
            }

            internal override void Apply()
            {
                Detach();
                // Here OneWayToSource pushes nothing to the source when the binding is applied, so
                // the source changes only once the target property is set. Xamarin.Forms copies
                // the target's current value to the source as soon as the binding applies.
                if (EffectiveMode() == BindingMode.OneWayToSource)
                {
                    return;
                }
                object current = SourceObject();
                string[] parts = Parts();
                bool found = current != null;
                for (int i = 0; i < parts.Length && current != null; i++)
                {
                    INotifyPropertyChanged npc = current as INotifyPropertyChanged;
                    if (npc != null && EffectiveMode() != BindingMode.OneTime)
                    {
                        // Any PropertyChanged from an object along the path re-applies the whole
                        // binding, whatever property name the event carries. Xamarin.Forms reacts
                        // only to the name of the path step it watches, or to an empty name.
                        npc.PropertyChanged += OnSourceChanged;
                        watched.Add(npc);
                    }
                    // A step such as Items[0] is looked up as a property with exactly that name,
                    // so it is reported as not found. Xamarin.Forms binding paths accept indexers.
                    PropertyInfo pi = current.GetType().GetProperty(parts[i], BindingFlags.Public | BindingFlags.Instance);
                    if (pi != null)
                    {
                        current = pi.GetValue(current);
                        continue;
                    }
                    FieldInfo fi = current.GetType().GetField(parts[i], BindingFlags.Public | BindingFlags.Instance);
                    if (fi != null)
                    {
                        current = fi.GetValue(current);
                        continue;
                    }
                    Console.WriteLine("Binding: '" + parts[i] + "' property not found on '" + current.GetType().FullName + "', target property: '" + Property + "'");
                    found = false;
                    current = null;
                }
                object value = found ? current : Property.DefaultValue;
                if (found && Binding.Converter != null)
                {
                    value = Binding.Converter.Convert(value, Property.ReturnType, Binding.ConverterParameter, System.Globalization.CultureInfo.CurrentCulture);
                }
                if (found && Binding.StringFormat != null)
                {
                    value = String.Format(Binding.StringFormat, value);
                }
                Target.SetValueFromBinding(Property, value);
            }

            private void OnSourceChanged(object sender, PropertyChangedEventArgs e)
            {
                Apply();
            }

            internal override void Detach()
            {
                foreach (INotifyPropertyChanged npc in watched)
                {
                    npc.PropertyChanged -= OnSourceChanged;
                }
                watched.Clear();
            }

            internal override bool WriteBack(object value)
            {
                BindingMode mode = EffectiveMode();
                if (mode != BindingMode.TwoWay && mode != BindingMode.OneWayToSource)
                {
                    return false;
                }
                object current = SourceObject();
                string[] parts = Parts();
                if (parts.Length == 0)
                {
                    return true;
                }
                for (int i = 0; i < parts.Length - 1 && current != null; i++)
                {
                    PropertyInfo p = current.GetType().GetProperty(parts[i]);
                    current = p == null ? null : p.GetValue(current);
                }
                if (current == null)
                {
                    return true;
                }
                PropertyInfo last = current.GetType().GetProperty(parts[parts.Length - 1]);
                if (last == null || !last.CanWrite)
                {
                    return true;
                }
                if (Binding.Converter != null)
                {
                    value = Binding.Converter.ConvertBack(value, last.PropertyType, Binding.ConverterParameter, System.Globalization.CultureInfo.CurrentCulture);
                }
                last.SetValue(current, Xaml.XamlValues.Convert(value, last.PropertyType));
                return true;
            }
        }
    }

    public class BindableObject : INotifyPropertyChanged
    {
        public static readonly BindableProperty BindingContextProperty = BindableProperty.Create("BindingContext", typeof(object), typeof(BindableObject));

        private Dictionary<BindableProperty, object> values = new Dictionary<BindableProperty, object>();
        private Dictionary<BindableProperty, BindingExpression> bindings = new Dictionary<BindableProperty, BindingExpression>();
        private HashSet<BindableProperty> fromStyle = new HashSet<BindableProperty>();
        private bool contextIsExplicit;
        private bool writingBack;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler BindingContextChanged;

        public object BindingContext
        {
            get { return GetValue(BindingContextProperty); }
            set { SetValue(BindingContextProperty, value); }
        }

        public object GetValue(BindableProperty property)
        {
            object v;
            if (values.TryGetValue(property, out v))
            {
                return v;
            }
            return property.DefaultValue;
        }

        public void SetValue(BindableProperty property, object value)
        {
            if (fromStyle.Contains(property))
            {
                RemoveBinding(property);
                fromStyle.Remove(property);
            }
            if (property == BindingContextProperty)
            {
                contextIsExplicit = true;
                SetContext(value);
                return;
            }
            Store(property, value);
            BindingExpression b;
            if (bindings.TryGetValue(property, out b) && !writingBack)
            {
                writingBack = true;
                try
                {
                    if (!b.WriteBack(GetValue(property)))
                    {
                        RemoveBinding(property);
                    }
                }
                finally
                {
                    writingBack = false;
                }
            }
        }

        internal void SetValueFromBinding(BindableProperty property, object value)
        {
            if (writingBack)
            {
                return;
            }
            if (property == BindingContextProperty)
            {
                contextIsExplicit = true;
                SetContext(value);
                return;
            }
            Store(property, value);
        }

        private void Store(BindableProperty property, object value)
        {
            value = Xaml.XamlValues.Convert(value, property.ReturnType);
            object old = GetValue(property);
            values[property] = value;
            if (!Object.Equals(old, value))
            {
                Changed(property, old, value);
            }
        }

        private void Changed(BindableProperty property, object old, object value)
        {
            if (property.Changed != null)
            {
                property.Changed(this, old, value);
            }
            OnPropertyChanged(property.PropertyName);
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            SetBindingCore(targetProperty, binding, false);
        }

        internal void SetBindingCore(BindableProperty targetProperty, BindingBase binding, bool style)
        {
            if (style && !fromStyle.Contains(targetProperty) && (values.ContainsKey(targetProperty) || bindings.ContainsKey(targetProperty)))
            {
                return;
            }
            RemoveBinding(targetProperty);
            BindingExpression e = binding.CreateExpression(this, targetProperty);
            e.FromStyle = style;
            bindings[targetProperty] = e;
            if (style)
            {
                fromStyle.Add(targetProperty);
            }
            else
            {
                fromStyle.Remove(targetProperty);
            }
            e.Apply();
        }

        internal void SetValueFromStyle(BindableProperty property, object value)
        {
            if (!fromStyle.Contains(property) && (values.ContainsKey(property) || bindings.ContainsKey(property)))
            {
                return;
            }
            RemoveBinding(property);
            Store(property, value);
            fromStyle.Add(property);
        }

        public void RemoveBinding(BindableProperty property)
        {
            BindingExpression e;
            if (bindings.TryGetValue(property, out e))
            {
                e.Detach();
                bindings.Remove(property);
            }
        }

        internal void SetInheritedBindingContext(object context)
        {
            if (contextIsExplicit)
            {
                return;
            }
            SetContext(context);
        }

        private void SetContext(object context)
        {
            object old = GetValue(BindingContextProperty);
            values[BindingContextProperty] = context;
            // Setting null while the context is already null still re-applies every binding and
            // raises BindingContextChanged and PropertyChanged here. Xamarin.Forms raises no
            // change for an unchanged value.
            if (Object.ReferenceEquals(old, context) && old != null)
            {
                return;
            }
            foreach (BindingExpression e in new List<BindingExpression>(bindings.Values))
            {
                e.Apply();
            }
            OnBindingContextChanged();
            OnPropertyChanged("BindingContext");
        }

        protected virtual void OnBindingContextChanged()
        {
            if (BindingContextChanged != null)
            {
                BindingContextChanged(this, EventArgs.Empty);
            }
        }

        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default,
            IValueConverter converter = null, string stringFormat = null)
        {
            self.SetBinding(targetProperty, new Binding(path, mode, converter, null, stringFormat));
        }

        public static void SetAppThemeColor(this BindableObject self, BindableProperty targetProperty, Color light, Color dark)
        {
            AppThemeBinding b = new AppThemeBinding();
            b.Light = light;
            b.Dark = dark;
            self.SetBinding(targetProperty, b);
        }
    }

    // Elements: parent/child tree, binding context inheritance, name scope.
    public class Element : BindableObject
    {
        private Element parent;
        private Dictionary<string, object> names;

        public string StyleId { get; set; }

        public Element Parent
        {
            get { return parent; }
            set
            {
                parent = value;
                if (value != null)
                {
                    SetInheritedBindingContext(value.BindingContext);
                }
            }
        }

        internal virtual IEnumerable<Element> LogicalChildren()
        {
            return new Element[0];
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (Element child in LogicalChildren())
            {
                if (child != null)
                {
                    child.SetInheritedBindingContext(BindingContext);
                }
            }
        }

        internal void AdoptChild(Element child)
        {
            if (child != null)
            {
                child.Parent = this;
            }
        }

        internal void RegisterName(string name, object scopedElement)
        {
            if (names == null)
            {
                names = new Dictionary<string, object>();
            }
            names[name] = scopedElement;
        }

        public object FindByName(string name)
        {
            Element e = this;
            while (e != null)
            {
                object found;
                if (e.names != null && e.names.TryGetValue(name, out found))
                {
                    return found;
                }
                if (e.names != null)
                {
                    return null;
                }
                e = e.parent;
            }
            return null;
        }

        public T FindByName<T>(string name)
        {
            return (T)FindByName(name);
        }
    }

    // A list of child elements that adopts what is added to it.
    public class ElementCollection<T> : ObservableCollection<T> where T : Element
    {
        private Element owner;

        public ElementCollection(Element owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Removing or clearing items leaves each removed element's Parent pointing at the owner,
        /// and SetItem does not unparent the item it replaces. Xamarin.Forms clears a removed
        /// child's Parent.
        /// </summary>
        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            owner.AdoptChild(item);
        }

        protected override void SetItem(int index, T item)
        {
            base.SetItem(index, item);
            owner.AdoptChild(item);
        }
    }

    public class Command : ICommand
    {
        private Action<object> execute;
        private Func<object, bool> canExecute;

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Each constructor here accepts a null execute, which fails only when Execute is called.
        /// Xamarin.Forms throws ArgumentNullException in the constructor.
        /// </summary>
        public Command(Action execute)
        {
            this.execute = delegate(object o) { execute(); };
        }

        public Command(Action<object> execute)
        {
            this.execute = execute;
        }

        public Command(Action<object> execute, Func<object, bool> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }

        public void ChangeCanExecute()
        {
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged(this, EventArgs.Empty);
            }
        }
    }

    public static class DependencyService
    {
        private static Dictionary<Type, object> found = new Dictionary<Type, object>();

        public static void Register<T, TImpl>() where TImpl : T, new()
        {
            // The implementation is created at once here, while Xamarin.Forms creates it on the
            // first Get.
            found[typeof(T)] = new TImpl();
        }

        // Returns the registered implementation, else the first loaded class that implements T.
        public static T Get<T>() where T : class
        {
            object o;
            if (found.TryGetValue(typeof(T), out o))
            {
                return (T)o;
            }
            // This scan can return any class that has a parameterless constructor. The
            // Xamarin.Forms DependencyService returns only implementations that were registered or
            // marked with the Dependency attribute, and null otherwise.
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = a.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    types = ex.Types;
                }
                foreach (Type t in types)
                {
                    if (t != null && typeof(T).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface && t.GetConstructor(Type.EmptyTypes) != null)
                    {
                        o = Activator.CreateInstance(t);
                        found[typeof(T)] = o;
                        return (T)o;
                    }
                }
            }
            return null;
        }
    }
}
