/*
 * Sets up the phone app: hooks the unhandled-exception handler, initializes SystemCore, builds the
 * custom root frame and overrides several theme resources so that pages share a black foreground
 * and custom TextBox brushes. The lifecycle handlers pair Utils.session_freeze on deactivation
 * with Utils.session_restore on activation, and delete the log on deactivation and on closing. The
 * root frame is created at startup but becomes RootVisual only when its first Navigated event
 * fires. That one-time handler then replaces itself with one that re-enables navigation.
 */
using System.Diagnostics;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Resources;
namespace ZALDATIA
{
    public partial class App : Application
    {
        public PhoneApplicationFrame RootFrame { get; private set; }// 提供对根框的轻松访问。

        public App()
        {
            // Subscribed before SystemCore init and component setup, so exceptions thrown during
            // the rest of startup already reach the logging handler.
            UnhandledException += Application_UnhandledException;

            SystemCore.Instance.init();
            // 初始化移动应用程序
            InitializeComponent();
            InitializePhoneApplication();

            //设置边缘延伸到推靠在屏幕外的元素的量
            this.Resources.Add("PhoneTouchTargetOverhang",new Thickness(0, 10, 0, 10));
            //设置水平xaml边距为0
            this.Resources.Add("PhoneHorizontalMargin", new Thickness(0));
            //设置TextBox编辑状态下边框为黑色
            this.Resources.Add("PhoneTextBoxEditBorderBrush", new SolidColorBrush(Colors.Black));
            //设置TextBox非编辑边框为蓝色
            this.Resources.Add("PhoneTextBoxBrush", new SolidColorBrush(Color.FromArgb(100, 173, 216, 230)));
            //设置前景颜色为黑色，这样全局所有页面的字体颜色都是黑色的
            this.Resources.Add("PhoneForegroundBrush", new SolidColorBrush(Colors.Black));
        }

        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            //启动应用程序
        }
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            //激活应用程序
            Utils.session_restore();
            // init is called again here, after session_restore, so it runs on the restored session
            // as well as at construction.
            SystemCore.Instance.init();
        }
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            //停用应用程序时执行
            Utils.session_freeze();
            // The log cache is removed on deactivation too, not only when the app closes.
            Utils.delete_log();
        }
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            //退出应用程序
            Utils.delete_log();//退出应用程序时直接删除日志缓存文件
        }

        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject is ExitException)
            {
                // An ExitException skips logging, the error cookie and the debugger break.
                return;//完全不处理，避免出现resume异常
            }
            else
            {
                if (!(e.ExceptionObject is ExitException))
                {
                    // Other exceptions are dumped to output, the "onError" cookie is set to "1" to
                    // mark that an error occurred, and save_log then writes out the log.
                    Utils.println(Utils.dump_s(e.ExceptionObject));
                    Utils.cookie("onError", "1");
                    Utils.save_log();
                }
            }

            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }

        #region 需要使用本地root进行跳转，避免xaml类型中携带命名空间。

        private bool phoneApplicationInitialized = false;

        // 请勿向此方法中添加任何其他代码
        private void InitializePhoneApplication()
        {
            // Guard makes repeated calls harmless, so a second call cannot create another frame or
            // subscribe the handlers twice.
            if (phoneApplicationInitialized)
                return;

            // 创建框, 但不要将其设置为 RootVisual；允许启动画面保持活动状态。稍后将对其进行设置。
            RootFrame = new QKApplicationFrame();

            // RootVisual is not assigned yet, so the splash screen stays up until this first
            // navigation completes.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // 处理导航失败
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            phoneApplicationInitialized = true;
        }

        // 请勿向此方法中添加任何其他代码
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            //跳转后替换掉RootVisual
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // 移除此处理程序，因为不再需要它
            RootFrame.Navigated -= CompleteInitializePhoneApplication;//跳转一次后在应用级别时就不关注跳转

            //确保具有所需的新导航事件
            RootFrame.Navigated += RootFrame_Navigated;
        }

        /// <summary>
        /// Attached only after the first navigation, by CompleteInitializePhoneApplication.
        /// </summary>
        private void RootFrame_Navigated(object sender, NavigationEventArgs e)
        {
            //启用导航
            NavigationService.CanNavigate = true;
        }
        #endregion
    }
}
