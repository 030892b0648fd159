/*
 * Shows one place: its details, its lord user and a paged feed of activity, plus dialogs for
 * check-in, record, photo and develop results. OnPageLoad enables the check-in button only when a
 * position is known, then branches on load status. A first load clears the feed and resets paging,
 * then GetPoi fetches the place; on_getpoi stores the lord and details and requests the first feed
 * page. Later pages load from listBoxFeed_BeginLoadData until the server reports no more. State is
 * shared through the VAR keys feedList, feedList_pagenum, feedList_no_next, lord and PoiDetail,
 * and result data is read from SESSION in Index_Loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace ZALDATIA.Pages.Main.Place
{
    public partial class Index : BasePage
    {
        public class CheckInUser : QKBaseClass
        {
            public Object icon35 { get; set; }
            public Object time { get; set; }
            public Object nickName { get; set; }
        }

        /// <summary>
        /// Result of writing a record, built from SESSION("WriteRecordSuccessData") in
        /// Index_Loaded; exp is compared as a string against "0", expDiff is shown as the gap to
        /// the lord, and lord is converted to Lord to choose the message.
        /// </summary>
        public class WriteRecordSuccess : QKBaseClass
        {
            public object exp { get; set; }
            public object expDiff { get; set; }
            public object lord { get; set; }
        }

        /// <summary>
        /// Result of uploading a photo, read from SESSION("UploadPhotoSuccessData") in Index_Loaded
        /// and handled the same way as WriteRecordSuccess.
        /// </summary>
        public class UploadPhotoSuccess : QKBaseClass
        {
            public object exp { get; set; }
            public object expDiff { get; set; }
            public object lord { get; set; }
            public object expTotal { get; set; }
        }

        /// <summary>
        /// Lord of the place, built either from VAR("lord") in SetLord or from the lord field of a
        /// result; userID is compared as a string with the session user's userID.
        /// </summary>
        public class Lord : QKBaseClass
        {
            public object userID { get; set; }
            public object nickName { get; set; }
            public object icon35 { get; set; }
            public object expr { get; set; }
            /// <summary>
            /// Set false when the place has no lord and true otherwise, in SetLord.
            /// </summary>
            public bool Vissible { get; set; }
        }

        /// <summary>
        /// Place data built from the navigation Param in index_1_reload_data and bound to
        /// stackPanelPoi; poiName is also passed on to the record, photo and check-in screens.
        /// </summary>
        public class Poi : QKBaseClass
        {
            public object poiID { get; set; }
            public object typeID { get; set; }
            public object poiName { get; set; }
            public object address { get; set; }
            public object checkInCount { get; set; }
            public object distance { get; set; }
            public object isUsual { get; set; }
            public object actType { get; set; }
            public object tel { get; set; }
        }

        /// <summary>
        /// One feed entry, built from a server dictionary and rendered with listBoxFeedTemplate;
        /// type selects the grey label added in txtNickName_Loaded.
        /// </summary>
        public class Feed : QKBaseClass
        {
            public object feedID { get; set; }
            public object time { get; set; }
            public object msg { get; set; }
            public object icon35 { get; set; }
            public object userID { get; set; }
            public object source { get; set; }
            /// <summary>
            /// Types 11 and 18 are also labelled in txtNickName_Loaded, 11 the same way as 1.
            /// </summary>
            public object type { get; set; }  //1, 记录，4, 签到，19, 开荒
            public object nickName { get; set; }
            public object cmtCount { get; set; }
            public object minPicUrls { get; set; }
            public object maxPicUrls { get; set; }
            public object flag { get; set; }

            /// <summary>
            /// Built lazily on the first get, and only when minPicUrls is a List&lt;object&gt;; it
            /// takes the first element of each URL list and caches the group, so later gets return
            /// the same instance. For example, minPicUrls ["a", "b"] gives minPicUrl "a". When
            /// minPicUrls is not a list the getter returns null.
            /// </summary>
            public PicUrlGroup PicUrlGroup
            {
                get
                {
                    if ((minPicUrls is List<object>) && picUrlGroup == null)
                    {
                        picUrlGroup = new PicUrlGroup();

                        picUrlGroup.minPicUrl = (minPicUrls as List<object>).FirstOrDefault();
                        picUrlGroup.maxPicUrl = (maxPicUrls as List<object>).FirstOrDefault();
                    }

                    return picUrlGroup;
                }
            }

            private PicUrlGroup picUrlGroup;
        }

        /// <summary>
        /// The first small and large picture URLs of a feed entry.
        /// </summary>
        public class PicUrlGroup
        {
            public Object minPicUrl { get; set; }
            public Object maxPicUrl { get; set; }
        }

        /// <summary>
        /// Sent as pageSize on every feed request.
        /// </summary>
        const int POI_FEED_LIST_PAGE_SIZE = 20;

        /// <summary>
        /// UserID of the lord last shown by SetLord, or empty if none has been shown. Index_Loaded
        /// compares it with the lord in a result to tell a newly won lordship from one the user
        /// already held.
        /// </summary>
        string lordID = string.Empty;

        public Index()
        {
            InitializeComponent();
            // The Loaded handler shows any pending result dialog stored in SESSION.
            this.Loaded += Index_Loaded;
        }

        /// <summary>
        /// The check-in button is enabled only when SystemCore reports a position that is not NaN.
        /// Any status other than the three handled ones ends in Utils.app_die.
        /// </summary>
        protected override void OnPageLoad(int status, int index)
        {
            if (!SystemCore.Instance.position().IsNaN)
            {
                btnRegistration.IsEnabled = true;
            }
            else
            {
                btnRegistration.IsEnabled = false;
            }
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
            else {
                Utils.app_die();
            }
        }

        private void index_1_first_load()
        {
            //清除listBoxFeed里面加载的数据 
            var header = listBoxFeed.Children.First();
            // The first child is the header. Clearing everything and adding it back keeps it at
            // the top, so listBoxFeed must already hold at least one child, because First throws
            // on an empty sequence.
            listBoxFeed.Children.Clear();
            listBoxFeed.Children.Add(header);

            // Resetting paging: a null no_next allows loading again, and a null feedList makes
            // GetPoiFeedList create a new list and request from startID 0 and page 0.
            VAR("feedList_no_next", null);
            VAR("feedList", null);
            VAR("feedList_pagenum", 0);

            // With feedList now null this only binds the place and lord; feed items arrive later,
            // once GetPoi's callback has run.
            index_1_reload_data();

            //指定地点信息
            GetPoi();


        }

        /// <summary>
        /// Rebuilds the page from the stored VAR values without a network request.
        /// </summary>
        private void index_1_reactive_load()
        {
            index_1_reload_data();
        }

        /// <summary>
        /// Binds the place from the navigation parameter, shows the stored lord and re-adds any
        /// cached feeds. txtNoresult is shown only when a cached list exists and is empty; a null
        /// list leaves it as it is.
        /// </summary>
        private void index_1_reload_data()
        {
            var poiInfo = NavigationContext.Param;
            currentPoi = QKClassHelp.Create<Poi>(poiInfo);
            stackPanelPoi.DataContext = currentPoi;

            this.SetLord();

            List<object> feedList = VAR("feedList") as List<object>;
            if (feedList != null)
            {
                foreach (var feedInfo in feedList)
                {
                    this.listBoxFeed.AddChild(CreateElement("listBoxFeedTemplate", QKClassHelp.Create<Feed>(feedInfo as Dictionary<string, object>)));
                }
                if (feedList.Count == 0)
                {
                    txtNoresult.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Nothing is reloaded when navigating back, so the current controls stay as they are.
        /// </summary>
        private void index_1_back_load()
        {
            //返回

        }


        /// <summary>
        /// Set in index_1_reload_data; the record and photo buttons do nothing while it is null.
        /// </summary>
        Poi currentPoi;

        /// <summary>
        /// Requests the next feed page. The page sent is the stored page number, and the stored
        /// value is then incremented: the first call sends 0 and stores 1, the next sends 1 and
        /// stores 2. The startID and timeStamp cursor come from the last feed already held, or are
        /// 0 when none is held.
        /// </summary>
        private void GetPoiFeedList()
        {
            // Cleared again at the end of on_getPoiFeedList2, whether or not the data check
            // passes.
            this.listBoxFeed.SetBusyFlag();

            var param = new Dictionary<string, object>();
            param["poiID"] = GET("poiID");

            // The list is created and stored here so the callback can append to the same stored
            // list.
            List<object> feedList = VAR("feedList") as List<object>;
            if (feedList == null)
            {
                feedList = new List<object>();
                VAR("feedList", feedList);
            }

            int pagenum = int.Parse(VAR("feedList_pagenum").ToString());
            param["page"] = pagenum;
            VAR("feedList_pagenum", ++pagenum);

            if (feedList.Count == 0)
            {
                param["startID"] = 0;
                param["timeStamp"] = 0;
            }
            else
            {
                var lastFeedInfo = feedList.Last() as Dictionary<string, object>;
                param["startID"] = lastFeedInfo["feedID"];
                param["timeStamp"] = lastFeedInfo["time"];
            }

            param["pageSize"] = POI_FEED_LIST_PAGE_SIZE;

            this.ShowProgressBar("正在加载数据...");
            WebApi.Instance.getPoiFeedList2(param, on_getPoiFeedList2);
        }

        /// <summary>
        /// Appends each returned feed both to the stored list and to listBoxFeed, in server order;
        /// missing feeds count as an empty page. txtNoresult follows the total count, not the count
        /// of this page.
        /// </summary>
        private void on_getPoiFeedList2(Dictionary<string, object> param)
        {
            this.CloseProgressBar();
            if (CheckLoadedData(param))
            {
                List<object> feedList = VAR("feedList") as List<object>;
                var feedListInfo = (param["data"] as Dictionary<string, object>)["feeds"] as List<object>;
                if (feedListInfo == null)
                {
                    feedListInfo = new List<object>();
                }
                foreach (var feedInfo in feedListInfo)
                {
                    feedList.Add(feedInfo);
                    this.listBoxFeed.AddChild(CreateElement("listBoxFeedTemplate", QKClassHelp.Create<Feed>(feedInfo as Dictionary<string, object>)));
                }

                if (feedList.Count == 0)
                {
                    txtNoresult.Visibility = Visibility.Visible;
                }
                else
                {
                    txtNoresult.Visibility = Visibility.Collapsed;
                }

                // Once hasNext is "0", listBoxFeed_BeginLoadData stops requesting pages.
                if (param["hasNext"].ToString() == "0") //没有更多数据
                {
                    VAR("feedList_no_next", "1");
                }
            }

            listBoxFeed.ClearBusyFlag();
        }

        /// <summary>
        /// Fetches the place details; the feed is requested only after this succeeds.
        /// </summary>
        private void GetPoi()
        {
            var param = new Dictionary<string, object>();
            param["poiID"] = GET("poiID");

            this.ShowProgressBar("正在加载数据...");
            WebApi.Instance.getPoi(param, on_getpoi);
        }

        private void on_getpoi(Dictionary<string, object> param)
        {
            this.CloseProgressBar();
            if (CheckLoadedData(param))
            {
                // The lord is moved out of the data into VAR("lord"), and the remaining data is
                // kept as PoiDetail for the check-in and map screens.
                VAR("lord", (param["data"] as Dictionary<string, object>)["lord"]);
                (param["data"] as Dictionary<string, object>).Remove("lord");
                VAR("PoiDetail", param["data"]);
                (param["data"] as Dictionary<string, object>)["poiID"] = GET("poiID");
                // The lord is stored before SetLord is called so the lord grid shows the fresh
                // value; only then does the first feed page load.
                this.SetLord();
                this.GetPoiFeedList();
            }
        }

        /// <summary>
        /// Shows hasLordGrid or noLordGrid. When a lord exists it binds the lord to lordGrid and
        /// records lordID; when the lord is the logged-in user, tapping the head image or nickname
        /// opens the main page at pg=2.
        /// </summary>
        private void SetLord()
        {
            var lordInfo = VAR("lord") as Dictionary<string, object>;
            Lord lord;
            if (lordInfo == null)
            {
                lord = new Lord { Vissible = false };
                hasLordGrid.Visibility = Visibility.Collapsed;
                noLordGrid.Visibility = Visibility.Visible;
            }
            else
            {
                lord = QKClassHelp.Create<Lord>(lordInfo);
                lord.Vissible = true;
                lordID = lord.userID.ToString();
                lordGrid.DataContext = lord;
                if (lord.userID.ToString() == (Utils.session("User") as Dictionary<string, object>)["userID"].ToString())
                {
                    ZALDATIA.NavigationService.SetNavigate(imgHead, new Uri("/page/Main/Index.xaml?pg=2&canBack=1", UriKind.Relative));
                    ZALDATIA.NavigationService.SetNavigate(txtNickName, new Uri("/page/Main/Index.xaml?pg=2&canBack=1", UriKind.Relative));
                }
                hasLordGrid.Visibility = Visibility.Visible;
                noLordGrid.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Checks four SESSION keys in turn, clearing each after reading so its dialog shows only
        /// once, and each branch reloads the page. The early returns in the record and photo
        /// branches also skip the checks that follow them.
        /// </summary>
        private void Index_Loaded(object sender, RoutedEventArgs e)
        {
            if (SESSION("CheckInSuccessData") != null)
            {
                var checkInSuccess = new CheckInSuccess();
                (SESSION("CheckInSuccessData") as Dictionary<string, object>)["poiName"] = currentPoi.poiName;
                checkInSuccess.ShowData(SESSION("CheckInSuccessData"), SESSION("User"));
                checkInSuccess.Open(() =>
                {
                    this.Reload();
                }
                );
                SESSION("CheckInSuccessData", null);
            }
            if (SESSION("WriteRecordSuccessData") != null)
            {
                var writeRecordSuccess = QKClassHelp.Create<WriteRecordSuccess>(SESSION("WriteRecordSuccessData"));
                SESSION("WriteRecordSuccessData", null);

                // An exp of "0" means the daily record experience cap was reached, so only that
                // message is shown.
                if (writeRecordSuccess.exp.ToString() == "0")
                {
                    MessageBox.Show("经验值+0，你已成功触顶今天的记录经验值上限。无偿奉献也光荣哦！", "记录成功！", MessageBoxButton.OK);
                    this.Reload();
                    return;
                }

                var lord = QKClassHelp.Create<Lord>(writeRecordSuccess.lord);
                // There are three cases: no lord; the lord is the current user; or another user is
                // lord. In the last case an expDiff of "0" means the user has tied the lord.
                if (lord == null)
                {
                    MessageBox.Show("经验值+" + writeRecordSuccess.exp + "，距离地主还差" + writeRecordSuccess.expDiff + "，继续加油吧", "记录成功！", MessageBoxButton.OK);
                }
                else if (lord.userID.ToString() == (SESSION("User") as Dictionary<string, object>)["userID"].ToString())
                {
                    // A lordID that is empty or different means the user has just become lord. For
                    // example, if lordID is "" and the result's lord is the user, the
                    // congratulation is shown.
                    if (lordID == string.Empty || lordID != lord.userID.ToString())
                    {
                        MessageBox.Show("经验值+" + writeRecordSuccess.exp + "，恭喜您成为该地地主，继续加油吧", "记录成功！", MessageBoxButton.OK);
                    }
                    else
                    {
                        MessageBox.Show("经验值+" + writeRecordSuccess.exp + "，继续加油吧", "记录成功！", MessageBoxButton.OK);
                    }
                }
                else
                {
                    if (writeRecordSuccess.expDiff.ToString() == "0")
                    {
                        MessageBox.Show("经验值+" + writeRecordSuccess.exp + "，你的经验值已赶上地主" + lord.nickName + "，快加油超过他吧！", "记录成功！", MessageBoxButton.OK);
                    }
                    else
                    {
                        MessageBox.Show("经验值+" + writeRecordSuccess.exp + "，距离地主" + lord.nickName + "还差" + writeRecordSuccess.expDiff + "点，继续加油吧", "记录成功！", MessageBoxButton.OK);
                    }
                }
                this.Reload();
            }
            // Same decision steps as the record branch, with photo-specific messages.
            if (SESSION("UploadPhotoSuccessData") != null)
            {
                var uploadPhotoSuccess = QKClassHelp.Create<UploadPhotoSuccess>(SESSION("UploadPhotoSuccessData"));
                SESSION("UploadPhotoSuccessData", null);

                if (uploadPhotoSuccess.exp.ToString() == "0")
                {
                    MessageBox.Show("经验值+0，你已成功触顶今天的照片经验值上限。无偿奉献也光荣哦！", "上传成功！", MessageBoxButton.OK);
                    this.Reload();
                    return;
                }

                var lord = QKClassHelp.Create<Lord>(uploadPhotoSuccess.lord);
                if (lord == null)
                {
                    MessageBox.Show("经验值+" + uploadPhotoSuccess.exp + "点，距离地主还差" + uploadPhotoSuccess.expDiff + "点，继续加油吧", "上传成功！", MessageBoxButton.OK);
                }
                else if (lord.userID.ToString() == (SESSION("User") as Dictionary<string, object>)["userID"].ToString())
                {
                    if (lordID == string.Empty || lordID != lord.userID.ToString())
                    {
                        MessageBox.Show("经验值+" + uploadPhotoSuccess.exp + "，恭喜您成为该地地主,继续加油吧", "上传成功！", MessageBoxButton.OK);
                    }
                    else
                    {
                        MessageBox.Show("经验值+" + uploadPhotoSuccess.exp + "，地主大人,请继续加油，保住你的地盘！", "上传成功！", MessageBoxButton.OK);
                    }
                }
                else
                {
                    if (uploadPhotoSuccess.expDiff.ToString() == "0")
                    {
                        MessageBox.Show("经验值+" + uploadPhotoSuccess.exp + "，你的经验值已赶上地主" + lord.nickName + "，快加油超过他吧！", "上传成功！", MessageBoxButton.OK);
                    }
                    else
                    {
                        MessageBox.Show("经验值+" + uploadPhotoSuccess.exp + "，距离地主" + lord.nickName + "还差" + uploadPhotoSuccess.expDiff + "点，继续加油吧", "上传成功！", MessageBoxButton.OK);
                    }
                }

                this.Reload();
            }

            // Develop results only report the experience gained and always congratulate the user
            // on becoming lord.
            if (SESSION("DevelopeSuccessData") != null)
            {
                MessageBox.Show("经验值+" + (SESSION("DevelopeSuccessData") as Dictionary<string, object>)["exp"] + "点，恭喜你成为本地地主，继续加油吧！","恭喜你，开荒成功！",MessageBoxButton.OK);
                SESSION("DevelopeSuccessData", null);
                this.Reload();
            }
        }

        //刷新
        private void btnRefresh_Click(object sender, EventArgs e)
        {
            // Reload is the same call the result dialogs use to refresh the page.
            this.Reload();
        }

        //签到
        private void btnRegistration_Click(object sender, RoutedEventArgs e)
        {
            // Check-in needs the details stored by on_getpoi, which are passed along as the
            // navigation Param.
            if (VAR("PoiDetail") != null)
            {
                NavigateTo(new NavigateUri() { Uri = new Uri("/page/Main/Place/CheckIn.xaml?poiID=" + GET("poiID"), UriKind.Relative), Param = VAR("PoiDetail") });
            }
        }

        //记录
        private void btnWrittenRecord_Click(object sender, EventArgs e)
        {
            if (currentPoi != null)
            {
                // The place name is escaped so characters such as spaces or & cannot break the
                // query string.
                NavigateTo("/page/Main/Place/WriteRecord.xaml?poiID=" + GET("poiID") + "&poiName=" + Uri.EscapeDataString(Convert.ToString(currentPoi.poiName)));
            }
        }

        //上传照片
        private void btnUploadPhoto_Click(object sender, EventArgs e)
        {
            if (currentPoi != null)
            {
                NavigateTo("/page/Main/Place/WritePhotoDescription.xaml?poiID=" + GET("poiID") + "&poiName=" + Uri.EscapeDataString(Convert.ToString(currentPoi.poiName)));
            }
        }

        //控制大图
        private void imgFeed_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Navigation is blocked while the large photo window is open and allowed again in its
            // close callback. The image's Tag holds the photo URL.
            ZALDATIA.NavigationService.CanNavigate = false;
            var imgFeed = (sender as Image);
            var browserBigPhotoChildWindow = new Pages.Main.Concern.BrowserBigPhotoChildWindow { Url = imgFeed.Tag as string };
            browserBigPhotoChildWindow.Open(() => { ZALDATIA.NavigationService.CanNavigate = true; });
        }

        /// <summary>
        /// Clearing the selection at once means no item stays selected and the same item can be
        /// tapped again.
        /// </summary>
        private void listBoxCheckIn_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listBox = (sender as ListBox);
            if (listBox.SelectedItem != null)
            {
                listBox.SelectedItem = null;
            }
        }

        //加载老数据
        private void listBoxFeed_BeginLoadData(object sender, EventArgs e)
        {
            // Pages are requested only until on_getPoiFeedList2 has marked that no more exist.
            if (VAR("feedList_no_next") as string != "1")
            {
                this.GetPoiFeedList();
            }
        }

        private void listBoxCheckIn_BeginLoadData(object sender, EventArgs e)
        {

        }

        private void btnMap_Click(object sender, EventArgs e)
        {
            // The map opens only after the place details have been loaded.
            if (VAR("PoiDetail") != null)
            {
                NavigateTo(new NavigateUri() { Uri = new Uri("/page/Main/Place/POIMap.xaml", UriKind.RelativeOrAbsolute), Param=VAR("PoiDetail")});
            }
        }

        /// <summary>
        /// Writes the nickname, then a grey action label chosen by the feed type; type 11 is
        /// labelled like 1, and types without a branch show only the nickname.
        /// </summary>
        private void txtNickName_Loaded(object sender, RoutedEventArgs e)
        {
            var txt = (sender as TextBlock);
            var feed = txt.DataContext as Feed;
            txt.Inlines.Clear();
            txt.Inlines.Add(new Run
            {
                Text = feed.nickName as string
            });

            if (feed.type.ToString()=="4")
            {
                txt.Inlines.Add(new Run
                {
                    Text = " 签到",
                    Foreground = new SolidColorBrush(Colors.Gray)
                });
            }
            else if (feed.type.ToString()=="19")
            {
                txt.Inlines.Add(new Run
                {
                    Text = " 开荒",
                    Foreground = new SolidColorBrush(Colors.Gray)
                });
            }
            else if ( feed.type.ToString() == "1"||feed.type.ToString() == "11")
            {
                txt.Inlines.Add(new Run
                {
                    Text = " 记录",
                    Foreground = new SolidColorBrush(Colors.Gray)
                });
            }
            else if (feed.type.ToString() == "18")
            {
                txt.Inlines.Add(new Run
                {
                    Text = " 成为地主",
                    Foreground = new SolidColorBrush(Colors.Gray)
                });
            }
        }
    }
}
