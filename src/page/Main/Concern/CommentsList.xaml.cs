/*
 * Shows one feed item with its comment list, fetches comments page by page, and lets the user post
 * new comments. The feed comes from the navigation parameter. Fetched comment dictionaries are
 * cached in VAR("commentsList"), so a reactivated page can rebuild its list without refetching,
 * and VAR("commentsList_no_next") stops further paging once the server reports no more. A new
 * comment is built locally from the session user before sending, and once the server returns its
 * cmtID it is inserted just below the header row and the feed's cmtCount is incremented. Focusing
 * the comment box swaps the refresh button on the application bar for confirm and cancel buttons,
 * and losing focus swaps them back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Phone.Shell;

namespace ZALDATIA.Pages.Main.Concern
{
    public partial class CommentsList : BasePage
    {
        /// <summary>
        /// The logged-in user's ID, used to make the user's own avatar and nickname link to their
        /// profile tab; taken from the session in the constructor, so a logged-in session must
        /// exist before this page is created.
        /// </summary>
        private string UserId = null;
        /// <summary>
        /// Comments requested per page, which is also the divisor used to turn the cached count
        /// into a page index.
        /// </summary>
        private const int Comments_LIST_PAGE_SIZE = 20;
        public CommentsList()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(CommentsList_Loaded);
            UserId = (Utils.session("User") as Dictionary<string, object>)["userID"].ToString();
            SetAutoSaveControlList(this.txtComment);
        }

        private void CommentsList_Loaded(object sender, RoutedEventArgs e)
        {
            // A reply sent from the reply page arrives through this session key; it is cleared at
            // once so it is inserted only one time.
            Dictionary<string, object> reply = SESSION("ReplyComment_ReplySuccess") as Dictionary<string, object>;
            if (reply != null)
            {
                SESSION("ReplyComment_ReplySuccess", null);
                var cmt = QKClassHelp.Create<Comment>(reply);
                ShowState("回复评论成功");
                InsertFirstChild(cmt);
            }
        }

        /// <summary>
        /// Rebuilds OriginalData from the comment's own properties, then inserts at index 1 so that
        /// the header kept at index 0 stays first.
        /// </summary>
        private void InsertFirstChild(Comment cmt)
        {
            cmt.OriginalData = QKClassHelp.ClassToDictionary(cmt);
            FrameworkElement element = CreateElement("listBoxCommentsTemplate" , cmt );
            // The count is incremented only when an element was actually created.
            this.listBoxComments.Children.Insert(1, element);
            if (element != null)
                AddFeedCmtCount(1);
        }

        private void AddFeedCmtCount(int addCound)
        {
            // cmtCount must hold a numeric string; e.g. "7" plus 1 becomes "8", and the Feed
            // setter then notifies the binding and updates OriginalData.
            feed.cmtCount = (int.Parse(feed.cmtCount as string) + addCound).ToString();
        }

        #region 载入状态处理
        protected override void OnPageLoad(int status, int pivot_index)
        {
            base.OnPageLoad(status, pivot_index);
            if (status == STATUS_FIRST_LOAD)
                index_0_first_load();
            else if (status == STATUS_REACTIVE_LOAD)
                index_0_reactive_load();
            else if (status == STATUS_BACK_LOAD)
                index_0_back_load();
            else
                Utils.app_die();
        }

        private void index_0_first_load()
        {
            // Keeps only the first child, the header, and drops any comment elements left over
            // from before.
            var header = this.listBoxComments.Children.First();
            this.listBoxComments.Children.Clear();
            this.listBoxComments.Children.Add(header);

            // Resets the paging flag and cache, and loads the feed before GetCommentList, which
            // needs feed.feedID.
            VAR("commentsList_no_next", null);
            VAR("commentsList", null);
            index_0_reload_data();
            GetCommentList();
        }

        private void index_0_reactive_load()
        {
            index_0_reload_data();
        }

        private void index_0_back_load()
        {
        }

        private void index_0_reload_data()
        {
            // The feed dictionary comes from the navigation parameter and is bound to gridFeed.
            Dictionary<string, object> param = this.NavigationContext.Param as Dictionary<string, object>;
            this.feed = QKClassHelp.Create<Feed>(param);
            this.gridFeed.DataContext = this.feed;

            // Rebuilds comment elements from the cached dictionaries, which is how a reactivated
            // page regains its list without a request.
            List<object> itemsource = VAR("commentsList") as List<object>;
            if (itemsource != null)
                foreach (var item in itemsource)
                {
                    this.listBoxComments.AddChild(this.CreateElement("listBoxCommentsTemplate", QKClassHelp.Create<Comment>(item as Dictionary<string, object>)));
                }
        }
        #endregion

        #region 搜索
        //搜索
        private void GetCommentList()
        {
            // The busy flag is cleared in on_getCommentList whether or not the request succeeded.
            this.listBoxComments.SetBusyFlag();

            Dictionary<string, object> param = new Dictionary<string, object>();
            param["feedID"] = feed.feedID;

            List<object> itemsource = VAR("commentsList") as List<object>;
            if (itemsource == null)
            {
                itemsource = new List<object>();
                VAR("commentsList", itemsource);
            }
            // With an empty cache the request starts at page 0 and timestamp 0.
            if (itemsource.Count == 0)
            {
                param["start"] = 0;
                param["timeStamp"]=0;
            }
            else
            {
                Dictionary<string, object> lastComment = itemsource.Last() as Dictionary<string, object>;
                // Page index is the cached count divided by 20 (e.g. 40 cached gives start 2, 45
                // gives 2 as well), and the last comment's cmtTime is sent as the timestamp.
                param["start"] = itemsource.Count / Comments_LIST_PAGE_SIZE;
                param["timeStamp"] = lastComment["cmtTime"];
            }
            param["pageSize"] = Comments_LIST_PAGE_SIZE;
                        
            ShowProgressBar("正在加载数据...");
            WebApi.Instance.getFeedCmtList(param, on_getCommentList);
            
        }

        private void on_getCommentList(Dictionary<string, object> param)
        {
            // Failed loads only reach the cleanup at the end, leaving both the cache and the list
            // unchanged.
            if (CheckLoadedData(param))
            {
                List<object> itemsource = VAR("commentsList") as List<object>;
                if (itemsource == null)
                {
                    itemsource = new List<object>();
                    VAR("commentsList", itemsource);
                }

                Dictionary<string, object> data = param["data"] as Dictionary<string, object>;
                if (data != null && data.Count >= 1)
                {
                    List<object> comments = data["comments"] as List<object>;
                    if (comments == null)
                    {
                        comments = new List<object>();
                    }
                    foreach (var item in comments)
                    {
                        itemsource.Add(item);
                        this.listBoxComments.AddChild(this.CreateElement("listBoxCommentsTemplate", QKClassHelp.Create<Comment>(item as Dictionary<string, object>)));
                    }
                    // A hasNext of "0" sets the flag that makes listBoxComments_LoadData stop
                    // asking for more pages.
                    if (param["hasNext"].ToString() == "0")
                    {
                        VAR("commentsList_no_next", "1");
                    }
                }
            }
            CloseProgressBar();
            this.listBoxComments.ClearBusyFlag();
        }
        #endregion

        #region toolbar数据加载
        private void ApplicationBarSave_Click(object sender, EventArgs e)
        {
            SendComment();
        }

        /// <summary>
        /// Focus moves to the page itself so the text box loses focus before the request starts.
        /// </summary>
        private void SendComment()
        {
            base.Focus();
            ShowProgressBar("正在发表评论...");
            Dictionary<string, object> param = new Dictionary<string, object>();
            param["feedID"] = feed.feedID;
            param["cmtID"] = 0;
            param["content"] = this.txtComment.Text;
            param["type"] = 1;
            
            Dictionary<string, object> userInfo = Utils.session("User") as Dictionary<string, object>;
            // A local Comment is built before sending, with the session user's icon, nickname and
            // ID, so it can be shown without reloading; cmtID is filled in from the response.
            sendComment= new Comment
                {
                    cmtContent = this.txtComment.Text,
                    cmtTime = Utils.ConvertToUnixTimestamp(DateTime.Now).ToString(),
                    icon35 = userInfo["icon35"],
                    nickName = userInfo["nickName"],
                    userID = userInfo["userID"],
                    targetID=feed.feedID
                };
            // The box is cleared right away; on_sendComment puts the text back on failure or
            // retry.
            this.txtComment.Text = string.Empty;
            WebApi.Instance.sendCmt(param, on_sendComment);
        }

        Comment sendComment;
        private void on_sendComment(Dictionary<string, object> param)
        {
            // A response of "1" asks whether to retry; OK restores the text and sends again,
            // returning before the progress bar is closed because SendComment opens a new one.
            // Cancel falls through to CheckLoadedData.
            string response = param["response"] as string;
            if (response == "1")
            {
                if (MessageBox.Show("连接超时，是否重试？", "确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    this.txtComment.Text = sendComment.cmtContent as string;
                    SendComment();
                    return;
                }
            }
            // On success the sent comment is shown at the top of the list; on failure the typed
            // text is restored.
            if (CheckLoadedData(param))
            {
                Dictionary<string, object> data = param["data"] as Dictionary<string, object>;
                if (data != null && data.Count >= 1)
                {
                    ShowState("评论成功");
                    sendComment.cmtID= data["cmtID"];
                    InsertFirstChild(sendComment);
                }
            }
            else
                this.txtComment.Text = sendComment.cmtContent as string;
            CloseProgressBar();
        }

        private void ApplicationBarCancel_Click(object sender, EventArgs e)
        {
            this.NavigationService.GoBack();
        }
        #endregion

        #region 提示状态数据处理
        /// <summary>
        /// Shows a status message in a popup and closes it after two seconds; each call starts its
        /// own timer, which stops itself on its first tick.
        /// </summary>
        private void ShowState(string strState)
        {
            txtState.Text = strState;
            var DT = new System.Windows.Threading.DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(2)
            };

            DT.Tick += (s, e) =>
            {
                (s as System.Windows.Threading.DispatcherTimer).Stop();
                this.popupState.IsOpen = false;
            };
            this.popupState.IsOpen = true;
            DT.Start();
        }
        #endregion

        #region 发表评论数据相关

        #region txtComment

        private void txtComment_TextChanged(object sender, TextChangedEventArgs e)
        {
            CheckCanSend();
        }

        /// <summary>
        /// Enables the confirm button only when the comment box has text, and only while the bar
        /// holds more than one button, which is the state txtComment_GotFocus sets up with confirm
        /// at index 0.
        /// </summary>
        private void CheckCanSend()
        {
            if (this.ApplicationBar.Buttons.Count > 1)
            {
                ApplicationBarIconButton send = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
                if (this.txtComment.Text != string.Empty)
                {
                    send.IsEnabled = true;
                }
                else
                {
                    send.IsEnabled = false;
                }
            }
        }

        #endregion

        #endregion

        #region 动态详情数据处理
        Feed feed { get; set; }

        /// <summary>
        /// Bindable feed item; only cmtCount raises PropertyChanged, so other properties must be
        /// set before binding to show up.
        /// </summary>
        public class Feed : QKBaseClass, INotifyPropertyChanged
        {
            public object feedID { get; set; }
            public object time { get; set; }
            public object descs { get; set; }
            public object msg { get; set; }
            public object type { get; set; }
            public object icon35 { get; set; }
            public object nickName { get; set; }
            public object userID { get; set; }
            public object source { get; set; }
            public object cmtCount
            {
                get
                {
                    return _cmtCount;
                }
                set
                {
                    // Only a different value changes the field, writes it back into OriginalData
                    // and notifies, so OriginalData must be non-null whenever cmtCount changes.
                    if (!object.Equals(_cmtCount, value))
                    {
                        this._cmtCount = value;
                        this.OriginalData["cmtCount"] = value;
                        Notify("cmtCount");

                    }
                }
            }
            private object _cmtCount;
            public object minPicUrls { get; set; }
            public object maxPicUrls { get; set; }

            public object poiID { get; set; }
            public object poiName { get; set; }
            public object flag { get; set; }

            private PicUrlGroup picUrlGroup;
            /// <summary>
            /// Built once on first access, and only when minPicUrls is a list, pairing the first
            /// small and first large picture URLs; later changes to the lists are not reflected.
            /// </summary>
            public PicUrlGroup PicUrlGroup
            {
                get
                {
                    if (this.minPicUrls is List<object>
                        && picUrlGroup == null)
                    {
                        picUrlGroup = new PicUrlGroup();
                        picUrlGroup.minPicUrl = (this.minPicUrls as List<object>).FirstOrDefault();
                        picUrlGroup.maxPicUrl = (this.maxPicUrls as List<object>).FirstOrDefault();
                    }
                    return picUrlGroup;
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            private void Notify(string name)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(name));

            }
        }
        public class PicUrlGroup
        {
            public object minPicUrl { get; set; }
            public object maxPicUrl { get; set; }
        }

        #endregion

        #region 评论数据类型处理
        /// <summary>
        /// One comment row, filled from a server dictionary or built locally when sending.
        /// </summary>
        public class Comment : QKBaseClass
        {
            public object userID { get; set; }
            public object nickName { get; set; }
            public object targetID { get; set; }
            public object targetUserID { get; set; }
            public object targetUserName { get; set; }
            public object icon35 { get; set; }
            public object cmtID { get; set; }
            public object cmtTime { get; set; }
            /// <summary>
            /// 回复有@处理
            /// </summary>
            public object cmtContent
            {
                // When targetUserName is non-empty the content is returned prefixed with "回复", the
                // name and a colon, so the reply target shows inline; the setter stores the text
                // without the prefix.
                get
                {
                    if (this.targetUserName != null && this.targetUserName.ToString()!="")
                    {
                        return "回复"+this.targetUserName+":"+_cmtContent;
                    }
                    return _cmtContent;
                }
                set { _cmtContent = value; }
            }
            private object _cmtContent;
           
        }
        #endregion

        #region 用户信息处理
        private void borderConcernUser_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        #endregion

        #region poi数据信息处理
        private void hyperlinkButtonPoi_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        #endregion

        #region 大图显示
        private void imgFeed_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            // Navigation is blocked while the full-size photo window is open and allowed again by
            // the callback passed to Open; the image Tag holds the photo URL.
            ZALDATIA.NavigationService.CanNavigate = false;
            Image img = sender as Image;
            var view = new BrowserBigPhotoChildWindow { Url = img.Tag as string };
            view.Open(() => { ZALDATIA.NavigationService.CanNavigate = true; });
        }
        #endregion

        #region 刷新评论

        private void refresh_Click(object sender, EventArgs e)
        {
            this.Reload();
        }
        #endregion

        /// <summary>
        /// Inserting at 1 and 2 and then removing index 0 leaves confirm at index 0 and cancel at
        /// index 1, which CheckCanSend relies on; confirm starts disabled until the box has text.
        /// </summary>
        private void txtComment_GotFocus(object sender, RoutedEventArgs e)
        {
            ApplicationBarIconButton btnSend = new ApplicationBarIconButton { Text = "确认", IsEnabled = false };
            btnSend.IconUri = new Uri("/resource/appbar.check.rest.png", UriKind.RelativeOrAbsolute);
            btnSend.Click += new EventHandler(ApplicationBarSave_Click);
            ApplicationBar.Buttons.Insert(1, btnSend);
            ApplicationBarIconButton btnCancel = new ApplicationBarIconButton { Text = "取消" };
            btnCancel.IconUri = new Uri("/resource/appbar.cancel.rest.png", UriKind.RelativeOrAbsolute);
            btnCancel.Click += new EventHandler(ApplicationBarCancel_Click);
            ApplicationBar.Buttons.Insert(2, btnCancel);

            ApplicationBar.Buttons.RemoveAt(0);


            CheckCanSend();
        }

        /// <summary>
        /// Puts refresh back at index 0, which pushes confirm and cancel to indexes 1 and 2;
        /// removing index 1 twice drops both, so this must alternate with txtComment_GotFocus.
        /// </summary>
        private void txtComment_LostFocus(object sender, RoutedEventArgs e)
        {
            ApplicationBarIconButton btnRefresh = new ApplicationBarIconButton { Text = "刷新" };
            btnRefresh.IconUri = new Uri("/resource/appbar.refresh.rest.png", UriKind.RelativeOrAbsolute);
            btnRefresh.Click += new EventHandler(refresh_Click);
            ApplicationBar.Buttons.Insert(0, btnRefresh);

            ApplicationBar.Buttons.RemoveAt(1);
            ApplicationBar.Buttons.RemoveAt(1);


        }

        private void hyperlinkButtonPoi_Loaded(object sender, RoutedEventArgs e)
        {
            var poi = sender as TextBlock;
            var feedItem = poi.DataContext as Feed;
            // The place link is made inert and drawn black when the feed's flag is "0" or its raw
            // data marks it secret with "1".
            if (feedItem.flag.ToString() == "0" ||
                (feedItem.OriginalData.ContainsKey("secret") && feedItem.OriginalData["secret"].ToString() == "1"))
            {
                poi.IsHitTestVisible = false;
                poi.Foreground = new SolidColorBrush(Colors.Black);
            }
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            var grid = sender as Grid;
            var cmt = grid.DataContext as Comment;
            // Only the current user's own comments get their avatar and nickname linked to the
            // profile tab (pg=2) with back allowed.
            if (cmt.userID.ToString() == UserId)
            {
                var img = grid.FindName("imgHead") as Image;
                var txt = grid.FindName("txtNickName") as TextBlock;
                ZALDATIA.NavigationService.SetNavigate(img, new Uri("/page/Main/Index.xaml?pg=2&canBack=1", UriKind.Relative));
                ZALDATIA.NavigationService.SetNavigate(txt, new Uri("/page/Main/Index.xaml?pg=2&canBack=1", UriKind.Relative));
            }
        }

        /// <summary>
        /// Requests the next page only until the no-next flag has been set.
        /// </summary>
        private void listBoxComments_LoadData(object sender, EventArgs e)
        {
            if (VAR("commentsList_no_next") as string != "1")
            {
                this.GetCommentList();
            }
        }

        private void stackPanelPoi_Loaded(object sender, RoutedEventArgs e)
        {
            var sp = sender as FrameworkElement;
            var feedItem = sp.DataContext as Feed;
            stackPanelPoi.Children.Clear();
            // The feed type picks the words placed around the place name; the name always goes at
            // index 1 so that SetTextBlock turns it into a link. Type "17" passes a single string,
            // so no link is made and txtMsg gets the first description plus msg instead.
            if (feedItem.type.ToString() == "4")
            {
                StringCut("@", feedItem.poiName.ToString(), "签到");
            }
            else if (feedItem.type.ToString() == "18")
            {
                StringCut("成为", feedItem.poiName.ToString(), "地主");
            }
            else if (feedItem.type.ToString() == "19")
            {
                StringCut("开荒", feedItem.poiName.ToString());
            }
            else if (feedItem.type.ToString() == "17")//游票
            {
                StringCut("获得游票");
                txtMsg.Text = (feedItem.descs as List<object>).FirstOrDefault() as string + ",获得" + feedItem.msg + "游票";
            }
            else
            {
                StringCut("@", feedItem.poiName.ToString());
            }
        }
        /// <summary>
        /// Joins the parts and, if their StrLength total exceeds 24, shortens only the middle part
        /// so the total fits; the other parts are kept whole.
        /// </summary>
        public void StringCut(params string[] strs)
        {
            string str = String.Join("", strs);
            int allLength = str.StrLength();
            if (allLength > 24)
            {
                string strCut = strs[1];
                int strCutLength = strCut.StrLength();
                int length = 0;
                switch (strs.Length)
                {
                    case 1:
                        strs[0] = strs[0].TruncationString(16);
                        SetTextBlock(strs);
                        return;
                    case 2:
                        length = strs[0].StrLength();
                        break;
                    case 3:
                        length = strs[0].StrLength() + strs[2].StrLength();
                        break;
                    default:
                        break;
                }
                // The middle part gets what is left of 24 after the fixed parts; e.g. prefix and
                // suffix with StrLength 1 and 4 leave 19 for the place name.
                strCutLength = 24 - length;
                strs[1] = strCut.TruncationString(strCutLength);
                SetTextBlock(strs);
                return;
            }
            SetTextBlock(strs);
        }
        /// <summary>
        /// More than three parts throws an ArgumentException.
        /// </summary>
        private void SetTextBlock(string[] strs)
        {
            if (strs.Length > 3)
            {
                throw new ArgumentException("个数不能超过三");
            }
            for (int i = 0; i < strs.Length; i++)
            {
                // Even indexes become plain gray labels; odd indexes become blue links to the
                // place page.
                if (i % 2 == 0)
                {
                    stackPanelPoi.Children.Add(new TextBlock()
                    {
                        Text = strs[i],
                        Style = Application.Current.Resources["TitleStyle1"] as Style,
                        Foreground = new SolidColorBrush(Colors.Gray)
                    });
                }
                else
                {
                    TextBlock textBlock = new TextBlock()
                    {
                        Text = strs[i],
                        Style = Application.Current.Resources["TitleStyle1"] as Style,
                        Foreground = new SolidColorBrush(Color.FromArgb(255, 63, 188, 253))
                    };
                    // The link carries the feed's OriginalData as its navigation parameter and
                    // poiID in the URL.
                    var feedItem = stackPanelPoi.DataContext as Feed;
                    ZALDATIA.NavigationService.SetParam(textBlock, feedItem.OriginalData);
                    ZALDATIA.NavigationService.SetNavigate(textBlock, new Uri(string.Format("/page/Main/Place/Index.xaml?poiID={0}", feedItem.poiID), UriKind.Relative));
                    stackPanelPoi.Children.Add(textBlock);
                    // Same rule as hyperlinkButtonPoi_Loaded: a flag of "0" or a secret value of
                    // "1" disables the link and turns it black.
                    if (feedItem.flag.ToString() == "0" ||
                (feedItem.OriginalData.ContainsKey("secret") && feedItem.OriginalData["secret"].ToString() == "1"))
                    {
                        textBlock.IsHitTestVisible = false;
                        textBlock.Foreground = new SolidColorBrush(Colors.Black);
                    }
                }
            }
        }


        /// <summary>
        /// Links the feed author's avatar and nickname to the profile tab only when the author is
        /// the logged-in user.
        /// </summary>
        private void gridFeed_Loaded(object sender, RoutedEventArgs e)
        {
            if (feed.userID.ToString() == UserId)
            {
                ZALDATIA.NavigationService.SetNavigate(this.imgHead, new Uri("/page/Main/Index.xaml?pg=2&canBack=1", UriKind.Relative));
                ZALDATIA.NavigationService.SetNavigate(this.txtNickName, new Uri("/page/Main/Index.xaml?pg=2&canBack=1", UriKind.Relative));
            }
        }
    }
}
