using System;
using System.Windows;
using System.Windows.Controls;

namespace ZALDATIA
{
    /// <summary>Presents a message with its date, docked to the top or the bottom side.</summary>
    
    [TemplateVisualState(Name = "Top", GroupName = "Dock")]
    [TemplateVisualState(Name = "Bottom", GroupName = "Dock")]
    public class MessageTextBlock : Control
    {
        /// <summary>Gets or sets the text.</summary>
        /// <value>The text.</value>
        public object Text
        {
            get { return (object)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>Identifies the Text dependency property.</summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(object), typeof(MessageTextBlock), null);

        /// <summary>Gets or sets the position of the control.</summary>
        /// <value>The position of the control.</value>
        public Dock NoticeDirection
        {
            get { return (Dock)GetValue(NoticeDirectionProperty); }
            set { SetValue(NoticeDirectionProperty, value); }
        }

        /// <summary>Identifies the NoticeDirection dependency property.</summary>
        public static readonly DependencyProperty NoticeDirectionProperty = DependencyProperty.Register("NoticeDirection", typeof(Dock), typeof(MessageTextBlock), new PropertyMetadata(Dock.Top, 
            (DependencyObject d, DependencyPropertyChangedEventArgs e) =>
            {
                var messageTextBlock = d as MessageTextBlock;
                Dock dock = (Dock)e.NewValue;
                // The state name is the enum name, so only Top and Bottom match declared template
                // states; Left and Right move to no declared state.
                VisualStateManager.GoToState(messageTextBlock, dock.ToString(), true);
                if (dock == Dock.Top)
                {
                    // Top gets a 50 px right margin and Bottom a 50 px left margin, offsetting the
                    // two kinds of bubble to opposite sides.
                    messageTextBlock.Margin = new Thickness(0, 0, 50, 10);
                }
                else if (dock == Dock.Bottom)
                {
                    messageTextBlock.Margin = new Thickness(50, 0, 0, 10);
                }
            }));

        /// <summary>Gets or sets the date.</summary>
        /// <value>The date.</value>
        public string Date
        {
            get { return (string)GetValue(DateProperty); }
            set { SetValue(DateProperty, value); }
        }

        /// <summary>Identifies the Date dependency property.</summary>
        public static readonly DependencyProperty DateProperty = DependencyProperty.Register("Date", typeof(string), typeof(MessageTextBlock), new PropertyMetadata(DateTime.Now.ToString("yyyy-MM-dd hh:mm")));

        /// <summary>Initializes a new instance of the <see cref="MessageTextBlock"/> class.</summary>
        public MessageTextBlock()
        {
            DefaultStyleKey = (typeof(MessageTextBlock));
            Date = DateTime.Now.ToString("yyyy-MM-dd hh:mm");
        }

        /// <summary>Applies the template and moves to the visual state of the current <see cref="NoticeDirection"/>.</summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Applies the current direction once the template parts exist, covering the default
            // value that never raised the change callback.
            VisualStateManager.GoToState(this, NoticeDirection.ToString(), true);
        }
    }

    
}
