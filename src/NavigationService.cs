/*
 * Turns any UIElement into a tap-to-navigate target through two attached properties: setting
 * Navigate wires three manipulation handlers, and Param carries an optional payload. A static flag
 * is set on manipulation start, cleared on any delta and reset on completion, so only a touch
 * without movement navigates, and only while CanNavigate is on. Navigation goes first to the
 * frame's current BasePage content, then to the frame itself with a NavigateUri bundling target
 * and payload.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace ZALDATIA
{
    public class NavigationService : DependencyObject
    {
        public static readonly DependencyProperty NavigateProperty =
            DependencyProperty.RegisterAttached("Navigate", typeof(Uri), typeof(NavigationService), new PropertyMetadata(null, (d, e) =>
            {
                var u = d as UIElement;
                // Removed first, so a value set again does not add a second set of handlers.
                u.ManipulationStarted -= u_ManipulationStarted;
                u.ManipulationCompleted -= u_ManipulationCompleted;
                u.ManipulationDelta -= u_ManipulationDelta;
                u.ManipulationStarted += u_ManipulationStarted;
                u.ManipulationCompleted += u_ManipulationCompleted;
                u.ManipulationDelta += u_ManipulationDelta;
            }));

        /// <summary>
        /// Shared by every element using this class, since the handlers are static; it tells
        /// whether the current gesture is still a plain tap.
        /// </summary>
        private static bool canClick;

        public static readonly DependencyProperty ParamProperty =
            DependencyProperty.RegisterAttached("Param", typeof(object), typeof(NavigationService), null);
        /// <summary>
        /// Global switch read at completion; the static constructor sets it to true, so navigation
        /// stays enabled until other code turns it off.
        /// </summary>
        public static bool CanNavigate { get; set; }
        static NavigationService() {
            CanNavigate = true;
        }

        static void u_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            // Any movement cancels the pending tap, so dragging or scrolling across the element
            // does not navigate.
            canClick = false;
        }

        static void u_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            if (canClick && CanNavigate)
            {
                var u = sender as UIElement;
                var b = QKApplicationFrame.Instance.Content as BasePage;
                if (b != null) {
                    // NavigateTo receives Param only when it is a Dictionary<string, object>; any
                    // other type arrives there as null, while the frame below still gets the raw
                    // object.
                    b.NavigateTo(GetNavigate(u).OriginalString, GetParam(u) as System.Collections.Generic.Dictionary<string, object>);
                }
                QKApplicationFrame.Instance.Navigate(new NavigateUri() { Uri = GetNavigate(u), Param = GetParam(u) });
            }

            // Reset whether or not navigation ran, so the next gesture must start afresh.
            canClick = false;
        }

        static void u_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            canClick = true;
        }

        static void u_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            
        }

        public static Uri GetNavigate(UIElement element)
        {
            return element.GetValue(NavigateProperty) as Uri;
        }
        public static void SetNavigate(UIElement element, Uri value)
        {
            element.SetValue(NavigateProperty, value);
        }

        public static object GetParam(UIElement element)
        {
            return element.GetValue(ParamProperty);
        }
        public static void SetParam(UIElement element, object value)
        {
            element.SetValue(ParamProperty, value);
        }
    }

    public class NavigateUri
    {
        public Uri Uri { get; set; }
        public object Param { get; set; }
    }
}
