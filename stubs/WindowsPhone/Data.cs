// Stand-in for Silverlight's System.Windows.Data, Documents, Shapes and the Blend SDK's System.Windows.Interactivity.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Media;

namespace System.Windows.Data
{
    public enum BindingMode { OneWay = 1, OneTime = 2, TwoWay = 3 }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public partial class Binding
    {
        public Binding() { }
        public Binding(string path) { Path = new PropertyPath(path); }
        public PropertyPath Path { get; set; }
        public object Source { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public BindingMode Mode { get; set; } = BindingMode.OneWay;
    }

    /// <summary>A binding set on one target property: the path read from Source (else the target's DataContext).</summary>
    public partial class BindingExpressionBase
    {
        readonly FrameworkElement target;
        readonly DependencyProperty property;
        INotifyPropertyChanged watched;
        object source;

        internal BindingExpressionBase(FrameworkElement target, DependencyProperty property, Binding binding)
        {
            this.target = target;
            this.property = property;
            ParentBinding = binding;
        }

        public Binding ParentBinding { get; private set; }

        internal DependencyProperty Property { get { return property; } }

        /// <summary>True while the binding sets its target (a value set by anyone else replaces the binding).</summary>
        internal bool Setting;

        /// <summary>Reads the path again and sets the target, converted to the property's type as XAML would; refreshed when the source raises PropertyChanged.</summary>
        internal void Refresh()
        {
            source = ParentBinding.Source ?? target.DataContext;
            var notify = source as INotifyPropertyChanged;
            if (notify != watched)
            {
                if (watched != null) watched.PropertyChanged -= SourceChanged;
                if (notify != null) notify.PropertyChanged += SourceChanged;
                watched = notify;
            }
            if (source == null) return;
            object value = source;
            string path = ParentBinding.Path == null ? "" : ParentBinding.Path.Path;
            foreach (var name in path.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (value == null) break;
                // [key]: a string indexer, as of a dictionary
                if (name.StartsWith("[")) { var dict = value as System.Collections.IDictionary; value = dict == null ? null : dict[name.Trim('[', ']')]; continue; }
                var p = value.GetType().GetProperty(name);
                value = p == null ? null : p.GetValue(value, null);
            }
            if (ParentBinding.Converter != null)
                value = ParentBinding.Converter.Convert(value, property.PropertyType, ParentBinding.ConverterParameter, CultureInfo.CurrentCulture);
            // a value that does not convert leaves the property at its default, as a failed binding does
            try { value = System.Windows.Markup.XamlLoader.ConvertValue(value, property.PropertyType); }
            catch (Exception) { value = property.DefaultValue; }
            Setting = true;
            try { target.SetValue(property, value); }
            finally { Setting = false; }
        }

        /// <summary>Reads again when the DataContext it reads from is another object now.</summary>
        internal void ContextChanged()
        {
            if (ParentBinding.Source == null && target.DataContext != source) Refresh();
        }

        internal void Detach()
        {
            if (watched != null) watched.PropertyChanged -= SourceChanged;
            watched = null;
        }

        void SourceChanged(object sender, PropertyChangedEventArgs e) { Refresh(); }
    }
}

namespace System.Windows.Documents
{
    public abstract partial class TextElement : DependencyObject
    {
        public Brush Foreground { get; set; }
        public double FontSize { get; set; } = 20;
    }

    public abstract partial class Inline : TextElement { }

    public sealed partial class Run : Inline
    {
        public string Text { get; set; }
    }

    public sealed partial class InlineCollection : PresentationFrameworkCollection<Inline> { }
}

namespace System.Windows.Shapes
{
    public abstract partial class Shape : FrameworkElement
    {
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; } = 1;
    }

    public sealed partial class Path : Shape { }
    public sealed partial class Rectangle : Shape { }
}

namespace System.Windows.Interactivity
{
    public abstract partial class Behavior : DependencyObject
    {
        internal DependencyObject Associated;

        internal void Attach(DependencyObject dependencyObject)
        {
            Associated = dependencyObject;
            OnAttached();
        }

        protected virtual void OnAttached() { }
    }

    public abstract partial class Behavior<T> : Behavior where T : DependencyObject
    {
        protected T AssociatedObject { get { return (T)Associated; } }
    }
}

// Namespaces the app names only in unused usings.
namespace System.Windows.Ink { internal sealed class Stroke { } }
namespace System.Windows.Media.Animation { internal sealed class Storyboard { } }
namespace System.Windows.Media.Effects { internal sealed class Effect { } }
namespace System.Windows.Messaging { internal sealed class LocalMessageSender { } }
