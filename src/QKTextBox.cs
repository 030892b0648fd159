/*
 * Text box that shows a watermark while it is empty and unfocused. When counting is on, it also
 * shows a length/maximum counter and cuts text past TextMaxLength. TextChanged is hooked in the
 * constructor, before any template exists, so its handler and CheckText tolerate missing template
 * parts. OnApplyTemplate then fetches the parts, binds the counter's visibility to IsEnableCount
 * and sets the first count. The focus handlers update IsFocus, which CheckText reads together with
 * Text.
 */
using Microsoft.Phone.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ZALDATIA
{
    /// <summary>
    /// 文本框，自带水印功能，进入focus之后，自动隐藏
    /// </summary>
    public class QKTextBox : TextBox
    {
        /// <summary>
        /// Template part "waterMark"; CheckText does nothing until the template has supplied it.
        /// </summary>
        private ContentControl watermark;
        /// <summary>
        /// Counter template part. It is null until OnApplyTemplate, which requires the template to
        /// contain it.
        /// </summary>
        private TextBlock txtCount;

        /// <summary>
        /// 提示信息
        /// </summary>
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register(
            "Watermark",
            typeof(string),
            typeof(QKTextBox),
            new PropertyMetadata("请输入..")
        );

        /// <summary>
        /// 是否启用计数器
        /// </summary>
        public static readonly DependencyProperty IsEnableCountProperty = DependencyProperty.Register(
        "IsEnableCount",
        typeof(bool),
        typeof(QKTextBox),
        new PropertyMetadata(true)
        );

        /// <summary>
        /// 最大输入长度
        /// </summary>
        public static readonly DependencyProperty TextMaxLengthProperty = DependencyProperty.Register(
        "TextMaxLength",
        typeof(int),
        typeof(QKTextBox),
        new PropertyMetadata(140)
        );

        /// <summary>
        /// 水印文字
        /// </summary>
        public string Watermark
        {
            get { return this.GetValue(WatermarkProperty) as string; }
            set { this.SetValue(WatermarkProperty, value); }
        }

        /// <summary>
        /// 是否开启计数
        /// </summary>
        public bool IsEnableCount
        {
            get { return (bool)this.GetValue(IsEnableCountProperty); }
            set { this.SetValue(IsEnableCountProperty, value); }
        }

        /// <summary>
        /// 最大计数长度
        /// </summary>
        public int TextMaxLength
        {
            get { return (int)this.GetValue(TextMaxLengthProperty); }
            set { this.SetValue(TextMaxLengthProperty, value); }
        }


        public QKTextBox()
        {
            this.DefaultStyleKey = typeof(QKTextBox);
            this.TextChanged += ZalbeViaTextBox_TextChanged;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.txtCount = this.GetTemplateChild("txtCount") as TextBlock;

            // The counter hides while IsEnableCount is false and follows later changes of that
            // flag.
            this.txtCount.SetBinding(
                TextBox.VisibilityProperty,
                BindingHelp.SetConvert(BindingHelp.Create("IsEnableCount", this), new BoolToVisibilityConverter())
            );

            // Covers text already present when the template arrives, for example "12/140".
            this.txtCount.Text = string.Format("{0}/{1}", this.Text.Length, this.TextMaxLength);

            this.watermark = this.GetTemplateChild("waterMark") as ContentControl;

            CheckText();
        }

        /// <summary>
        /// 当前是否获取了焦点，主要用户Model中控制水印1显示隐藏
        /// </summary>
        public bool IsFocus { get; private set; }



        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);

            // A read-only box never sets IsFocus, so an empty one keeps its watermark while
            // focused.
            if (!this.IsReadOnly)
            {
                this.IsFocus = true;
                CheckText();
            }
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            this.IsFocus = false;
            CheckText();
        }

        void ZalbeViaTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            CheckText();

            // With counting off, text is neither cut nor counted.
            if (IsEnableCount)
            {
                // With TextMaxLength 140, pasting 150 characters cuts the text to 140. That
                // assignment raises TextChanged again, and the second pass writes "140/140", so
                // this pass returns without updating the counter.
                if (Text.Length > TextMaxLength)
                {
                    this.Text = this.Text.Substring(0, TextMaxLength);
                    return;
                }

                // TextChanged can fire before the template supplies the counter, hence the null
                // check.
                if (this.txtCount != null)
                    this.txtCount.Text = string.Format("{0}/{1}", this.Text.Length, this.TextMaxLength);
            }
        }



        private void CheckText()
        {
            // Before the template is applied there is no watermark yet; OnApplyTemplate checks again.
            if (this.watermark == null)
                return;

            // Focusing an empty box hides the watermark at once, since only the
            // empty-and-unfocused case shows it.
            if (this.Text == string.Empty && !this.IsFocus)
            {
                this.watermark.Visibility = Visibility.Visible;
            }
            else
            {
                this.watermark.Visibility = Visibility.Collapsed;
            }
        }
    }
}
