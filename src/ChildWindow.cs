/*
 * Shows this control's content as a modal overlay on the current page of
 * QKApplicationFrame.Instance and undoes the page changes when closed. Open saves the page's
 * application bar visibility and supported orientations, hides the bar, may widen orientations,
 * and hooks BackKeyPress so the back key closes the overlay instead of navigating. Close puts the
 * saved values back, unhooks that handler, asks the frame to close the child window, then runs the
 * optional callback. The fields carry state from Open to Close, so Close expects a prior Open on
 * the same page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace ZALDATIA
{
    public class ChildWindow : ContentControl
    {
        /// <summary>
        /// Defaults to false; while true, Open sets the page to PortraitOrLandscape. Open itself
        /// sets it to true when the page already allows both, and Close never resets it.
        /// </summary>
        public static readonly DependencyProperty IsEnableAccelerometerProperty =
                                    DependencyProperty.Register("IsEnableAccelerometer", typeof(bool), typeof(ChildWindow), new PropertyMetadata(false));

        public bool IsEnableAccelerometer
        {
            get { return (bool)GetValue(IsEnableAccelerometerProperty); }
            set { SetValue(IsEnableAccelerometerProperty, value); }
        }

        public ChildWindow()
        {
            DefaultStyleKey = typeof(ChildWindow);
        }

        /// <summary>
        /// Saved by Open and restored by Close, together with applicationBarVisible.
        /// </summary>
        SupportedPageOrientation pageOrientations;
        bool applicationBarVisible;
        Action callBack;
        bool isOpen;
        /// <summary>
        /// Kept so Close can unsubscribe the exact delegate instance that Open subscribed.
        /// </summary>
        EventHandler<System.ComponentModel.CancelEventArgs> backKeyPress;
        public void Open()
        {
            QKApplicationFrame applicationFrame = QKApplicationFrame.Instance;
            // With no frame instance, Open does nothing at all: no state saved, no handler hooked.
            if (applicationFrame != null)
            {
                isOpen = true;
                var page = applicationFrame.Content as PhoneApplicationPage;
                if (page.ApplicationBar != null)
                {
                    applicationBarVisible = page.ApplicationBar.IsVisible;
                    page.ApplicationBar.IsVisible = false;
                }
                pageOrientations = page.SupportedOrientations;
                // A page allowing PortraitOrLandscape turns the flag on and is reassigned the same
                // value. A Portrait-only page with the flag false keeps Portrait.
                if (page.SupportedOrientations == SupportedPageOrientation.PortraitOrLandscape)
                {
                    IsEnableAccelerometer = true;
                }
                if (IsEnableAccelerometer)
                {
                    page.SupportedOrientations = SupportedPageOrientation.PortraitOrLandscape;
                }
                Grid.SetColumnSpan(this, int.MaxValue);
                Grid.SetRowSpan(this, int.MaxValue);
                // The lambda is stored and subscribed in one expression. Setting e.Cancel stops
                // the page's back navigation while the overlay is open.
                page.BackKeyPress += backKeyPress = (s, e) =>
                {
                    if (isOpen)
                    {
                        e.Cancel = true;
                        Close();
                    }
                };
                // The frame receives this control's Content, not the control itself.
                applicationFrame.ShowChildWindow(this.Content);
            }
        }
        /// <summary>
        /// The callback is not cleared by Close, so a later plain Open() on this instance will run
        /// it again.
        /// </summary>
        public void Open(Action callBack)
        {
            this.callBack = callBack;
            Open();
        }
        public void Close()
        {
            var applicationFrame = QKApplicationFrame.Instance;
            var page = applicationFrame.Content as PhoneApplicationPage;
            if (page.ApplicationBar != null)
            {
                page.ApplicationBar.IsVisible = applicationBarVisible;
            }
            page.SupportedOrientations = pageOrientations;
            page.BackKeyPress -= backKeyPress;
            isOpen = false;
            if (applicationFrame != null)
            {
                applicationFrame.CloseChildWindow();
            }
            if (callBack != null)
            {
                callBack();//预计后面的代码逻辑在弹出窗体关闭后始终会被主线程执行到。
            }
        }
    }
}
