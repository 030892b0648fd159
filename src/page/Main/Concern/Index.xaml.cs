/*
 * Shows one user's profile page and lets the viewer follow or unfollow that user, send them a
 * message, or open the lists behind the profile. On first load it requests the user by the
 * "userID" value from GET and stores the returned raw dictionary with VAR("UserInfo").
 * index_0_reload_data then turns it into a UserInfo, binds it and sets the follow button. On
 * reactivation the page rebuilds from that stored dictionary without a new request. Follow changes
 * go through the application bar button at index 2, and their callbacks update the button, the
 * local attenRt and the session "UserAttenQueue".
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Input;
using System.Windows.Resources;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Phone.Tasks;
using System.Windows.Controls.Primitives;

namespace ZALDATIA.Pages.Main.Concern
{
    /// <summary>
    /// 会员主页
    /// </summary>
    public partial class Index : BasePage
    {
        /// <summary>
        /// Stays null until the first user data arrives, so the click handlers return early before
        /// then.
        /// </summary>
        private UserInfo userInfo;

        public Index()
        {
            InitializeComponent();
            // The Loaded handler shows the "sent" notice after a return from the message page.
            this.Loaded += Index_Loaded;
        }


        protected override void OnPageLoad(int status, int pivot_index)
        {
            base.OnPageLoad(status, pivot_index);
            if (status == STATUS_FIRST_LOAD)
            {
                Dictionary<string, object> userIDParam = new Dictionary<string, object>();
                // The page's own "userID" value is passed on unchanged as the request's userID.
                userIDParam["userID"] = GET("userID");
                this.ShowProgressBar("正在加载用户信息...");
                // on_getUser receives the reply and closes the progress bar shown above.
                WebApi.Instance.getUser(userIDParam, on_getUser);
            }
            else if (status == STATUS_REACTIVE_LOAD)
            {
                Index_0_reactive_load();
            }
        }

        /// <summary>
        /// 界面激活后, 强制刷新数据
        /// </summary>
        private void Index_0_reactive_load()
        {
            
            // Makes no network call and reuses the dictionary stored by on_getUser, so the follow
            // state shown is the last one written to it.
            index_0_reload_data();
        }

        private void index_0_reload_data()
        {
            // The "as" cast yields null when nothing is stored or the value has another type, and
            // the page is then left unchanged.
            Dictionary<string, object> userInfoData = VAR("UserInfo") as Dictionary<string, object>;
            if (userInfoData != null)
            {
                this.userInfo = QKClassHelp.Create<UserInfo>(userInfoData);
                Utils.session("User");
                // When icon100 equals this one fixed URL, the icon35 value from the same raw data
                // is shown instead.
                if (this.userInfo.icon100.ToString() == "http://p4.images.example/uploads/8/8/8/7/888887_004.jpg")
                {
                    this.userInfo.icon100 = userInfoData["icon35"];
                }
                // The user counts as followed only when attenRt is "1"; any other value shows the
                // follow button.
                SetAttenIcon(this.userInfo.attenRt.ToString() == "1");
                this.txtUserName.Text = this.userInfo.nickName.ToString();
                // The bindings in gridUser read from the UserInfo instance, including computed
                // members such as sexString and LastCheckIn.
                gridUser.DataContext = this.userInfo;
            }
        }

        private void on_getUser(Dictionary<string, object> param)
        {
            this.CloseProgressBar();
            // The progress bar is closed first, so it disappears whether or not the reply is
            // usable.
            if (this.CheckLoadedData(param))
            {
                Dictionary<string, object> userInfoData = param["data"] as Dictionary<string, object>;
                if (userInfoData != null)
                {
                    // The data is stored before rebuilding so that a later reactive load can
                    // rebuild from the same dictionary.
                    this.VAR("UserInfo", userInfoData);
                    index_0_reload_data();
                }

            }

        }

        private void StackPanel_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        private void btnCancleConcern_Click(object sender, EventArgs e)
        {
            if (this.userInfo == null)
            {
                return;
            }
            // The button's current Text, not userInfo.attenRt, decides the action: "加关注" means add
            // a follow, and any other text means remove it.
            var btn = ApplicationBar.Buttons[2] as ApplicationBarIconButton;
            if (btn.Text != "加关注")
            {
                if (MessageBox.Show("取消对" + this.userInfo.nickName + "的关注?", "提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    // The panel is hidden before the server answers, and the callback shows it
                    // again through SetAttenIcon if removal fails.
                    this.panelConcern.Visibility = Visibility.Collapsed;
                    // Disabling the button blocks repeated taps while the request runs, and
                    // SetAttenIcon enables it again in either callback.
                    btn.IsEnabled = false;
                    this.RemoveAttren();
                }
            }
            else
            {
                btn.IsEnabled = false;
                this.AddAtten();
            }
        }

        void AddAtten()
        {
            Dictionary<string, object> userIDParam = new Dictionary<string, object>();
            userIDParam["userID"] = userInfo.userID;
            this.ShowProgressBar("正在添加关注...");
            WebApi.Instance.addAtten(userIDParam, on_AddAtten);

        }

        private void on_AddAtten(Dictionary<string, object> param)
        {
            // A response of "1" is handled as a timeout. Choosing OK sends the request again and
            // returns without closing the progress bar, while Cancel falls through to the normal
            // result check.
            string response = param["response"] as string;
            if (response == "1" && MessageBox.Show("连接超时，是否重试？", "确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                AddAtten();
                return;
            }
            if (CheckLoadedData(param))
            {
                SetAttenIcon(true);
                ShowState("加关注成功");
                SetUserAttenQueue("1");
                // attenRt is changed both on the bound object and in OriginalData so that the two
                // stay equal.
                userInfo.attenRt = "1";
                userInfo.OriginalData["attenRt"] = "1";
            }
            else
                SetAttenIcon(userInfo.attenRt.ToString() == "1");
            CloseProgressBar();


        }

        void RemoveAttren()
        {
            Dictionary<string, object> userIDParam = new Dictionary<string, object>();
            userIDParam["userID"] = userInfo.userID;
            this.ShowProgressBar("正在取消关注...");
            WebApi.Instance.rmAtten(userIDParam, on_RemoveAttren);

        }

        private void on_RemoveAttren(Dictionary<string, object> param)
        {
            // The same timeout and retry handling as on_AddAtten, here resending the removal
            // request.
            string response = param["response"] as string;
            if (response == "1" && MessageBox.Show("连接超时，是否重试？", "确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                RemoveAttren();
                return;
            }
            if (CheckLoadedData(param))
            {
                SetAttenIcon(false);
                this.ShowState("取消关注成功");
                SetUserAttenQueue("0");
                userInfo.attenRt = "0";
                userInfo.OriginalData["attenRt"] = "0";
            }
            else
                SetAttenIcon(userInfo.attenRt.ToString() == "1");
            CloseProgressBar();
        }

        private void SetAttenIcon(bool isConcern)
        {
            // For these two IDs the button at index 2 is removed (once) and the panel is always
            // shown, whatever isConcern is.
            if (GET("userID") as string == "10001" || GET("userID") as string == "10002")
            {
                // The count check means the button is removed only once, even though every reload
                // and follow callback calls this method.
                if (ApplicationBar.Buttons.Count > 2)
                    ApplicationBar.Buttons.RemoveAt(2);
                panelConcern.Visibility = Visibility.Visible;
                return;
            }
            // For all other users the follow button is expected at index 2, and both the text and
            // the icon are switched together with the panel.
            var btn = ApplicationBar.Buttons[2] as ApplicationBarIconButton;
            btn.IsEnabled = true;
            if (isConcern)
            {
                btn.Text = "取消关注";
                this.panelConcern.Visibility = Visibility.Visible;
                btn.IconUri = new Uri("/resource/reAtten.png", UriKind.Relative);
            }
            else
            {
                btn.Text = "加关注";
                this.panelConcern.Visibility = Visibility.Collapsed;
                btn.IconUri = new Uri("/resource/addAtten.png", UriKind.Relative);
            }
        }

        private void btnSendMessage_Click(object sender, EventArgs e)
        {
            if (userInfo != null)
            {
                // The nickname is escaped because it goes into a query string and may contain
                // characters such as & or spaces.
                string routingStr = "/page/Main/Concern/SendMessage.xaml?userID=" + userInfo.userID + "&userName=" + Uri.EscapeDataString(userInfo.nickName.ToString());
                NavigateTo(routingStr, null);
            }
        }


        private void StackPanel_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            FrameworkElement item = sender as FrameworkElement;
            if (userInfo != null)
            {
                // The tapped element's Tag is passed as "pg", so one handler serves every panel
                // that opens a list.
                string routingStr = "/page/Main/Concern/User.xaml?pg=" + (item.Tag as string) + "&userName=" + Uri.EscapeDataString(userInfo.nickName.ToString()) + "&userID=" + userInfo.userID;
                NavigateTo(routingStr, null);
            }

        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            this.Reload();
        }

        private void ShowState(string strState)
        {
            this.txtState.Text = strState;
            // Each call creates a new timer. The lambda stops the timer that fired, found through
            // its sender, and hides the popup about two seconds after the popup opened.
            DispatcherTimer time = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(2)
            };
            time.Tick += (object s, EventArgs e) =>
            {
                DispatcherTimer senderTimer = s as DispatcherTimer;
                senderTimer.Stop();
                this.popupState.IsOpen = false;
            };
            this.popupState.IsOpen = true;
            time.Start();

        }

        private void SetUserAttenQueue(string atten)
        {
            // A session dictionary maps a user ID to "1" when followed or "0" when not. It is
            // created on first use and written back to the session after each change.
            Dictionary<string, object> userAttenQueue = SESSION("UserAttenQueue") as Dictionary<string, object>;
            if (userAttenQueue == null)
            {
                userAttenQueue = new Dictionary<string, object>();
            }
            // The key comes from GET("userID"), the page's own user ID, not from userInfo.userID.
            userAttenQueue[GET("userID") as string] = atten;
            SESSION("UserAttenQueue", userAttenQueue);
        }


        private void Index_Loaded(object sender, RoutedEventArgs e)
        {
            if (SESSION("SendUserMsgSuccess") != null)
            {
                this.ShowState("发送成功");
                // The flag is cleared after the notice is shown, so the notice appears only once
                // per set flag.
                SESSION("SendUserMsgSuccess", null);
            }

        }



        /// <summary>
        /// All properties are typed object and are filled from the raw dictionary by
        /// QKClassHelp.Create, so values keep whatever type the reply used.
        /// </summary>
        public class UserInfo : QKBaseClass
        {
            public object userID { get; set; }
            public object attenRt { get; set; }
            public object icon100 { get; set; }
            public object nickName { get; set; }
            public object sex { get; set; }
            public object lastCheckIn { get; set; }
            public object ownPoiCount { get; set; }
            public object stampCount { get; set; }
            public object attenCount { get; set; }
            public object fansCount { get; set; }
            public object poiName { get; set; }
            public string sexString
            {
                get
                {
                    // Only the value "0" gives 女, and any other value gives 男.
                    if (this.sex.ToString() == "0")
                    {
                        return "女";
                    }
                    else
                    {
                        return "男";
                    }
                }
            }
            public LastCheckIn LastCheckIn
            {
                get
                {
                    // A new LastCheckIn is built from the raw lastCheckIn value on each read, so
                    // changes to the result are not kept.
                    return QKClassHelp.Create<LastCheckIn>(lastCheckIn);
                }
            }

            
        }

       public  class LastCheckIn : QKBaseClass
        {
            public object poiID { get; set; }
            public object poiName { get; set; }
        }
    }
}
