/*
 * Content control with an extra Header dependency property, styled by the default style keyed to
 * its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZALDATIA
{
    public class HeaderContentControl : ContentControl
    {
        public HeaderContentControl()
        {
            this.DefaultStyleKey = typeof(HeaderContentControl);
        }
        public object Header
        {
            get { return (object)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
        /// <summary>
        /// With no value set, Header shows the string "Header".
        /// </summary>
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(object), typeof(HeaderContentControl), new PropertyMetadata("Header"));


    }
}
