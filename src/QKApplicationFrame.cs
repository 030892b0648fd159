/*
 * A custom root frame that passes a parameter object along with navigation. Navigate(NavigateUri)
 * stores the request when it carries a Param, and the Navigating handler records the navigation
 * mode. For a New navigation, OnContentChanged gives that Param to the arriving BasePage's
 * NavigationContext and clears it. The frame also exposes a template grid used as an overlay child
 * window, whose content comes from ChildWindowContent. The static Instance refers to the most
 * recently constructed frame.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace ZALDATIA
{
    public class ExitException : Exception
    {
        public ExitException() { }
    }

    public class QKApplicationFrame : Microsoft.Phone.Controls.PhoneApplicationFrame
    {
        /// <summary>
        /// Pending request; it is set only when Param is non-null and is consumed by the next New
        /// navigation.
        /// </summary>
        private NavigateUri NextPageNavigateUri;

        protected System.Windows.Navigation.NavigationMode CurrentNavigationMode { get; private set; }

        internal static readonly DependencyProperty ChildWindowContentProperty =
            DependencyProperty.Register("ChildWindowContent", typeof(object), typeof(QKApplicationFrame), null);

        internal object ChildWindowContent
        {
            get { return GetValue(ChildWindowContentProperty); }
            set { SetValue(ChildWindowContentProperty, value); }
        }

        private Grid grid_ChildWindow;

        internal static QKApplicationFrame Instance { get; private set; }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            if (newContent is BasePage)
            {
                BasePage p = newContent as BasePage;

                // Filled in by QKApplicationFrame_Navigating, which fires before the new content
                // arrives.
                switch (CurrentNavigationMode)
                {
                    case System.Windows.Navigation.NavigationMode.New:

                        if (NextPageNavigateUri != null)
                        {
                            p.NavigationContext.Param = NextPageNavigateUri.Param;
                            // Cleared after use so the stored Param is handed to only one page.
                            NextPageNavigateUri = null;
                        }
                        break;
                    // Back navigation leaves the returning page's context as it was.
                    case System.Windows.Navigation.NavigationMode.Back:
                        break;
                }
            }

            base.OnContentChanged(oldContent, newContent);
        }

        public QKApplicationFrame()
        {
            //为该控件定义好模板（在模板中可以处理好逻辑，如果要在代码里进行代码段逻辑也可以添加到OnApplyTemplate中）
            this.DefaultStyleKey = typeof(QKApplicationFrame);
            Instance = this;
            this.Navigating += new System.Windows.Navigation.NavigatingCancelEventHandler(QKApplicationFrame_Navigating);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            //绑定模板
            grid_ChildWindow = this.GetTemplateChild("grid_ChildWindow") as Grid;
        }

        private void QKApplicationFrame_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            this.CurrentNavigationMode = e.NavigationMode;
        }

        public bool Navigate(NavigateUri navigateUri)
        {
            if (navigateUri.Param != null)
            {
                // Stored before base.Navigate so it is already in place when OnContentChanged runs
                // for the new page.
                this.NextPageNavigateUri = navigateUri;
            }

            return base.Navigate(navigateUri.Uri);
        }

        internal void ShowChildWindow(object content)
        {
            ChildWindowContent = content;
            grid_ChildWindow.Visibility = System.Windows.Visibility.Visible;
        }

        internal void CloseChildWindow()
        {
            // Setting the content to null releases the shown content along with hiding the
            // overlay.
            ChildWindowContent = null;
            grid_ChildWindow.Visibility = System.Windows.Visibility.Collapsed;
        }
    }
}
