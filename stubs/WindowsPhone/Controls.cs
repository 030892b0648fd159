// Stand-in for Silverlight's controls (System.Windows.Controls and System.Windows.Controls.Primitives).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }

    public partial class Control : FrameworkElement
    {
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(bool), typeof(Control), new PropertyMetadata(true));
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Control), null);
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(Control), null);
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize", typeof(double), typeof(Control), new PropertyMetadata(20.0));
        public static readonly DependencyProperty FontFamilyProperty = DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(Control), null);
        public static readonly DependencyProperty TemplateProperty = DependencyProperty.Register("Template", typeof(ControlTemplate), typeof(Control), null);

        public bool IsEnabled { get { return (bool)GetValue(IsEnabledProperty); } set { SetValue(IsEnabledProperty, value); } }
        public Brush Background { get { return (Brush)GetValue(BackgroundProperty); } set { SetValue(BackgroundProperty, value); } }
        public Brush Foreground { get { return (Brush)GetValue(ForegroundProperty); } set { SetValue(ForegroundProperty, value); } }
        public double FontSize { get { return (double)GetValue(FontSizeProperty); } set { SetValue(FontSizeProperty, value); } }
        public FontFamily FontFamily { get { return (FontFamily)GetValue(FontFamilyProperty); } set { SetValue(FontFamilyProperty, value); } }
        public ControlTemplate Template { get { return (ControlTemplate)GetValue(TemplateProperty); } set { SetValue(TemplateProperty, value); } }

        protected object DefaultStyleKey { get; set; }

        /// <summary>The built template's root (its name table holds the template parts).</summary>
        internal FrameworkElement TemplateRoot;

        protected internal DependencyObject GetTemplateChild(string childName)
        {
            return TemplateRoot == null ? null : TemplateRoot.FindName(childName) as DependencyObject;
        }

        bool templated;

        /// <summary>Once: takes the default style (DefaultStyleKey's, from the app's Themes/generic.xaml), builds the template with this control as templated parent and calls OnApplyTemplate.</summary>
        internal void ApplyTemplate()
        {
            if (templated) return;
            templated = true;
            var key = DefaultStyleKey as Type;
            if (key != null) ApplyStyle(System.Windows.Markup.XamlLoader.DefaultStyle(key));
            if (Template == null || Template.Build == null) return;
            TemplateRoot = Template.Build(this) as FrameworkElement;
            if (TemplateRoot == null) return;
            TemplateRoot.Parent = this;
            TemplateRoot.ContextChanged();
            OnApplyTemplate();
        }

        internal override IEnumerable<FrameworkElement> TreeChildren
        {
            get { return TemplateRoot == null ? base.TreeChildren : base.TreeChildren.Concat(new[] { TemplateRoot }); }
        }

        /// <summary>The control that has the focus.</summary>
        internal static Control Focused;

        /// <summary>Only a control in the shown tree takes the focus.</summary>
        public bool Focus()
        {
            // Focus checks only IsEnabled and IsLive in this stub, unlike Silverlight, which also
            // refuses focus when IsTabStop is false or the control is not visible.
            if (!IsEnabled || !IsLive) return false;
            if (Focused == this) return true;
            var old = Focused;
            Focused = this;
            if (old != null)
            {
                var lost = new RoutedEventArgs { OriginalSource = old };
                old.OnLostFocus(lost);
                old.RaiseLostFocus(lost);
            }
            var got = new RoutedEventArgs { OriginalSource = this };
            OnGotFocus(got);
            RaiseGotFocus(got);
            return true;
        }

        protected virtual void OnGotFocus(RoutedEventArgs e) { }
        protected virtual void OnLostFocus(RoutedEventArgs e) { }
    }

    public sealed partial class ControlTemplate : FrameworkTemplate
    {
        public Type TargetType { get; set; }
    }

    public partial class ContentControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentControl),
            new PropertyMetadata(null, (d, e) => ((ContentControl)d).ContentChanged(e.OldValue, e.NewValue)));

        public object Content { get { return GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }

        void ContentChanged(object oldContent, object newContent)
        {
            Adopt(oldContent, newContent);
            OnContentChanged(oldContent, newContent);
        }

        protected virtual void OnContentChanged(object oldContent, object newContent) { }

        internal override IEnumerable<DependencyObject> LogicalChildren
        {
            get { var c = Content as DependencyObject; return c == null ? new DependencyObject[0] : new[] { c }; }
        }
    }

    /// <summary>Shows content in a template; the content's logical parent stays the templated control.</summary>
    public partial class ContentPresenter : FrameworkElement
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentPresenter),
            new PropertyMetadata(null, (d, e) =>
            {
                // what it presents is shown while it is
                if (!((ContentPresenter)d).IsLive) return;
                SetLive(e.OldValue as FrameworkElement, false);
                SetLive(e.NewValue as FrameworkElement, true);
            }));
        public object Content { get { return GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }

        internal override IEnumerable<FrameworkElement> TreeChildren
        {
            get { var c = Content as FrameworkElement; return c == null ? new FrameworkElement[0] : new[] { c }; }
        }
    }

    public partial class UserControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(UIElement), typeof(UserControl),
            new PropertyMetadata(null, (d, e) => ((UserControl)d).Adopt(e.OldValue, e.NewValue)));

        public UIElement Content { get { return (UIElement)GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }

        internal override IEnumerable<DependencyObject> LogicalChildren
        {
            get { return Content == null ? new DependencyObject[0] : new DependencyObject[] { Content }; }
        }
    }

    public sealed partial class UIElementCollection : PresentationFrameworkCollection<UIElement>
    {
        readonly FrameworkElement owner;
        internal UIElementCollection(FrameworkElement owner) { this.owner = owner; }
        internal override void OnAdded(UIElement item) { owner.Adopt(null, item); }
        internal override void OnRemoved(UIElement item) { owner.Adopt(item, null); }
    }

    public abstract partial class Panel : FrameworkElement
    {
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Panel), null);

        protected Panel() { Children = new UIElementCollection(this); }

        public UIElementCollection Children { get; private set; }
        public Brush Background { get { return (Brush)GetValue(BackgroundProperty); } set { SetValue(BackgroundProperty, value); } }

        internal override IEnumerable<DependencyObject> LogicalChildren { get { return Children; } }
    }

    public partial class StackPanel : Panel
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(StackPanel), null);
        public Orientation Orientation { get { return (Orientation)GetValue(OrientationProperty); } set { SetValue(OrientationProperty, value); } }
    }

    public partial class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = DependencyProperty.RegisterAttached("Left", typeof(double), typeof(Canvas), null);
        public static readonly DependencyProperty TopProperty = DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Canvas), null);
        public static void SetLeft(UIElement element, double length) { element.SetValue(LeftProperty, length); }
        public static void SetTop(UIElement element, double length) { element.SetValue(TopProperty, length); }
    }

    public partial class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty = DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty RowSpanProperty = DependencyProperty.RegisterAttached("RowSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));
        public static readonly DependencyProperty ColumnSpanProperty = DependencyProperty.RegisterAttached("ColumnSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));

        public List<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
        public List<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();

        /// <summary>
        /// This stub has no Grid.SetRow, SetColumn or the Get methods, unlike Silverlight, which
        /// has all of them, so Row and Column are set only through SetValue with RowProperty and
        /// ColumnProperty; the row and column definitions only hold their sizes, because nothing
        /// here lays the grid out.
        /// </summary>
        public static void SetRowSpan(FrameworkElement element, int value) { element.SetValue(RowSpanProperty, value); }
        public static void SetColumnSpan(FrameworkElement element, int value) { element.SetValue(ColumnSpanProperty, value); }
    }

    public sealed partial class RowDefinition : DependencyObject
    {
        public GridLength Height { get; set; } = new GridLength(1, GridUnitType.Star);
    }

    public sealed partial class ColumnDefinition : DependencyObject
    {
        public GridLength Width { get; set; } = new GridLength(1, GridUnitType.Star);
    }

    public sealed partial class Border : FrameworkElement
    {
        public static readonly DependencyProperty ChildProperty = DependencyProperty.Register("Child", typeof(UIElement), typeof(Border),
            new PropertyMetadata(null, (d, e) => ((Border)d).Adopt(e.OldValue, e.NewValue)));
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Border), null);
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register("Padding", typeof(Thickness), typeof(Border), null);

        public UIElement Child { get { return (UIElement)GetValue(ChildProperty); } set { SetValue(ChildProperty, value); } }
        public Brush Background { get { return (Brush)GetValue(BackgroundProperty); } set { SetValue(BackgroundProperty, value); } }
        public Thickness Padding { get { return (Thickness)GetValue(PaddingProperty); } set { SetValue(PaddingProperty, value); } }

        internal override IEnumerable<DependencyObject> LogicalChildren { get { return Child == null ? new DependencyObject[0] : new DependencyObject[] { Child }; } }
    }

    public sealed partial class TextBlock : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBlock), new PropertyMetadata(""));
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(TextBlock), null);
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize", typeof(double), typeof(TextBlock), new PropertyMetadata(20.0));
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(TextBlock), new PropertyMetadata(TextWrapping.NoWrap));

        /// <summary>
        /// Text and Inlines are kept apart in this stub, so setting Text leaves Inlines empty, and
        /// adding runs to Inlines does not change Text. In Silverlight, setting Text replaces the
        /// inlines with a single run holding that text.
        /// </summary>
        public TextBlock() { Inlines = new InlineCollection(); }

        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
        public Brush Foreground { get { return (Brush)GetValue(ForegroundProperty); } set { SetValue(ForegroundProperty, value); } }
        public double FontSize { get { return (double)GetValue(FontSizeProperty); } set { SetValue(FontSizeProperty, value); } }
        public TextWrapping TextWrapping { get { return (TextWrapping)GetValue(TextWrappingProperty); } set { SetValue(TextWrappingProperty, value); } }
        public InlineCollection Inlines { get; private set; }
    }

    public partial class TextChangedEventArgs : RoutedEventArgs { }
    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public partial class TextBox : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBox),
            new PropertyMetadata("", (d, e) => ((TextBox)d).RaiseTextChanged()));
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(TextBox), null);
        public static readonly DependencyProperty InputScopeProperty = DependencyProperty.Register("InputScope", typeof(InputScope), typeof(TextBox), null);

        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
        public bool IsReadOnly { get { return (bool)GetValue(IsReadOnlyProperty); } set { SetValue(IsReadOnlyProperty, value); } }
        public InputScope InputScope { get { return (InputScope)GetValue(InputScopeProperty); } set { SetValue(InputScopeProperty, value); } }

        public event TextChangedEventHandler TextChanged;

        // raised at once, also when the code sets Text
        void RaiseTextChanged() { if (TextChanged != null) TextChanged(this, new TextChangedEventArgs { OriginalSource = this }); }
    }

    public sealed partial class PasswordBox : Control
    {
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register("Password", typeof(string), typeof(PasswordBox),
            new PropertyMetadata("", (d, e) => ((PasswordBox)d).RaisePasswordChanged()));

        public string Password { get { return (string)GetValue(PasswordProperty); } set { SetValue(PasswordProperty, value); } }

        public event RoutedEventHandler PasswordChanged;

        void RaisePasswordChanged() { if (PasswordChanged != null) PasswordChanged(this, new RoutedEventArgs { OriginalSource = this }); }
    }

    public sealed partial class Image : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(ImageSource), typeof(Image), null);
        public static readonly DependencyProperty StretchProperty = DependencyProperty.Register("Stretch", typeof(Stretch), typeof(Image), new PropertyMetadata(Stretch.Uniform));

        public ImageSource Source { get { return (ImageSource)GetValue(SourceProperty); } set { SetValue(SourceProperty, value); } }
        public Stretch Stretch { get { return (Stretch)GetValue(StretchProperty); } set { SetValue(StretchProperty, value); } }

        /// <summary>
        /// This stub never raises ImageOpened or ImageFailed, because it never loads Source;
        /// Silverlight raises one of them after the image source finishes loading or fails to load.
        /// </summary>
        public event EventHandler<RoutedEventArgs> ImageOpened;
        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;
    }

    public partial class ScrollViewer : ContentControl
    {
        public double VerticalOffset { get; private set; }
        /// <summary>Content height beyond the viewport (set by whoever lays the content out).</summary>
        public double ScrollableHeight { get; internal set; }
        public double ViewportHeight { get; internal set; }

        /// <summary>
        /// VerticalOffset changes at once here and is clamped to the range 0 to ScrollableHeight.
        /// For example, ScrollToVerticalOffset(300) with a ScrollableHeight of 120 gives 120, and
        /// -5 gives 0. Nothing in this stub measures content, so until someone sets
        /// ScrollableHeight it stays 0 and every call leaves the offset at 0. Silverlight instead
        /// applies the new offset on its next layout pass.
        /// </summary>
        public void ScrollToVerticalOffset(double offset)
        {
            VerticalOffset = Math.Max(0, Math.Min(offset, ScrollableHeight));
        }
    }

    public sealed partial class ItemCollection : PresentationFrameworkCollection<object>
    {
        readonly ItemsControl owner;
        internal ItemCollection(ItemsControl owner) { this.owner = owner; }
        internal override void OnAdded(object item) { owner.Adopt(null, item); owner.OnItemsChanged(); }
        internal override void OnRemoved(object item) { owner.Adopt(item, null); owner.OnItemsChanged(); }
    }

    public sealed partial class ItemsPanelTemplate : FrameworkTemplate { }

    public partial class ItemsControl : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ItemsControl),
            new PropertyMetadata(null, (d, e) => ((ItemsControl)d).Generate()));
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(ItemsControl),
            new PropertyMetadata(null, (d, e) => ((ItemsControl)d).Generate()));
        public static readonly DependencyProperty ItemsPanelProperty = DependencyProperty.Register("ItemsPanel", typeof(ItemsPanelTemplate), typeof(ItemsControl),
            new PropertyMetadata(null, (d, e) => ((ItemsControl)d).NewHost()));

        public ItemsControl() { Items = new ItemCollection(this); }

        public ItemCollection Items { get; private set; }
        public IEnumerable ItemsSource { get { return (IEnumerable)GetValue(ItemsSourceProperty); } set { SetValue(ItemsSourceProperty, value); } }
        public DataTemplate ItemTemplate { get { return (DataTemplate)GetValue(ItemTemplateProperty); } set { SetValue(ItemTemplateProperty, value); } }
        public ItemsPanelTemplate ItemsPanel { get { return (ItemsPanelTemplate)GetValue(ItemsPanelProperty); } set { SetValue(ItemsPanelProperty, value); } }

        /// <summary>After Items gained or lost an item.</summary>
        internal virtual void OnItemsChanged() { }

        /// <summary>The panel holding the elements made for the ItemsSource items (from ItemsPanel, else a StackPanel).</summary>
        internal Panel ItemsHost;
        INotifyCollectionChanged watched;

        internal override IEnumerable<DependencyObject> LogicalChildren
        {
            get { var items = Items.OfType<DependencyObject>(); return ItemsHost == null ? items : items.Concat(new[] { ItemsHost }); }
        }

        void NewHost()
        {
            if (ItemsHost == null) return;
            Adopt(ItemsHost, null);
            ItemsHost = null;
            Generate();
        }

        /// <summary>Makes one element per ItemsSource item again, and follows the source's changes from now on.</summary>
        internal virtual void Generate()
        {
            if (watched != null) watched.CollectionChanged -= SourceChanged;
            watched = ItemsSource as INotifyCollectionChanged;
            if (watched != null) watched.CollectionChanged += SourceChanged;
            if (ItemsHost == null)
            {
                if (ItemsSource == null) return;
                ItemsHost = (ItemsPanel == null || ItemsPanel.Build == null ? null : ItemsPanel.Build(null) as Panel) ?? new StackPanel();
                Adopt(null, ItemsHost);
            }
            ItemsHost.Children.Clear();
            if (ItemsSource != null)
                foreach (var item in ItemsSource) ItemsHost.Children.Add(Container(item));
        }

        void SourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
                for (int i = 0; i < e.NewItems.Count; i++) ItemsHost.Children.Insert(e.NewStartingIndex + i, Container(e.NewItems[i]));
            else if (e.Action == NotifyCollectionChangedAction.Remove)
                for (int i = 0; i < e.OldItems.Count; i++) ItemsHost.Children.RemoveAt(e.OldStartingIndex);
            else Generate();
        }

        /// <summary>The element shown for an item: the ItemTemplate's content (else the item's text) with the item as DataContext, or the item itself when it is an element.</summary>
        internal virtual UIElement Container(object item)
        {
            if (ItemTemplate == null && item is UIElement) return (UIElement)item;
            var element = ItemTemplate == null ? new TextBlock { Text = Convert.ToString(item) } : (FrameworkElement)ItemTemplate.LoadContent();
            element.DataContext = item;
            return element;
        }
    }

    public partial class ListBox : Selector
    {
        /// <summary>Each item sits in a ListBoxItem; tapping it selects the item.</summary>
        internal override UIElement Container(object item)
        {
            var container = new ListBoxItem { Content = base.Container(item) };
            container.MouseLeftButtonUp += (s, e) => SelectedItem = item;
            return container;
        }
    }
    public partial class ListBoxItem : ContentControl { }
    public partial class Button : ButtonBase { }
    public partial class HyperlinkButton : ButtonBase
    {
        public Uri NavigateUri { get; set; }

        /// <summary>A click navigates the frame the button is in to NavigateUri.</summary>
        internal override void OnClick()
        {
            if (NavigateUri == null) return;
            for (var p = Parent as FrameworkElement; p != null; p = p.Parent as FrameworkElement)
                if (p is Frame)
                {
                    ((Frame)p).Navigate(NavigateUri);
                    return;
                }
        }
    }
    public partial class CheckBox : ToggleButton { }

    public partial class RadioButton : ToggleButton
    {
        public string GroupName { get; set; }

        /// <summary>A click checks this button and unchecks the others of its group (same GroupName, else same parent) in the tree.</summary>
        internal override void OnClick()
        {
            IsChecked = true;
            FrameworkElement root = this;
            while (root.Parent is FrameworkElement) root = (FrameworkElement)root.Parent;
            Uncheck(root);
        }

        void Uncheck(FrameworkElement e)
        {
            var r = e as RadioButton;
            if (r != null && r != this && r.GroupName == GroupName && (GroupName != null || r.Parent == Parent)) r.IsChecked = false;
            foreach (var c in e.TreeChildren) Uncheck(c);
        }
    }

    public partial class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }
        public IList RemovedItems { get; private set; }
        public IList AddedItems { get; private set; }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
}

namespace System.Windows.Controls.Primitives
{
    public abstract partial class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        internal void RaiseClick()
        {
            OnClick();
            if (Click != null) Click(this, new RoutedEventArgs { OriginalSource = this });
        }

        /// <summary>What a click does before Click is raised.</summary>
        internal virtual void OnClick() { }
    }

    public partial class ToggleButton : ButtonBase
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(ToggleButton), new PropertyMetadata(false));
        public bool? IsChecked { get { return (bool?)GetValue(IsCheckedProperty); } set { SetValue(IsCheckedProperty, value); } }

        /// <summary>
        /// This stub has no IsThreeState, so a click never gives null: true becomes false, and
        /// false or null becomes true. Silverlight's three-state button goes from true to null.
        /// </summary>
        internal override void OnClick() { IsChecked = IsChecked != true; }
    }

    public abstract partial class Selector : ItemsControl
    {
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(Selector),
            new PropertyMetadata(null, (d, e) => ((Selector)d).RaiseSelectionChanged(e.OldValue, e.NewValue)));

        public object SelectedItem { get { return GetValue(SelectedItemProperty); } set { SetValue(SelectedItemProperty, value); } }

        public int SelectedIndex
        {
            get { return SelectedItem == null ? -1 : Source.IndexOf(SelectedItem); }
            set { SelectedItem = value < 0 ? null : Source[value]; }
        }

        List<object> Source { get { return (ItemsSource ?? Items).Cast<object>().ToList(); } }

        /// <summary>A selected item that is gone from a new ItemsSource is unselected.</summary>
        internal override void Generate()
        {
            base.Generate();
            if (SelectedItem != null && !Source.Contains(SelectedItem)) SelectedItem = null;
        }

        public event SelectionChangedEventHandler SelectionChanged;

        void RaiseSelectionChanged(object removed, object added)
        {
            if (SelectionChanged == null) return;
            SelectionChanged(this, new SelectionChangedEventArgs(removed == null ? new object[0] : new[] { removed }, added == null ? new object[0] : new[] { added }) { OriginalSource = this });
        }
    }

    public sealed partial class Popup : FrameworkElement
    {
        public static readonly DependencyProperty ChildProperty = DependencyProperty.Register("Child", typeof(UIElement), typeof(Popup),
            new PropertyMetadata(null, (d, e) => ((Popup)d).Adopt(e.OldValue, e.NewValue)));
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(Popup),
            new PropertyMetadata(false, (d, e) => { var p = (Popup)d; SetLive(p.Child as FrameworkElement, p.ChildrenLive); }));
        public static readonly DependencyProperty VerticalOffsetProperty = DependencyProperty.Register("VerticalOffset", typeof(double), typeof(Popup), null);

        public UIElement Child { get { return (UIElement)GetValue(ChildProperty); } set { SetValue(ChildProperty, value); } }
        public bool IsOpen { get { return (bool)GetValue(IsOpenProperty); } set { SetValue(IsOpenProperty, value); } }
        public double VerticalOffset { get { return (double)GetValue(VerticalOffsetProperty); } set { SetValue(VerticalOffsetProperty, value); } }

        internal override IEnumerable<DependencyObject> LogicalChildren { get { return Child == null ? new DependencyObject[0] : new DependencyObject[] { Child }; } }

        /// <summary>The child is shown only while the popup is open.</summary>
        internal override bool ChildrenLive { get { return IsLive && IsOpen; } }
    }
}
