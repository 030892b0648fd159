/*
 * Text box built on QKTextBox that adds a ShowNotice flag, true by default, which drives the
 * visibility of a notice shape in its template.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace ZALDATIA
{
    public class MessageTextBox : QKTextBox
    {
        public static readonly DependencyProperty ShowNoticeProperty = DependencyProperty.Register(
            "ShowNotice",
            typeof(bool),
            typeof(MessageTextBox),
            new PropertyMetadata(true)
        );

        public bool ShowNotice
        {
            get { return (bool)this.GetValue(ShowNoticeProperty); }
            set { this.SetValue(ShowNoticeProperty, value); }
        }

        public MessageTextBox()
        {
            this.DefaultStyleKey = typeof(MessageTextBox);
        }



        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Path path = this.GetTemplateChild("pathNotice") as Path;
            // The template must contain a Path named pathNotice. Its Visibility is bound to
            // ShowNotice through a converter, so later changes to the flag show or hide it.
            path.SetBinding(
                Path.VisibilityProperty,
                BindingHelp.SetConvert(BindingHelp.Create("ShowNotice", this), new BoolToVisibilityConverter())
            );
        }



    }
}
