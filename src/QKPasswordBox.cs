/*
 * Password input built from a template that holds a PasswordBox and a watermark overlay.
 * OnApplyTemplate wires both parts, copies any Password set beforehand into the inner box and sets
 * the watermark. After that, typing, focus changes and taps on the watermark keep it shown only
 * while the box is empty and unfocused. Each password change also raises TextChanged.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace ZALDATIA
{
    public class QKPasswordBox : Control
    {
        /// <summary>
        /// Template parts found in OnApplyTemplate. They are null until then, and CheckText and the
        /// handlers expect them to be present.
        /// </summary>
        private ContentControl watermark;
        private PasswordBox passwordBox;

        /// <summary>
        /// Raised after every change to the inner password, with null event arguments.
        /// </summary>
        public event TextChangedEventHandler TextChanged;

        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register(
                    "Watermark",
                    typeof(string),
                    typeof(QKPasswordBox),
                    null
                );

        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register(
          "Password",
          typeof(string),
          typeof(QKPasswordBox),
          new PropertyMetadata(string.Empty)

        );



        public string Watermark
        {
            get { return (string)GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        /// <summary>
        /// The getter reads the inner box; the setter sets the dependency property and the inner box.
        /// Before the template is applied both use the dependency property, which OnApplyTemplate
        /// then hands to the inner box.
        /// </summary>
        public string Password
        {
            get { return passwordBox == null ? (string)GetValue(PasswordProperty) : passwordBox.Password; }
            set { SetValue(PasswordProperty, value); if (passwordBox != null) passwordBox.Password = value; }
        }



        public QKPasswordBox()
        {
            this.DefaultStyleKey = typeof(QKPasswordBox);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.watermark = this.GetTemplateChild("waterMark") as ContentControl;
            // The template must supply both waterMark and passwordBox, because their events are
            // hooked right away.
            this.watermark.MouseLeftButtonUp += new MouseButtonEventHandler(watermark_MouseLeftButtonUp);

            this.passwordBox = this.GetTemplateChild("passwordBox") as PasswordBox;

            this.passwordBox.PasswordChanged += new RoutedEventHandler(passwordBox_PasswordChanged);
            this.passwordBox.LostFocus += new RoutedEventHandler(passwordBox_LostFocus);
            this.passwordBox.GotFocus += new RoutedEventHandler(passwordBox_GotFocus);
            // Hands a value set before the template existed to the inner box. The PasswordChanged
            // handler is already attached, so CheckText and TextChanged may run here.
            this.passwordBox.Password = (string)GetValue(PasswordProperty);

            CheckText();
        }

        void passwordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            CheckText();
            if (this.TextChanged != null)
                this.TextChanged(this, null);
        }

        /// <summary>
        /// Tapping the overlay moves focus to the inner box, whose GotFocus then hides the overlay.
        /// </summary>
        void watermark_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.passwordBox.Focus();
        }

        void passwordBox_GotFocus(object sender, RoutedEventArgs e)
        {
            this.watermark.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// When focus leaves, the watermark returns only if the box is empty.
        /// </summary>
        void passwordBox_LostFocus(object sender, RoutedEventArgs e)
        {
            CheckText();
        }




        private void CheckText()
        {
            if (this.passwordBox.Password == string.Empty)
            {
                this.watermark.Visibility = Visibility.Visible;
            }
            else this.watermark.Visibility = Visibility.Collapsed;
        }
    }
}
