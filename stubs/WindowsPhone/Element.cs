// Stand-in for Silverlight's element tree (System.Windows.UIElement/FrameworkElement and their value types).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum TextWrapping { Wrap = 1, NoWrap = 2 }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public partial class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; internal set; }
    }

    public sealed partial class ExceptionRoutedEventArgs : RoutedEventArgs
    {
        internal ExceptionRoutedEventArgs(Exception e) { ErrorException = e; }
        public Exception ErrorException { get; private set; }
    }

    public partial class UIElement : DependencyObject
    {
        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement), null);
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(UIElement), new PropertyMetadata(1.0));
        public static readonly DependencyProperty IsHitTestVisibleProperty = DependencyProperty.Register("IsHitTestVisible", typeof(bool), typeof(UIElement), new PropertyMetadata(true));
        public static readonly DependencyProperty RenderTransformProperty = DependencyProperty.Register("RenderTransform", typeof(Transform), typeof(UIElement), null);
        public static readonly DependencyProperty ClipProperty = DependencyProperty.Register("Clip", typeof(Geometry), typeof(UIElement), null);

        public Visibility Visibility { get { return (Visibility)GetValue(VisibilityProperty); } set { SetValue(VisibilityProperty, value); } }
        public double Opacity { get { return (double)GetValue(OpacityProperty); } set { SetValue(OpacityProperty, value); } }
        public bool IsHitTestVisible { get { return (bool)GetValue(IsHitTestVisibleProperty); } set { SetValue(IsHitTestVisibleProperty, value); } }
        public Transform RenderTransform { get { return (Transform)GetValue(RenderTransformProperty); } set { SetValue(RenderTransformProperty, value); } }
        public Geometry Clip { get { return (Geometry)GetValue(ClipProperty); } set { SetValue(ClipProperty, value); } }

        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event MouseEventHandler MouseMove;
        public event MouseEventHandler MouseLeave;
        public event KeyEventHandler KeyUp;
        public event RoutedEventHandler GotFocus;
        public event RoutedEventHandler LostFocus;
        public event EventHandler<ManipulationStartedEventArgs> ManipulationStarted;
        public event EventHandler<ManipulationDeltaEventArgs> ManipulationDelta;
        public event EventHandler<ManipulationCompletedEventArgs> ManipulationCompleted;

        internal void RaiseGotFocus(RoutedEventArgs e) { if (GotFocus != null) GotFocus(this, e); }
        internal void RaiseLostFocus(RoutedEventArgs e) { if (LostFocus != null) LostFocus(this, e); }

        public Size DesiredSize { get; private set; }
        public Size RenderSize { get; private set; }

        public void Measure(Size availableSize) { DesiredSize = MeasureCore(availableSize); }
        /// <summary>
        /// Only the rect's width and height are used. Its X and Y are dropped, so no element gets
        /// an offset, unlike Silverlight, whose layout places the element at the rect's position.
        /// </summary>
        public void Arrange(Rect finalRect) { RenderSize = ArrangeCore(new Size(finalRect.Width, finalRect.Height)); }
        internal virtual Size MeasureCore(Size availableSize) { return new Size(); }
        internal virtual Size ArrangeCore(Size finalSize) { return finalSize; }

        /// <summary>Without a layout engine every element's box sits at the origin, so only the render transforms count: this one's, then back through visual's.</summary>
        public GeneralTransform TransformToVisual(UIElement visual) { return new VisualTransform(RenderTransform as CompositeTransform, visual.RenderTransform as CompositeTransform); }
    }

    public partial class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty DataContextProperty = DependencyProperty.Register("DataContext", typeof(object), typeof(FrameworkElement), null);
        public static readonly DependencyProperty NameProperty = DependencyProperty.Register("Name", typeof(string), typeof(FrameworkElement), new PropertyMetadata(""));
        public static readonly DependencyProperty TagProperty = DependencyProperty.Register("Tag", typeof(object), typeof(FrameworkElement), null);
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty MinHeightProperty = DependencyProperty.Register("MinHeight", typeof(double), typeof(FrameworkElement), null);
        public static readonly DependencyProperty MaxWidthProperty = DependencyProperty.Register("MaxWidth", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.PositiveInfinity));
        public static readonly DependencyProperty MaxHeightProperty = DependencyProperty.Register("MaxHeight", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.PositiveInfinity));
        public static readonly DependencyProperty MarginProperty = DependencyProperty.Register("Margin", typeof(Thickness), typeof(FrameworkElement), null);
        public static readonly DependencyProperty HorizontalAlignmentProperty = DependencyProperty.Register("HorizontalAlignment", typeof(HorizontalAlignment), typeof(FrameworkElement), new PropertyMetadata(HorizontalAlignment.Stretch));
        public static readonly DependencyProperty VerticalAlignmentProperty = DependencyProperty.Register("VerticalAlignment", typeof(VerticalAlignment), typeof(FrameworkElement), new PropertyMetadata(VerticalAlignment.Stretch));
        public static readonly DependencyProperty StyleProperty = DependencyProperty.Register("Style", typeof(Style), typeof(FrameworkElement),
            new PropertyMetadata(null, (d, e) => ((FrameworkElement)d).ApplyStyle((Style)e.NewValue)));

        static FrameworkElement() { DataContextProperty.Inherits = true; }

        public object DataContext { get { return GetValue(DataContextProperty); } set { SetValue(DataContextProperty, value); } }
        public string Name { get { return (string)GetValue(NameProperty); } set { SetValue(NameProperty, value); } }
        public object Tag { get { return GetValue(TagProperty); } set { SetValue(TagProperty, value); } }
        public double Width { get { return (double)GetValue(WidthProperty); } set { SetValue(WidthProperty, value); } }
        public double Height { get { return (double)GetValue(HeightProperty); } set { SetValue(HeightProperty, value); } }
        public double MinHeight { get { return (double)GetValue(MinHeightProperty); } set { SetValue(MinHeightProperty, value); } }
        public double MaxWidth { get { return (double)GetValue(MaxWidthProperty); } set { SetValue(MaxWidthProperty, value); } }
        public double MaxHeight { get { return (double)GetValue(MaxHeightProperty); } set { SetValue(MaxHeightProperty, value); } }
        public Thickness Margin { get { return (Thickness)GetValue(MarginProperty); } set { SetValue(MarginProperty, value); } }
        public HorizontalAlignment HorizontalAlignment { get { return (HorizontalAlignment)GetValue(HorizontalAlignmentProperty); } set { SetValue(HorizontalAlignmentProperty, value); } }
        public VerticalAlignment VerticalAlignment { get { return (VerticalAlignment)GetValue(VerticalAlignmentProperty); } set { SetValue(VerticalAlignmentProperty, value); } }
        public Style Style { get { return (Style)GetValue(StyleProperty); } set { SetValue(StyleProperty, value); } }

        public DependencyObject Parent { get; internal set; }
        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();
        public double ActualWidth { get { return RenderSize.Width; } }
        public double ActualHeight { get { return RenderSize.Height; } }

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;

        internal override DependencyObject InheritanceParent { get { return Parent; } }

        /// <summary>The logical children (content, children, items), for name lookup and tree walks.</summary>
        internal virtual IEnumerable<DependencyObject> LogicalChildren { get { yield break; } }

        /// <summary>Set on the root of a XAML file or template instance: the names registered in its scope.</summary>
        internal Dictionary<string, object> NameTable;

        public object FindName(string name)
        {
            FrameworkElement scope = this;
            while (scope.NameTable == null && scope.Parent is FrameworkElement p) scope = p;
            object found;
            if (scope.NameTable != null && scope.NameTable.TryGetValue(name, out found)) return found;
            return FindInScope(scope, name);
        }

        static FrameworkElement FindInScope(FrameworkElement e, string name)
        {
            if (e.Name == name) return e;
            foreach (var c in e.LogicalChildren)
            {
                var fe = c as FrameworkElement;
                if (fe == null || fe.NameTable != null) continue;
                var found = FindInScope(fe, name);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>The bindings set on this element's properties.</summary>
        internal List<BindingExpressionBase> Bindings;

        public BindingExpressionBase SetBinding(DependencyProperty dp, Binding binding)
        {
            var expression = new BindingExpressionBase(this, dp, binding);
            if (Bindings == null) Bindings = new List<BindingExpressionBase>();
            Unbind(dp);
            Bindings.Add(expression);
            expression.Refresh();
            return expression;
        }

        void Unbind(DependencyProperty dp)
        {
            foreach (var b in Bindings.Where(b => b.Property == dp).ToList())
            {
                b.Detach();
                Bindings.Remove(b);
            }
        }

        /// <summary>A new DataContext reaches the bindings here and below; a value set here by anyone but its binding replaces the binding.</summary>
        internal override void OnValueChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == DataContextProperty) ContextChanged();
            else if (Bindings != null && !Bindings.Any(b => b.Property == e.Property && b.Setting)) Unbind(e.Property);
        }

        /// <summary>After the DataContext this element sees may have changed: its bindings and those below read again.</summary>
        internal void ContextChanged()
        {
            if (Bindings != null)
                foreach (var b in Bindings.ToList()) b.ContextChanged();
            foreach (var c in TreeChildren)
                if (!c.HasLocalValue(DataContextProperty)) c.ContextChanged();
        }

        /// <summary>Sets the style's values on the properties that have no value set here.</summary>
        internal void ApplyStyle(Style style)
        {
            if (style == null) return;
            // Setter values go in through SetValue like values set on the element itself. In
            // Silverlight, a style's values rank below local values instead. Here a Style set
            // later skips every property an earlier style already filled, since HasLocalValue then
            // reports it.
            foreach (var setter in style.Setters)
                if (!HasLocalValue(setter.Property)) SetValue(setter.Property, setter.Value);
        }

        /// <summary>The elements below this one in the tree the phone shows (logical children, template, presented content).</summary>
        internal virtual IEnumerable<FrameworkElement> TreeChildren { get { return LogicalChildren.OfType<FrameworkElement>(); } }

        /// <summary>Whether the element is in the tree the phone shows (under the root visual).</summary>
        internal bool IsLive;
        bool loaded, loadQueued;

        /// <summary>Whether elements placed here are shown with it (a closed popup keeps its child out).</summary>
        internal virtual bool ChildrenLive { get { return IsLive; } }

        /// <summary>
        /// Puts the element and what is below it into the shown tree, or takes them out. Going in, templates not yet
        /// applied are applied at once and Loaded follows from the UI queue (after the work that added it, e.g. a navigation's
        /// OnNavigatedTo and Navigated); going out, Unloaded is raised at once on elements that were loaded.
        /// </summary>
        internal static void SetLive(FrameworkElement e, bool live)
        {
            if (e == null || e.IsLive == live) return;
            e.IsLive = live;
            if (live)
            {
                var control = e as Control;
                if (control != null) control.ApplyTemplate();
                if (!e.loadQueued)
                {
                    e.loadQueued = true;
                    System.Windows.Threading.Dispatcher.UI.BeginInvoke(() =>
                    {
                        e.loadQueued = false;
                        if (!e.IsLive || e.loaded) return;
                        e.loaded = true;
                        e.RaiseLoaded();
                    });
                }
            }
            else if (e.loaded)
            {
                e.loaded = false;
                e.RaiseUnloaded();
            }
            foreach (var c in e.TreeChildren.ToList()) SetLive(c, live && e.ChildrenLive);
        }

        public virtual void OnApplyTemplate() { }

        protected virtual Size MeasureOverride(Size availableSize) { return new Size(); }
        protected virtual Size ArrangeOverride(Size finalSize) { return finalSize; }

        internal override Size MeasureCore(Size availableSize)
        {
            Size s = MeasureOverride(availableSize);
            // Only an explicit Width or Height replaces the measured size. MinHeight, MaxWidth,
            // MaxHeight and Margin are not applied, and availableSize reaches MeasureOverride
            // unchanged. Silverlight instead subtracts the margin before measuring, clamps to the
            // limits and adds the margin back.
            if (!double.IsNaN(Width)) s.Width = Width;
            if (!double.IsNaN(Height)) s.Height = Height;
            return s;
        }

        /// <summary>
        /// Width, Height, alignment and Margin play no part here; the size ArrangeOverride returns
        /// becomes RenderSize as it is.
        /// </summary>
        internal override Size ArrangeCore(Size finalSize) { return ArrangeOverride(finalSize); }

        internal void RaiseLoaded() { if (Loaded != null) Loaded(this, new RoutedEventArgs { OriginalSource = this }); }
        internal void RaiseUnloaded() { if (Unloaded != null) Unloaded(this, new RoutedEventArgs { OriginalSource = this }); }

        /// <summary>Makes this the logical parent of a child element placed in one of its properties.</summary>
        internal void Adopt(object oldChild, object newChild)
        {
            var o = oldChild as FrameworkElement;
            if (o != null && o.Parent == this)
            {
                o.Parent = null;
                SetLive(o, false);
            }
            var n = newChild as FrameworkElement;
            if (n != null)
            {
                n.Parent = this;
                n.ContextChanged();
                // a control joining a tree gets its template (also before the tree is shown)
                var control = n as Control;
                if (control != null) control.ApplyTemplate();
                SetLive(n, ChildrenLive);
            }
        }
    }

    public partial struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public partial struct Size
    {
        /// <summary>
        /// Negative values are accepted here; Silverlight's Size throws ArgumentException for a
        /// negative width or height.
        /// </summary>
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public partial struct Rect
    {
        /// <summary>
        /// As with Size, a negative width or height is kept here, where Silverlight's Rect throws
        /// ArgumentException.
        /// </summary>
        public Rect(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
        public Rect(Point location, Size size) : this(location.X, location.Y, size.Width, size.Height) { }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public partial struct Thickness
    {
        public Thickness(double uniformLength) : this(uniformLength, uniformLength, uniformLength, uniformLength) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public enum GridUnitType { Auto, Pixel, Star }

    public partial struct GridLength
    {
        public GridLength(double pixels) : this(pixels, GridUnitType.Pixel) { }
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }
        public static GridLength Auto { get { return new GridLength(1, GridUnitType.Auto); } }
        public double Value { get; private set; }
        public GridUnitType GridUnitType { get; private set; }
    }

    public sealed partial class PropertyPath : DependencyObject
    {
        public PropertyPath(string path, params object[] pathParameters) { Path = path; }
        public string Path { get; private set; }
    }

    public partial class ResourceDictionary : DependencyObject, System.Collections.IEnumerable
    {
        readonly Dictionary<object, object> items = new Dictionary<object, object>();

        public void Add(object key, object value) { items.Add(key, value); }
        public bool Contains(object key) { return items.ContainsKey(key); }
        public int Count { get { return items.Count; } }

        /// <summary>The resource under key, or null.</summary>
        public object this[object key]
        {
            get { object v; return items.TryGetValue(key, out v) ? v : null; }
            set { items[key] = value; }
        }

        public System.Collections.IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }

    public abstract partial class PresentationFrameworkCollection<T> : DependencyObject, IList<T>, System.Collections.IList
    {
        readonly List<T> items = new List<T>();

        /// <summary>After an item joined or left the collection (owners keep parents here).</summary>
        internal virtual void OnAdded(T item) { }
        internal virtual void OnRemoved(T item) { }

        public int Count { get { return items.Count; } }
        public bool IsReadOnly { get { return false; } }
        public T this[int index]
        {
            get { return items[index]; }
            set { OnRemoved(items[index]); items[index] = value; OnAdded(value); }
        }
        public void Add(T value) { items.Add(value); OnAdded(value); }
        public void Insert(int index, T value) { items.Insert(index, value); OnAdded(value); }
        public bool Remove(T value) { if (!items.Remove(value)) return false; OnRemoved(value); return true; }
        public void RemoveAt(int index) { T item = items[index]; items.RemoveAt(index); OnRemoved(item); }
        public void Clear() { var old = items.ToArray(); items.Clear(); foreach (var item in old) OnRemoved(item); }
        public bool Contains(T value) { return items.Contains(value); }
        public int IndexOf(T value) { return items.IndexOf(value); }
        public void CopyTo(T[] array, int index) { items.CopyTo(array, index); }
        public IEnumerator<T> GetEnumerator() { return items.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return items.GetEnumerator(); }

        object System.Collections.IList.this[int index] { get { return this[index]; } set { this[index] = (T)value; } }
        int System.Collections.IList.Add(object value) { Add((T)value); return items.Count - 1; }
        bool System.Collections.IList.Contains(object value) { return value is T && Contains((T)value); }
        int System.Collections.IList.IndexOf(object value) { return value is T ? IndexOf((T)value) : -1; }
        void System.Collections.IList.Insert(int index, object value) { Insert(index, (T)value); }
        void System.Collections.IList.Remove(object value) { if (value is T) Remove((T)value); }
        bool System.Collections.IList.IsFixedSize { get { return false; } }
        void System.Collections.ICollection.CopyTo(Array array, int index) { ((System.Collections.ICollection)items).CopyTo(array, index); }
        bool System.Collections.ICollection.IsSynchronized { get { return false; } }
        object System.Collections.ICollection.SyncRoot { get { return items; } }
    }

    public abstract partial class FrameworkTemplate : DependencyObject
    {
        /// <summary>Builds one instance of the template's content for a templated parent (or null); the XAML loader sets it.</summary>
        internal Func<DependencyObject, DependencyObject> Build;
    }

    public partial class DataTemplate : FrameworkTemplate
    {
        public DependencyObject LoadContent() { return Build == null ? null : Build(null); }
    }

    public sealed partial class Style : DependencyObject
    {
        public Style() { }
        public Style(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; set; }
        public List<Setter> Setters { get; } = new List<Setter>();
    }

    public sealed partial class Setter : DependencyObject
    {
        public DependencyProperty Property { get; set; }
        public object Value { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed partial class TemplateVisualStateAttribute : Attribute
    {
        public string Name { get; set; }
        public string GroupName { get; set; }
    }

    public partial class VisualStateManager : DependencyObject
    {
        public static readonly DependencyProperty VisualStateGroupsProperty = DependencyProperty.RegisterAttached("VisualStateGroups", typeof(List<VisualStateGroup>), typeof(VisualStateManager), null);

        /// <summary>The element's state groups, made on first use.</summary>
        public static List<VisualStateGroup> GetVisualStateGroups(FrameworkElement obj)
        {
            var groups = (List<VisualStateGroup>)obj.GetValue(VisualStateGroupsProperty);
            if (groups == null) obj.SetValue(VisualStateGroupsProperty, groups = new List<VisualStateGroup>());
            return groups;
        }

        /// <summary>Moves to the state so named in the groups of the control's template root; false when there is none.</summary>
        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            // useTransitions is ignored.
            if (control.TemplateRoot == null) return false;
            foreach (var group in GetVisualStateGroups(control.TemplateRoot))
                foreach (var state in group.States)
                    if (state.Name == stateName)
                    {
                        // Only CurrentState is recorded. No storyboard runs and no state-change
                        // event is raised, unlike Silverlight, which starts the new state's
                        // Storyboard when moving to it.
                        group.CurrentState = state;
                        return true;
                    }
            return false;
        }
    }

    public sealed partial class VisualStateGroup : DependencyObject
    {
        public string Name { get; set; }
        public List<VisualState> States { get; } = new List<VisualState>();
        public VisualState CurrentState { get; internal set; }
    }

    public sealed partial class VisualState : DependencyObject
    {
        public string Name { get; set; }
    }
}
