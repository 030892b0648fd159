/*
 * Narrows the attached element to 98% width about its horizontal center on a left button press,
 * unless an earlier handler marked the press handled. Full width returns on mouse leave.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media;

namespace ZALDATIA
{
    public class PanelMouseLeftButtonDownBehavior : Behavior<FrameworkElement>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.MouseLeftButtonDown += new MouseButtonEventHandler(AssociatedObject_MouseLeftButtonDown);
            this.AssociatedObject.MouseLeave += new MouseEventHandler(AssociatedObject_MouseLeave);
        }

        void AssociatedObject_MouseLeave(object sender, MouseEventArgs e)
        {
            // A new transform is built each time, with CenterX taken from the current ActualWidth.
            // For example, a width of 400 centers at 200, and a 0.98 press narrows the element by
            // 4 on each side.
            AssociatedObject.RenderTransform = new CompositeTransform() { ScaleX = 1, CenterX = AssociatedObject.ActualWidth / 2 };
        }

        void AssociatedObject_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!e.Handled)
                AssociatedObject.RenderTransform = new CompositeTransform() { ScaleX = 0.98, CenterX = AssociatedObject.ActualWidth / 2 };
        }
    }
}
