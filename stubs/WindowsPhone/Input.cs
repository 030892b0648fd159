// Stand-in for Silverlight's System.Windows.Input (keys, mouse, manipulation, input scope).
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace System.Windows
{
    public partial class UIElement
    {
        // a person's touch and keys, raised by the device
        internal void RaiseMouseLeftButtonDown(MouseButtonEventArgs e) { if (MouseLeftButtonDown != null) MouseLeftButtonDown(this, e); }
        /// <summary>
        /// Each Raise method calls only this element's own handlers and never routes the event up
        /// the tree as Silverlight does, so the caller must walk the parents and stop once Handled
        /// is set.
        /// </summary>
        internal void RaiseMouseLeftButtonUp(MouseButtonEventArgs e) { if (MouseLeftButtonUp != null) MouseLeftButtonUp(this, e); }
        internal void RaiseMouseMove(MouseEventArgs e) { if (MouseMove != null) MouseMove(this, e); }
        internal void RaiseManipulationStarted(ManipulationStartedEventArgs e) { if (ManipulationStarted != null) ManipulationStarted(this, e); }
        internal void RaiseManipulationCompleted(ManipulationCompletedEventArgs e) { if (ManipulationCompleted != null) ManipulationCompleted(this, e); }
        internal void RaiseKeyUp(KeyEventArgs e) { if (KeyUp != null) KeyUp(this, e); }
    }
}

namespace System.Windows.Input
{
    public enum Key { None = 0, Enter = 3, Unknown = 255 }

    public sealed partial class KeyEventArgs : RoutedEventArgs
    {
        internal KeyEventArgs(Key key) { Key = key; }
        public Key Key { get; private set; }
        public bool Handled { get; set; }
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public partial class MouseEventArgs : RoutedEventArgs
    {
        /// <summary>Where the touch is, relative to the root visual.</summary>
        internal Point Position;

        /// <summary>Without layout every element sits at the origin, so this is the position itself.</summary>
        public Point GetPosition(UIElement relativeTo) { return Position; }
    }

    public sealed partial class MouseButtonEventArgs : MouseEventArgs
    {
        public bool Handled { get; set; }
    }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public sealed partial class ManipulationStartedEventArgs : RoutedEventArgs { }
    public sealed partial class ManipulationDeltaEventArgs : RoutedEventArgs { }
    public sealed partial class ManipulationCompletedEventArgs : RoutedEventArgs { }

    public enum InputScopeNameValue { Default = 0, Number = 29, TelephoneNumber = 32 }

    public partial class InputScopeName : DependencyObject
    {
        public InputScopeNameValue NameValue { get; set; }
    }

    public sealed partial class InputScope : DependencyObject
    {
        public List<InputScopeName> Names { get; } = new List<InputScopeName>();
    }
}
