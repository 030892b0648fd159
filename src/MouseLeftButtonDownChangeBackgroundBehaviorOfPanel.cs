/*
 * Sets the attached panel's Background to TargetBackground on a left button press and marks the
 * press handled. When the pointer leaves, it puts back the background captured at attach time.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media;

namespace ZALDATIA
{
    public class MouseLeftButtonDownChangeBackgroundBehaviorOfPanel : Behavior<Panel>
    {
        public static readonly DependencyProperty TargetBackgroundProperty = DependencyProperty.Register("TargetBackground", typeof(Brush), typeof(MouseLeftButtonDownChangeBackgroundBehaviorOfPanel), null);
        public Brush TargetBackground
        {
            get { return (Brush)GetValue(TargetBackgroundProperty); }
            set { SetValue(TargetBackgroundProperty, value); }
        }

        /// <summary>
        /// Read once in OnAttached, so a Background set later is replaced by this old value on
        /// mouse leave.
        /// </summary>
        private Brush orignalBg;
        protected override void OnAttached()
        {
            base.OnAttached();

            orignalBg = AssociatedObject.Background;

            this.AssociatedObject.MouseLeftButtonDown += new MouseButtonEventHandler(AssociatedObject_MouseLeftButtonDown);
            this.AssociatedObject.MouseLeave += new MouseEventHandler(AssociatedObject_MouseLeave);
        }

        void AssociatedObject_MouseLeave(object sender, MouseEventArgs e)
        {
            AssociatedObject.Background = orignalBg;
        }

        void AssociatedObject_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AssociatedObject.Background = TargetBackground;
            // Because the press is marked handled, a PanelMouseLeftButtonDownBehavior on an
            // ancestor, which checks Handled, does not also scale.
            e.Handled = true;
        }
    }
}
