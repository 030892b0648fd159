/*
 * Scales the attached element uniformly to TargetScale on a left button press and back to 1 on
 * mouse leave. It does this through one CompositeTransform installed at attach time, and marks the
 * press handled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media;

namespace ZALDATIA
{
    public class MouseLeftButtonDownChangeSizeBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// The metadata is null, so TargetScale defaults to 0, which shrinks the element to nothing
        /// on press if no value is set.
        /// </summary>
        public static readonly DependencyProperty TargetScaleProperty = DependencyProperty.Register("TargetScale", typeof(double), typeof(MouseLeftButtonDownChangeSizeBehavior), null);
        public double TargetScale
        {
            get { return (double)GetValue(TargetScaleProperty); }
            set { SetValue(TargetScaleProperty, value); }
        }

        private CompositeTransform transform;

        protected override void OnAttached()
        {
            base.OnAttached();
            
            // Replaces any existing RenderTransform. The field keeps this instance so the handlers
            // only change its scale. With CenterX and CenterY at 0, scaling is about the transform
            // origin.
            transform = new CompositeTransform();
            AssociatedObject.RenderTransform = transform;

            this.AssociatedObject.MouseLeftButtonDown += new MouseButtonEventHandler(AssociatedObject_MouseLeftButtonDown);
            this.AssociatedObject.MouseLeave += new MouseEventHandler(AssociatedObject_MouseLeave);
        }

        void AssociatedObject_MouseLeave(object sender, MouseEventArgs e)
        {
            transform.ScaleX = 1;
            transform.ScaleY = 1;
        }

        void AssociatedObject_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;

            transform.ScaleX = TargetScale;
            transform.ScaleY = TargetScale;
        }
    }
}
