/*
 * A Windows Phone page shows the message thread with one peer, loads it from WebApi.Instance in
 * pages of 20, and lets the signed-in user send new messages. Two page variables hold the shared
 * state: "MessageGroupDetailList" caches the raw message dictionaries, and
 * "MessageGroupDetailList_no_next" set to "1" stops further paging. The ListBox shows an
 * ObservableCollection built from that cache, and IsBusy keeps page requests from overlapping. The
 * constructor reads the user ID, OnPageLoad picks a load path by status, and the two focus
 * handlers swap the application bar buttons between a refresh state and a send/cancel state.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using ZALDATIA.Pages.Main.Place;
using System.Windows.Threading;
namespace ZALDATIA.Pages.Main.Place
{
    public partial class MessageGroupDetails : BasePage
    {

        public MessageGroupDetails()
        {
            InitializeComponent();
            // The session's user ID is kept as a string so that it can be compared with each
            // message's recvID to choose its Dock side.
            UserId = (Utils.session("User") as Dictionary<string, object>)["userID"].ToString();
            SetAutoSaveControlList(new object[] {
                pivot ,

                txtMsg 
            });
        }

        protected override void OnPageLoad(int status, int pivot_index)
        {
            base.OnPageLoad(status, pivot_index);
            // The header is set again on every load from the "nickName" navigation parameter, not
            // only on the first load.
            pItemMessage.Header = ((Dictionary<string, object>)(this.NavigationContext.Param))["nickName"];
            if (pivot_index == 0)
            {
                if (status == STATUS_FIRST_LOAD)
                {
                    index_0_first_load();
                }
                else if (status == STATUS_REACTIVE_LOAD)
                {
                    index_0_reactive_load();
                }
                else if (status == STATUS_BACK_LOAD)
                {
                    index_0_back_load();
                }
                else
                {
                    // Only pivot 0 is handled, and any status other than the three known ones goes
                    // to Utils.app_die.
                    Utils.app_die();
                }
            }

        }
        private void index_0_first_load()
        {
            // Both cache variables are cleared so that a newly opened thread starts from page 0,
            // and a no-next flag left by an earlier thread cannot block paging.
            VAR("MessageGroupDetailList_no_next", null);
            VAR("MessageGroupDetailList", null);

            // A peer ID of "0" hides the input box, so no message can be typed to that peer.
            if (((Dictionary<string, object>)(this.NavigationContext.Param))["userID"].ToString() == "0")
            {
                txtMsg.Visibility = System.Windows.Visibility.Collapsed;
            }
            // The cache was just cleared, so this call finds no list and leaves the ListBox alone;
            // GetMessageGroupDetailList then creates the cache and the collection.
            index_0_reload_data();
            GetMessageGroupDetailList();
        }
        /// <summary>
        /// Rebuilds the displayed collection from the cached raw dictionaries, so a reactivated
        /// page shows the same messages without a request.
        /// </summary>
        private void index_0_reload_data()
        {
            List<object> MessageGroupDetailList = VAR("MessageGroupDetailList") as List<object>;
            if (MessageGroupDetailList != null)
            {
                listBoxMessageGroupDetail.ItemsSource = new ObservableCollection<MessageGroupDetail>();
                ObservableCollection<MessageGroupDetail> ItemsSource = listBoxMessageGroupDetail.ItemsSource as ObservableCollection<MessageGroupDetail>;
                MessageGroupDetail item;
                foreach (Object o in MessageGroupDetailList)
                {
                    item = QKClassHelp.Create<MessageGroupDetail>(o as Dictionary<string, object>);
                    // A message whose receiver is not the signed-in user goes on the right, and
                    // one addressed to them goes on the left.
                    item.Dock = (item.recvID.ToString() != UserId) ? Dock.Right : Dock.Left;
                    ItemsSource.Add(item);
                }
            }
        }
        private void index_0_reactive_load()
        {
            index_0_reload_data();
        }
        private void index_0_back_load()
        {
          
        }
        private void GetMessageGroupDetailList()
        {
            IsBusy = true;
            Dictionary<string, object> param = new Dictionary<string, object>();
            Utils.println(Utils.dump_s(this.NavigationContext.Param));
            param["msgGroupID"] = ((Dictionary<string, object>)(this.NavigationContext.Param))["msgGroupID"];
            param["newMsgCount"] = ((Dictionary<string, object>)(this.NavigationContext.Param))["newMsgCount"];
            param["peerID"] = ((Dictionary<string, object>)(this.NavigationContext.Param))["userID"];
            // A null cache means nothing has been loaded yet, so an empty cache and an empty
            // collection are created together. The callback then appends to both.
            List<object> MessageGroupDetailList = VAR("MessageGroupDetailList") as List<object>;
            if (MessageGroupDetailList == null)
            {
                MessageGroupDetailList = new List<object>();
                VAR("MessageGroupDetailList", MessageGroupDetailList);
                listBoxMessageGroupDetail.ItemsSource = new ObservableCollection<MessageGroupDetail>();
            }
            if (MessageGroupDetailList.Count == 0)
            {
                param["start"] = 0;
            }
            else
            {
                // The page index comes from integer division of the cached count. For example, 40
                // cached messages give start 2, and 25 give start 1.
                param["start"] = (MessageGroupDetailList.Count / Message_LIST_PAGE_SIZ);
            }
            ShowProgressBar("正在加载数据...");
            param["pageSize"] = Message_LIST_PAGE_SIZ;
            WebApi.Instance.getMsgGroupDetail(param, on_GetMessageGroupDetailList);
        }

        /// <summary>
        /// Sets both the requested pageSize and the divisor for the start index.
        /// </summary>
        const int Message_LIST_PAGE_SIZ = 20;
        private void on_GetMessageGroupDetailList(Dictionary<string, object> param)
        {
            CloseProgressBar();
            if (CheckLoadedData(param))
            {
                List<object> MessageGroupDetailList = VAR("MessageGroupDetailList") as List<object>;
                List<object> data = (param["data"] as Dictionary<string, object>)["msgs"] as List<object>;
                if (data == null)
                {
                    data = new List<object>();
                }
               
                // Each message is added to the raw cache and to the displayed collection in the
                // same order, so index_0_reload_data can later rebuild the same list.
                ObservableCollection<MessageGroupDetail> ItemsSource = listBoxMessageGroupDetail.ItemsSource as ObservableCollection<MessageGroupDetail>;
                MessageGroupDetail item;
                foreach (Object o in data)
                {
                    MessageGroupDetailList.Add(o);
                    item = QKClassHelp.Create<MessageGroupDetail>(o as Dictionary<string, object>);
                    item.Dock = (item.recvID.ToString() != UserId) ? Dock.Right : Dock.Left;
                    ItemsSource.Add(item);
                }
                // A "hasNext" of "0" sets the flag that both BeginLoadData and
                // scrollViewer_MouseMove check before loading another page.
                if (param["hasNext"].ToString() == "0")
                {
                    VAR("MessageGroupDetailList_no_next", "1");
                }
            }
            // IsBusy is cleared even when CheckLoadedData fails, so a later scroll can try the
            // request again.
            IsBusy = false;
        }
       

        private void listBoxMessageGroupDetail_BeginLoadData(object sender, EventArgs e)
        {
            if (!IsBusy && VAR("MessageGroupDetailList_no_next") as string != "1")
            {
                GetMessageGroupDetailList();
            }
        }

        private void btnSendMsg_Click( object sender, EventArgs e)
        {
            SendMsg();
        }
        private void SendMsg()
        {
            // Focus moves to the page, which takes it away from txtMsg, so txtMsg_LostFocus puts
            // the refresh button back.
            base.Focus();
            Dictionary<string, object> param = new Dictionary<string, object>();
            param["recvID"] = ((Dictionary<string, object>)(this.NavigationContext.Param))["userID"];
            param["content"] = txtMsg.Text;
            ShowProgressBar("正在发送...");
            WebApi.Instance.sendMsg(param, on_SendMsg);
        }
        void on_SendMsg(Dictionary<string, object> param)
        {
            string response = param["response"] as string;
            // On a response of "1", the user may confirm a retry. SendMsg then runs again and
            // returns before CloseProgressBar, and the retry shows the progress bar again.
            if (response == "1" && MessageBox.Show("连接超时，是否重试？", "确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                SendMsg();
                return;
            }

            CloseProgressBar();
            if (CheckLoadedData(param))
            {
                Dictionary<string, object> data = new Dictionary<string, object>();
                data["recvID"] = ((Dictionary<string, object>)(this.NavigationContext.Param))["userID"];
                // The text is read from txtMsg when the reply arrives and only then cleared. A
                // failed send leaves the text in place.
                data["content"] = txtMsg.Text;
                txtMsg.Text = string.Empty;
                data["senderID"] = (Utils.session("User") as Dictionary<string, object>)["userID"];
                // sendTime is stored as a string because the Date property casts it with "as
                // string" before int.Parse.
                data["sendTime"] = Utils.ConvertToUnixTimestamp(System.DateTime.Now).ToString();
                ObservableCollection<MessageGroupDetail> ItemsSource = listBoxMessageGroupDetail.ItemsSource as ObservableCollection<MessageGroupDetail>;
                MessageGroupDetail item = QKClassHelp.Create<MessageGroupDetail>(data);
                item.Dock = (item.recvID.ToString() != UserId) ? Dock.Right : Dock.Left;
                // The list shows the newest message first, so a sent message goes to the top, in
                // the cached raw list as on the screen.
                ItemsSource.Insert(0,item);
                List<object> MessageGroupDetailList = VAR("MessageGroupDetailList") as List<object>;
                MessageGroupDetailList.Insert(0, data);
                ShowState("发消息成功");
            }
        }
        /// <summary>
        /// Shows the text in a popup for two seconds. The tick handler stops its own timer, so the
        /// popup closes once and the timer does not fire again.
        /// </summary>
        private void ShowState(string strState)
        {
            this.txtState.Text = strState;
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(2);
            timer.Tick += (object _s, EventArgs _e) =>
            {
                DispatcherTimer _timer = _s as DispatcherTimer;
                _timer.Stop();
                this.popupState.IsOpen = false;
            };
            this.popupState.IsOpen = true;
            timer.Start();
        }

        private void btnCancle_Click(object sender, EventArgs e)
        {
        }


        private void txtMsg_TextChanged(object sender, TextChangedEventArgs e)
        {
            CheckCanSend();
        }
        /// <summary>
        /// Button 0 is refresh while txtMsg is unfocused and send while it is focused. Refresh
        /// always stays enabled, and send is enabled only when the text box is not empty.
        /// </summary>
        private void CheckCanSend()
        {
            ApplicationBarIconButton btn = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
            if (btn.Text == "刷新")
            {
                btn.IsEnabled = true;
            }
            else
            {
                if (txtMsg.Text != string.Empty)
                {
                    btn.IsEnabled = true;
                }
                else
                {
                    btn.IsEnabled = false;
                }
            }
           
        }
        private void ApplicationBarRefresh_Click(object sender, EventArgs e)
        {
            Reload();
        }

        private void scrollViewer_MouseMove(object sender, MouseEventArgs e)
        {
            // A VerticalOffset greater than 0 keeps a list that fits without scrolling
            // (ScrollableHeight 0) from loading pages on every mouse move. The other checks match
            // listBoxMessageGroupDetail_BeginLoadData.
            if (scrollViewer.VerticalOffset > 0 && scrollViewer.VerticalOffset >= scrollViewer.ScrollableHeight
                && !IsBusy && VAR("MessageGroupDetailList_no_next") as string != "1")
            {
                GetMessageGroupDetailList();
            }
        }

        private void refresh_Click(object sender, EventArgs e)
        {
            Reload();
        }

        private void txtMsg_LostFocus(object sender, RoutedEventArgs e)
        {
            // Expects the bar left by txtMsg_GotFocus, [send, cancel, ...]. Inserting refresh at 0
            // shifts send and cancel to 1 and 2, and the two RemoveAt(1) calls remove them both.
            ApplicationBarIconButton refresh = new ApplicationBarIconButton { Text = "刷新"};
            refresh.IconUri = new Uri("/resource/appbar.refresh.rest.png", UriKind.Relative);
            refresh.Click += refresh_Click;
            ApplicationBar.Buttons.Insert(0, refresh);
            ApplicationBar.Buttons.RemoveAt(1);
            ApplicationBar.Buttons.RemoveAt(1);
        }
        private void txtMsg_GotFocus(object sender, RoutedEventArgs e)
        {
            // Expects the bar left by txtMsg_LostFocus, [refresh, ...]. After inserting send at 1
            // and cancel at 2, removing index 0 leaves [send, cancel, ...]. Send starts disabled
            // until CheckCanSend looks at the text.
            ApplicationBarIconButton btnSend = new ApplicationBarIconButton { Text = "发送",IsEnabled = false};
            btnSend.IconUri = new Uri("/resource/appbar.check.rest.png", UriKind.Relative);
            btnSend.Click += btnSendMsg_Click;
            ApplicationBar.Buttons.Insert(1, btnSend);
            ApplicationBarIconButton btnCancel = new ApplicationBarIconButton { Text = "取消" };
            btnCancel.Click += btnCancle_Click;
            btnCancel.IconUri = new Uri("/resource/appbar.cancel.rest.png", UriKind.Relative);
            ApplicationBar.Buttons.Insert(2, btnCancel);
            ApplicationBar.Buttons.RemoveAt(0);
            CheckCanSend();
        }
        /// <summary>
        /// Binding item for one message. QKClassHelp.Create fills it from a message dictionary, and
        /// the page sets Dock afterwards.
        /// </summary>
        public class MessageGroupDetail : QKBaseClass
        {
            public object senderID{set;get;}                
            public object recvID{set;get;}                
            public object msgID{set;get;}                
            public object content{set;get;}                
            public object sendTime{set;get;}                
            public object newFlag{set;get;}                
            public string Date
            {
                get
                {
                    // Parses sendTime as an int, passes it to Utils.ConvertFromUnixTimestamp and
                    // formats the result as "yyyy-MM-dd HH:mm".
                    return Utils.ConvertFromUnixTimestamp(int.Parse(sendTime as string)).ToString("yyyy-MM-dd HH:mm");
                }
            }
            public Dock Dock
            {
                set;
                get;
            }
        }

        /// <summary>
        /// Set when a page request starts and cleared in its callback, so scrolling cannot send a
        /// second request for the same page.
        /// </summary>
        private bool IsBusy;
        private string UserId;

    }
}
