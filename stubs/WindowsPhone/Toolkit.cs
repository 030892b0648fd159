// Stand-in for Microsoft.Phone.Controls' Pivot and the phone toolkit (gestures, ToggleSwitch, WrapPanel).
using System;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Phone.Controls
{
    public partial class Pivot : ItemsControl
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(object), typeof(Pivot), null);
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(Pivot),
            new PropertyMetadata(-1, (d, e) => ((Pivot)d).Select()));

        public object Title { get { return GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }
        public int SelectedIndex { get { return (int)GetValue(SelectedIndexProperty); } set { SetValue(SelectedIndexProperty, value); } }

        public object SelectedItem
        {
            get { int i = SelectedIndex; return i >= 0 && i < Items.Count ? Items[i] : null; }
            set { SelectedIndex = Items.IndexOf(value); }
        }

        public event SelectionChangedEventHandler SelectionChanged;

        object selected;

        // the selection stays at its index while items come and go, and is raised as soon as the item there changes
        internal override void OnItemsChanged()
        {
            int n = Items.Count;
            if (SelectedIndex >= n) SelectedIndex = n - 1;
            else if (SelectedIndex < 0 && n > 0) SelectedIndex = 0;
            else Select();
        }

        void Select()
        {
            object now = SelectedItem;
            if (now == selected) return;
            object old = selected;
            selected = now;
            if (SelectionChanged != null)
                SelectionChanged(this, new SelectionChangedEventArgs(old == null ? new object[0] : new[] { old }, now == null ? new object[0] : new[] { now }) { OriginalSource = this });
        }
    }

    public partial class PivotItem : ContentControl
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(PivotItem), null);
        public object Header { get { return GetValue(HeaderProperty); } set { SetValue(HeaderProperty, value); } }
    }

    public partial class ToggleSwitch : ContentControl
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(ToggleSwitch), new PropertyMetadata(false));
        public bool? IsChecked { get { return (bool?)GetValue(IsCheckedProperty); } set { SetValue(IsCheckedProperty, value); } }

        /// <summary>A tap switches it over, then Click is raised.</summary>
        public ToggleSwitch()
        {
            MouseLeftButtonUp += (s, e) =>
            {
                IsChecked = IsChecked != true;
                if (Click != null) Click(this, new RoutedEventArgs { OriginalSource = this });
            };
        }

        public event EventHandler<RoutedEventArgs> Click;
    }

    public partial class WrapPanel : Panel { }

    public partial class GestureEventArgs : EventArgs { }
    public partial class PinchStartedGestureEventArgs : GestureEventArgs { }
    public partial class PinchGestureEventArgs : GestureEventArgs
    {
        public double DistanceRatio { get; internal set; }
        public double TotalAngleDelta { get; internal set; }
    }
    public partial class DragStartedGestureEventArgs : GestureEventArgs { }
    public partial class DragDeltaGestureEventArgs : GestureEventArgs
    {
        public double HorizontalChange { get; internal set; }
        public double VerticalChange { get; internal set; }
    }
    public partial class DragCompletedGestureEventArgs : GestureEventArgs { }

    public partial class GestureListener : DependencyObject
    {
        public event EventHandler<PinchStartedGestureEventArgs> PinchStarted;
        public event EventHandler<PinchGestureEventArgs> PinchDelta;
        public event EventHandler<PinchGestureEventArgs> PinchCompleted;
        public event EventHandler<DragStartedGestureEventArgs> DragStarted;
        public event EventHandler<DragDeltaGestureEventArgs> DragDelta;
        public event EventHandler<DragCompletedGestureEventArgs> DragCompleted;
        public event EventHandler<GestureEventArgs> DoubleTap;

        /// <summary>Two fingers on the element move apart (ratio above 1) or together: the pinch from start to end.</summary>
        internal void Pinch(object element, double ratio)
        {
            if (PinchStarted != null) PinchStarted(element, new PinchStartedGestureEventArgs());
            // TotalAngleDelta stays 0 here, so a pinch never reports a rotation, unlike the
            // toolkit, which reports the fingers' turn.
            var e = new PinchGestureEventArgs { DistanceRatio = ratio };
            if (PinchDelta != null) PinchDelta(element, e);
            if (PinchCompleted != null) PinchCompleted(element, e);
        }

        /// <summary>A finger drags the element by (dx, dy).</summary>
        internal void Drag(object element, double dx, double dy)
        {
            if (DragStarted != null) DragStarted(element, new DragStartedGestureEventArgs());
            if (DragDelta != null) DragDelta(element, new DragDeltaGestureEventArgs { HorizontalChange = dx, VerticalChange = dy });
            if (DragCompleted != null) DragCompleted(element, new DragCompletedGestureEventArgs());
        }

        internal void RaiseDoubleTap(object element) { if (DoubleTap != null) DoubleTap(element, new GestureEventArgs()); }
    }

    public static partial class GestureService
    {
        public static readonly DependencyProperty GestureListenerProperty = DependencyProperty.RegisterAttached("GestureListener", typeof(GestureListener), typeof(GestureService), null);

        /// <summary>The element's listener, made on first use.</summary>
        public static GestureListener GetGestureListener(DependencyObject obj)
        {
            var listener = (GestureListener)obj.GetValue(GestureListenerProperty);
            if (listener == null) obj.SetValue(GestureListenerProperty, listener = new GestureListener());
            return listener;
        }

    }
}
