/*
 * Shows two pivot tabs for the current user: message groups at index 0 and comments replying to
 * the user at index 1. Each tab keeps the raw server dictionaries it has fetched in a page
 * variable, "MessageGroupList" or "CommentList". A reactive load redraws rows from that cache
 * without a request, while a first load clears the rows, the cache and the no-next flag before
 * fetching page 0. The list's BeginLoadData event asks for further pages until a response reports
 * hasNext "0". WebApi callbacks append each item to both the cache and the list box, update the
 * empty-result text and release the busy flag set before the request.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;


namespace ZALDATIA.Pages.Main.Place
{
    public partial class MessagePage : BasePage
    {
        /// <summary>
        /// Each page size serves both as the pageSize parameter and as the divisor that turns the
        /// cached count into the next start page.
        /// </summary>
        private const int Message_LIST_PAGE_SIZ = 20;
        private const int Comment_LIST_PAGE_SIZ = 20;

        /// <summary>
        /// Built from each raw message-group dictionary by QKClassHelp.Create and used as the data
        /// context of a listBoxMessageTemplate row; TextBlock_Loaded reads newMsgCount from it.
        /// </summary>
        public class MessageGroup : QKBaseClass
        {
			public Object msgGroupID {get;set;}
			
			public Object userID {get;set;}
			
			public Object lastMsgTime {get;set;}
			
			public Object lastMsg {get;set;}
			
			public Object nickName {get;set;}
			
			public Object icon35 {get;set;}
			
			public Object newMsgCount {get;set;}
        }

        /// <summary>
        /// Built from each raw comment dictionary and used as the data context of a
        /// listBoxCommentTemplate row.
        /// </summary>
        public class Comment : QKBaseClass
        {
            public Object nickName { get; set; }

            public Object icon35 { get; set; }

            public Object userID { get; set; }

            public Object cmtContent { get; set; }

            public Object cmtTime { get; set; }
        }

        public MessagePage()
        {
            InitializeComponent();

            SetAutoSaveControlList(new object[] { pivot });
            this.Loaded += MessagePage_Loaded;
        }

        void MessagePage_Loaded(object sender, RoutedEventArgs e)
        {
            // A non-null session value shows the success popup once, and resetting it to null
            // stops the popup from appearing again on a later Loaded.
            if (SESSION("ReplyComment_ReplySuccess") != null)
            {
                ShowState("回消息成功");
                SESSION("ReplyComment_ReplySuccess", null);
            }
        }


        #region show



        void ShowState(string strState)
        {
            txtState.Text = strState;

            // Each call makes its own timer. The tick stops the timer that raised it and closes
            // the popup, so the popup closes after about two seconds and the timer fires once.
            DispatcherTimer dt = new DispatcherTimer();
            dt.Interval = TimeSpan.FromSeconds(2);
            dt.Tick += delegate(object s, EventArgs e)
            {
                DispatcherTimer timer = s as DispatcherTimer;
                timer.Stop();
                popupState.IsOpen = false;
            };
            popupState.IsOpen = true;
            dt.Start();
        }

        #endregion

        #region load page data

        /// <summary>
        /// Each pivot item loads on its own; any status other than first, reactive or back ends
        /// the app.
        /// </summary>
        protected override void OnPageLoad(int status, int pivot_index)
        {
            base.OnPageLoad(status, pivot_index);
            pivot.Title = GET("userName");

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
                    Utils.app_die();
                }
            }
            else if (pivot_index == 1)
            {
                if (status == STATUS_FIRST_LOAD)
                {
                    index_1_first_load();
                }
                else if (status == STATUS_REACTIVE_LOAD)
                {
                    index_1_reactive_load();
                }
                else if (status == STATUS_BACK_LOAD)
                {
                    index_1_back_load();
                }
                else
                {
                    Utils.app_die();
                }
            }
        }


        #region 回复我的

        private void index_1_first_load()
        {
            // A first load discards the shown rows, the end-of-list flag and the cache, so paging
            // restarts at page 0.
            this.listBoxComment.Children.Clear();
            VAR("CommentList_no_next", null);

            VAR("CommentList", null);
            // The cache is null at this point, so this draws nothing and leaves the empty-result
            // text unchanged; GetCommentList creates the new cache.
            index_1_reload_data();

            GetCommentList();
        }

        private void index_1_reload_data()
        {
            // Rows are rebuilt from the cached dictionaries in the order they arrived, and the
            // empty text depends on the whole cache. A null cache draws nothing.
            List<Object> CommentList = VAR("CommentList") as List<Object>;
            if (CommentList != null)
            {
                foreach (Object obj in CommentList)
                {
                    listBoxComment.AddChild(CreateElement("listBoxCommentTemplate", QKClassHelp.Create<Comment>(obj as Dictionary<string, Object>), null));
                }

                if (CommentList.Count == 0)
                {
                    txtCmtNoresult.Visibility = Visibility.Visible;
                }
                else
                {
                    txtCmtNoresult.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void index_1_reactive_load()
        {
            index_1_reload_data();
        }

        /// <summary>
        /// A back load changes nothing, so the rows already on screen stay as they were.
        /// </summary>
        private void index_1_back_load()
        {

        }

        private void GetCommentList()
        {
            // The busy flag is cleared in on_GetCommentList whether or not the response passes
            // CheckLoadedData.
            this.listBoxComment.SetBusyFlag();
            Dictionary<string, Object> param = new Dictionary<string, object>();
            GET("userID");
            param["userID"] = GET("userID");


            List<Object> CommentList = VAR("CommentList") as List<Object>;
            if (CommentList == null)
            {
                CommentList = new List<Object>();
                VAR("CommentList", CommentList);
            }
            if (CommentList.Count == 0)
            {
                param["start"] = 0;
                param["timeStamp"] = 0;
            }
            else
            {
                // Integer division gives the page index. For example, 45 cached comments give 45 /
                // 20 = 2, so the third page is requested.
                param["start"] = CommentList.Count / Comment_LIST_PAGE_SIZ;
                // timeStamp is the newest cmtTime in the cache. Every cached cmtTime must parse as
                // an int, or int.Parse throws FormatException.
                param["timeStamp"] = CommentList.Max(c => int.Parse((c as Dictionary<string, Object>)["cmtTime"].ToString()));
            }

            ShowProgressBar("正在加载数据...");
            param["pageSize"] = Comment_LIST_PAGE_SIZ;
            WebApi.Instance.getCmtMeList(param, on_GetCommentList);
        }
        void on_GetCommentList(Dictionary<string, Object> param)
        {
            CloseProgressBar();
            // A response that fails CheckLoadedData appends nothing and leaves the no-next flag
            // unset, so the next BeginLoadData can request the same page again.
            if (CheckLoadedData(param))
            {
                List<Object> CommentList = VAR("CommentList") as List<Object>;
                // A missing or non-list "comments" entry is treated as an empty page, so the
                // empty-result check still runs.
                List<Object> newlist = (param["data"] as Dictionary<string, Object>)["comments"] as List<Object>;
                if (newlist == null)
                {
                    newlist = new List<object>();
                }
                foreach (Object dict in newlist)
                {
                    // Each item goes into the cached list and onto the screen together, so a later
                    // reactive load can rebuild the same rows from the cache.
                    CommentList.Add(dict);
                    listBoxComment.AddChild(CreateElement("listBoxCommentTemplate", QKClassHelp.Create<MessagePage.Comment>(dict as Dictionary<string, Object>), null));
                }
                // The empty text follows the total cached count, so an empty later page does not
                // show it.
                if (CommentList.Count == 0)
                {
                    txtCmtNoresult.Visibility = Visibility.Visible;
                }
                else
                {
                    txtCmtNoresult.Visibility = Visibility.Collapsed;
                }
                // Once the server reports no next page, the flag stops
                // listBoxComment_BeginLoadData from issuing further requests until a first load
                // clears it.
                if (param["hasNext"].ToString() == "0")
                {
                    VAR("CommentList_no_next", "1");
                }
            }
            this.listBoxComment.ClearBusyFlag();
        }

        private void listBoxComment_BeginLoadData(object sender, EventArgs e)
        {
            if (VAR("CommentList_no_next") as string != "1")
            {
                GetCommentList();
            }
        }

        #endregion



        #region 消息

        private void index_0_first_load()
        {
            // Same reset as index_1_first_load, applied to the message-group tab's rows, flag and
            // cache.
            this.listBoxMessage.Children.Clear();
            VAR("MessageGroupList_no_next", null);

            VAR("MessageGroupList", null);
            index_0_reload_data();

            GetMesssageGroupList();
        }

        private void index_0_reload_data()
        {
            // Redraws message groups from the cache only, with no server request.
            List<Object> MessageGroupList = VAR("MessageGroupList") as List<Object>;
            if (MessageGroupList != null)
            {
                foreach (Object obj in MessageGroupList)
                {
                    listBoxMessage.AddChild(CreateElement("listBoxMessageTemplate", QKClassHelp.Create<MessagePage.MessageGroup>(obj as Dictionary<string, Object>), null));
                }

                if (MessageGroupList.Count == 0)
                {
                    txtMsgsNoResult.Visibility = Visibility.Visible;
                }
                else
                {
                    txtMsgsNoResult.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void index_0_reactive_load()
        {
            index_0_reload_data();
        }

        /// <summary>
        /// A back load leaves the message rows untouched.
        /// </summary>
        private void index_0_back_load()
        {

        }

        private void GetMesssageGroupList()
        {
            this.listBoxMessage.SetBusyFlag();
            Dictionary<string, Object> param = new Dictionary<string, object>();
            param["userID"] = GET("userID");
            param["type"] = 1;

            List<Object> MessageGroupList = VAR("MessageGroupList") as List<Object>;
            if (MessageGroupList == null)
            {
                MessageGroupList = new List<Object>();
                VAR("MessageGroupList", MessageGroupList);
            }
            if (MessageGroupList.Count == 0)
            {
                param["start"] = 0;
            }
            else
            {
                // Same paging rule as comments, for example 20 cached groups give start 1. Unlike
                // comments, no timeStamp is sent.
                param["start"] = MessageGroupList.Count / Message_LIST_PAGE_SIZ;
            }

            ShowProgressBar("正在加载数据...");
            param["pageSize"] = Message_LIST_PAGE_SIZ;
            WebApi.Instance.getMsgGroupList(param, on_GetMesssageGroupList);
        }
        void on_GetMesssageGroupList(Dictionary<string, Object> param)
        {
            CloseProgressBar();
            if (CheckLoadedData(param))
            {
                List<Object> MessageGroupList = VAR("MessageGroupList") as List<Object>;
                // A missing or non-list "msgGroups" entry is treated as an empty page.
                List<Object> newlist = (param["data"] as Dictionary<string, Object>)["msgGroups"] as List<Object>;
                if (newlist == null)
                {
                    newlist = new List<object>();
                }
                foreach (Object dict in newlist)
                {
                    MessageGroupList.Add(dict);
                    listBoxMessage.AddChild(CreateElement("listBoxMessageTemplate", QKClassHelp.Create<MessagePage.MessageGroup>(dict as Dictionary<string, Object>), null));
                }
                if (MessageGroupList.Count == 0)
                {
                    txtMsgsNoResult.Visibility = Visibility.Visible;
                }
                else
                {
                    txtMsgsNoResult.Visibility = Visibility.Collapsed;
                }
                // Once the server reports no next page, the flag stops
                // listBoxMessage_BeginLoadData from requesting more until a first load clears it.
                if (param["hasNext"].ToString() == "0")
                {
                    VAR("MessageGroupList_no_next", "1");
                }
            }
            // Released on every callback, including failed ones, so scrolling can trigger another
            // request.
            this.listBoxMessage.ClearBusyFlag();
        }


        private void listBoxMessage_BeginLoadData(object sender, EventArgs e)
        {
            if (VAR("MessageGroupList_no_next") as string != "1")
            {
                GetMesssageGroupList();
            }
        }
        #endregion

        #endregion

        #region event

        private void ApplicationBarSave_Click(object sender, EventArgs e)
        {
            // The Save button re-runs the page load through Reload.
            this.Reload();
        }


        private void ApplicationBarCancel_Click(object sender, EventArgs e)
        {

        }
        #endregion

       
        private void TextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            TextBlock block = sender as TextBlock;
            MessageGroup group = block.DataContext as MessageGroup;
            // Any count whose text is not "0", such as "3", turns the text orange, ARGB 255, 255,
            // 102, 0. A count of "0" keeps the template's colour.
            if (group.newMsgCount.ToString() != "0")
            {
                block.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 102, 0));
            }
        }


    }
}
