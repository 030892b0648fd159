/*
 * Sets the attached element's Opacity to TargetOpacity on a left button press and marks the press
 * handled; it resets Opacity to 1 when the pointer leaves.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace ZALDATIA
{
    public class MouseLeftButtonDownChangeOpacityBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// The metadata is null, so TargetOpacity defaults to 0.0, and an element with no value set
        /// turns fully transparent on press.
        /// </summary>
        public static readonly DependencyProperty TargetOpacityProperty = DependencyProperty.Register("TargetOpacity", typeof(double), typeof(MouseLeftButtonDownChangeOpacityBehavior), null);
        public double TargetOpacity
        {
            get { return (double)GetValue(TargetOpacityProperty); }
            set { SetValue(TargetOpacityProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.MouseLeftButtonDown += new MouseButtonEventHandler(AssociatedObject_MouseLeftButtonDown);
            this.AssociatedObject.MouseLeave += new MouseEventHandler(AssociatedObject_MouseLeave);
        }

        void AssociatedObject_MouseLeave(object sender, MouseEventArgs e)
        {
            // Resets to 1, not to whatever Opacity the element had before the press.
            AssociatedObject.Opacity = 1;
        }

        void AssociatedObject_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AssociatedObject.Opacity = TargetOpacity;
            e.Handled = true;
        }
    }
}
