/*
 * A ContentControl base that adds two dependency properties, Text (default empty string) and Show
 * (a Visibility, default Visible), for templates and styles to bind to. The CLR properties only
 * wrap GetValue and SetValue.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZALDATIA
{
    public class BaseControl : ContentControl
    {
        public static readonly DependencyProperty TextProperty =
             DependencyProperty.Register(
                 "Text",
                 typeof(string),
                 typeof(BaseControl),
                 new PropertyMetadata("")
             );

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static readonly DependencyProperty ShowProperty =
             DependencyProperty.Register(
                 "Show",
                 typeof(Visibility),
                 typeof(BaseControl),
                 new PropertyMetadata(Visibility.Visible)
             );

        public Visibility Show
        {
            get { return (Visibility)GetValue(ShowProperty); }
            set { SetValue(ShowProperty, value); }
        }

        /// <summary>
        /// This only defers to the base, so any template parts have to be looked up after
        /// base.OnApplyTemplate returns.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }
    }
}
