/*
 * Drives a three-tab main page: tab 0 lists nearby places once network, location permission and a
 * position fix are available; tab 1 pages through a feed list; tab 2 shows the user's profile and
 * unread message count. OnPageLoad routes each tab and load status to a first-load, reactive-load
 * or back-load handler. First loads call WebApi, and the callbacks store the raw response
 * dictionaries in page variables through VAR. The reload_data methods later rebuild the UI from
 * those stored values without a new request. The nested model classes wrap those dictionaries and
 * turn several raw values into display text or image paths for binding.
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
using System.ComponentModel;
using ZALDATIA.Pages.Main.Concern;
using Microsoft.Phone.Shell;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Device.Location;
using System.Windows.Navigation;
using System.Net.NetworkInformation;
namespace ZALDATIA.Pages.Main {
    public partial class Index : BasePage {

        /// <summary>
        /// Starts true and turns false once the privacy dialog closes. While false, the location
        /// question on tab 0 is skipped and the open-GPS panel is shown instead.
        /// </summary>
        bool canShowMsg = true;
        /// <summary>
        /// index_0_first_load returns at once while this is false. Index_Loaded sets it just before
        /// calling Reload, so nearby data waits for the privacy step.
        /// </summary>
        bool isLoad;
        #region 
        /// <summary>
        /// Opened from Index_Loaded only when the cookie keyed by the user id reads "1".
        /// </summary>
        ZALDATIA.page.AboutAndSetting.PrivacyDetail privacydetail = new ZALDATIA.page.AboutAndSetting.PrivacyDetail();
        /// <summary>
        /// Wraps one place dictionary. Several getters return formatted text or resource paths
        /// rather than the stored value, so reading them back never gives the raw input.
        /// </summary>
        public class Poi : QKBaseClass {
            public object poiID { get; set; }
            private object _typeId;
            /// <summary>
            /// Builds a per-type icon path from the stored id; for example, a stored 3 reads back
            /// as ".../poitype_3.png".
            /// </summary>
            public object typeID {
                get {
                    return string.Format("/ZALDATIA;component/resource/poitype_{0}.png", _typeId);
                }
                set {
                    _typeId = value;
                }

            }
            public object poiName { get; set; }
            public object address { get; set; }
            private object _checkInCount;
            /// <summary>
            /// Reads back as display text wrapping the stored count; for example, a stored 12 gives
            /// " 12" followed by the visitor suffix.
            /// </summary>
            public object checkInCount {
                get {
                    return string.Format(" {0}人来过", _checkInCount);
                }
                set {
                    _checkInCount = value;
                }
            }
            private object _distance;
            /// <summary>
            /// Reads back as distance text with the stored value in the middle; a stored 350 gives
            /// the prefix, then 350, then the metres unit.
            /// </summary>
            public object distance {
                get {
                    return string.Format("距离{0}米", _distance);
                }
                set {
                    _distance = value;
                }
            }
            public object isUsual { get; set; }
            private object _actType;
            /// <summary>
            /// Only the string values "1", "2" and "3" map to an image name. Any other value,
            /// including a non-string number, leaves the name empty and yields ".../resource/.png".
            /// </summary>
            public object actType {
                get {
                    string image = string.Empty;
                    if (_actType is string) {
                        switch (_actType as string) {
                            case "1":
                                image = "hot";
                                break;
                            case "2":
                                image = "money";
                                break;
                            case "3":
                                image = "gift";
                                break;
                        }

                    }
                    return string.Format("/ZALDATIA;component/resource/{0}.png", image);

                }
                set {
                    _actType = value;
                }

            }



        }


        /// <summary>
        /// Wraps one feed dictionary from the feed list response. Fields keep the raw objects, and
        /// poiComplex_Loaded reads type, nickName, poiName, descs and msg to build the heading.
        /// </summary>
        public class Feed : ZALDATIA.QKBaseClass {
            public object feedID { get; set; }
            public object time { get; set; }
            public object msg { get; set; }
            public object type { get; set; }
            public object icon35 { get; set; }
            public object nickName { get; set; }
            public object userID { get; set; }
            public object minPicUrls { get; set; }
            public object descs { get; set; }
            public object maxPicUrls { get; set; }
            public object flag { get; set; }
            public object poiID { get; set; }
            public object poiName { get; set; }
            public object cmtCount { get; set; }
            public object source { get; set; }

            PicUrlGroup picUrlGroup;
            /// <summary>
            /// Built on the first read where minPicUrls is a list, then cached for later reads. It
            /// holds the first entry of each list, so an empty list gives a null URL; while
            /// minPicUrls is not a list it returns null.
            /// </summary>
            public PicUrlGroup PicUrlGroup {
                get {
                    if ((minPicUrls is List<object>) && picUrlGroup == null) {
                        picUrlGroup = new PicUrlGroup();
                        picUrlGroup.minPicUrl = (minPicUrls as List<object>).FirstOrDefault();
                        picUrlGroup.maxPicUrl = (maxPicUrls as List<object>).FirstOrDefault();
                    }
                    return picUrlGroup;
                }
            }
        }


        public class PicUrlGroup {
            public object minPicUrl { get; set; }
            public object maxPicUrl { get; set; }
        }

        public class UserInfo : QKBaseClass {
            public object userID { get; set; }
            public object icon100 { get; set; }
            public object nickName { get; set; }
            public object sex { get; set; }

            /// <summary>
            /// Only a sex value of "0" maps to the first label; every other value maps to the
            /// second.
            /// </summary>
            public string sexName {
                get {
                    if (sex.ToString() == "0")
                        return "女";
                    else
                        return "男";
                }
            }
            public object lastCheckIn { get; set; }
            /// <summary>
            /// Wraps the raw lastCheckIn value in a new object on every read; nothing is cached.
            /// </summary>
            public LastCheckIn LastCheckIn {
                get {
                    return QKClassHelp.Create<LastCheckIn>(lastCheckIn);
                }
            }
            public object ownPoiCount { get; set; }
            public object stampCount { get; set; }
            public object attenCount { get; set; }
            public object fansCount { get; set; }
            public object poiName { get; set; }
            public object fansNew { get; set; }
            public object msgNew { get; set; }
            public object cmtNew { get; set; }
        }

        public class LastCheckIn : QKBaseClass {
            public object poiID { get; set; }
            public object poiName { get; set; }
        }
        #endregion
        /// <summary>
        /// The two app bar buttons are created here but not shown. OnPageLoad chooses which of them
        /// each tab displays.
        /// </summary>
        public Index() {
            InitializeComponent();
            AddDefaultMenuItem();
            SetAutoSaveControlList(pivot);
            btnRefresh = new ApplicationBarIconButton() { Text = "刷新" };
            btnRefresh.IconUri = new Uri("/resource/appbar.refresh.rest.png", UriKind.Relative);
            btnRefresh.Click += new EventHandler(btnRefresh_Click);

            btnSearch = new ApplicationBarIconButton() { Text = "搜索" };
            btnSearch.IconUri = new Uri("/resource/appbar.feature.search.rest.png", UriKind.Relative);
            btnSearch.Click += new EventHandler(btnSearch_Click);
            this.Loaded += new RoutedEventHandler(Index_Loaded);
        }

        /// <summary>
        /// A cookie keyed by the user id decides whether the privacy dialog comes first. The cookie
        /// is reset to "0" before the dialog opens, so it appears only once per user. The data load
        /// then runs from the dialog's close callback. There, canShowMsg is cleared after Reload,
        /// but the location question waits one second on a timer, so by then it is already
        /// suppressed.
        /// </summary>
        void Index_Loaded(object sender, RoutedEventArgs e) {
            string userID = (Utils.session("User") as Dictionary<string, object>)["userID"] as string;
            if (COOKIE(userID) == "1") {
                COOKIE(userID, "0");
                privacydetail.Open(new Action(() => {
                    isLoad = true;
                    Reload();
                    canShowMsg = false;
                }));
            }
            else {
                isLoad = true;
                Reload();
            }

            // A session flag set elsewhere after a photo upload. It is cleared after the message
            // and reload, so the notice appears only once.
            if (SESSION("UploadUserIconSuccess") != null) {
                MessageBox.Show("上传头像成功");
                Reload();
                SESSION("UploadUserIconSuccess", null);
            }
        }

        /// <summary>
        /// With no photo window open and no "canBack" value, back exits the app and cancels the
        /// default handling. While a photo window is open, the press passes to the base class
        /// unchanged.
        /// </summary>
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e) {
            if (!childWindowIsOpen) {
                if (GET("canBack") == null) {
                    Utils.Exit();
                    e.Cancel = true;
                }
                 
             
            }
            base.OnBackKeyPress(e);
        }

        /// <summary>
        /// index is the pivot tab and status is the kind of load. Tab 0 shows refresh and search;
        /// tabs 1 and 2 show refresh only. Any unknown status ends in Utils.app_die.
        /// </summary>
        protected override void OnPageLoad(int status, int index) {
            if (index == 0) {
                if (status == STATUS_FIRST_LOAD) {
                    //首次浏览页面时调用：加载数据
                    SetApplicationBarButtons(btnRefresh, btnSearch);
                    index_0_first_load();
                }
                else if (status == STATUS_REACTIVE_LOAD) {
                    //Tab项内跳转回来时调用：重新加载数据
                    index_0_reactive_load();
                }
                else if (status == STATUS_BACK_LOAD) {
                    //通过导航后退按钮返回时调用：重建界面
                    SetApplicationBarButtons(btnRefresh, btnSearch);
                    index_0_back_load();
                }
                else {
                    Utils.app_die();
                }
            }
            else if (index == 1) {
                if (status == STATUS_FIRST_LOAD) {
                    //首次浏览页面时调用：加载数据
                    SetApplicationBarButtons(btnRefresh);
                    index_1_first_load();
                }
                else if (status == STATUS_REACTIVE_LOAD) {
                    //Tab项内跳转回来时调用：重新加载数据
                    index_1_reactive_load();
                }
                else if (status == STATUS_BACK_LOAD) {
                    SetApplicationBarButtons(btnRefresh);
                    index_1_back_load();
                    //通过导航后退按钮返回时调用：重建界面
                }
                else {
                    Utils.app_die();
                }
            }
            else if (index == 2) {
                if (status == STATUS_FIRST_LOAD) {
                    //首次浏览页面时调用：加载数据
                    SetApplicationBarButtons(btnRefresh);
                    index_2_first_load();
                }
                else if (status == STATUS_REACTIVE_LOAD) {
                    //Tab项内跳转回来时调用：重新加载数据
                    index_2_reactive_load();
                }
                else if (status == STATUS_BACK_LOAD) {
                    SetApplicationBarButtons(btnRefresh);
                }
                else {
                    Utils.app_die();
                }
            }

        }

        /// <summary>
        /// Clearing the stored UserInfo first means index_2_reload_data draws nothing. The profile
        /// then comes only from the getUser response, requested with the user id held in the
        /// session.
        /// </summary>
        private void index_2_first_load() {
            //重新获取数据
            VAR("UserInfo", null);
            index_2_reload_data();
            Dictionary<string, object> param = new Dictionary<string, object>();
            param["userID"] = (Utils.session("User") as Dictionary<string, object>)["userID"];
            ShowProgressBar("正在加载用户信息...");
            //重新获取用户信息
            gridUser.Visibility = Visibility.Visible;
            WebApi.Instance.getUser(param, on_getUser);
        }

        private void index_2_reactive_load() {
            index_2_reload_data();
        }

        /// <summary>
        /// Redraws the profile from the dictionary stored by on_getUser; it makes no request and
        /// does nothing if nothing is stored.
        /// </summary>
        void index_2_reload_data() {
            Dictionary<string, object> userInfoData = VAR("UserInfo") as Dictionary<string, object>;
            if (userInfoData != null) {
                userInfo = QKClassHelp.Create<UserInfo>(userInfoData);
                SetUserInfo();
            }
        }

        /// <summary>
        /// Stores the profile both as a page variable, for reactive reloads, and as the session
        /// "User". Later reads of the session user id therefore use this newer dictionary.
        /// </summary>
        void on_getUser(Dictionary<string, object> param) {
            CloseProgressBar();
            if (CheckLoadedData(param)) {
                Dictionary<string, object> data = param["data"] as Dictionary<string, object>;
                if (data != null) {
                    VAR("UserInfo", data);
                    SESSION("User", data);
                    userInfo = QKClassHelp.Create<UserInfo>(data);
                    SetUserInfo();

                }
            }
        }

        /// <summary>
        /// Rebuilds the message entry each time, so it never keeps an old count. The unread total
        /// is msgNew plus cmtNew, parsed from strings. For example, "2" and "3" give 5, shown as a
        /// count in orange; a total of 0 shows the plain label in blue.
        /// </summary>
        private void SetUserInfo() {
            stackPanelMsg.Children.Clear();
            stackPanelMsg.Children.Add(
                new Image() {
                    Source = CommonHelp.CreateIamgeSourceByUrl(new Uri("/ZALDATIA;component/resource/msg.png", UriKind.Relative)),
                    Margin = new Thickness(0, 0, 0, -5)
                }
                );
            TextBlock tbUnReadMassageNum = new TextBlock() {
                Margin = new Thickness(10, 0, 0, -5)
            };
            int unReadNum = int.Parse(userInfo.msgNew as string) + int.Parse(userInfo.cmtNew as string);
            if (unReadNum > 0) {
                tbUnReadMassageNum.Inlines.Add(
                    new Run() {
                        Text = string.Format("{0}条消息", unReadNum),
                        Foreground = new SolidColorBrush(Color.FromArgb(255, 0xff, 0x66, 0x00)),
                        FontSize = 25
                    });
            }
            else {
                tbUnReadMassageNum.Inlines.Add(
                    new Run() {
                        Text = "消息",
                        Foreground = new SolidColorBrush(Color.FromArgb(255, 0x40, 0xbd, 0xfe)),
                        FontSize = 25
                    }
                 );
            }
            stackPanelMsg.Children.Add(tbUnReadMassageNum);

            // gridUser's bindings read from this model, so it must be set after userInfo is
            // replaced.
            this.gridUser.DataContext = userInfo;
        }

        /// <summary>
        /// Null until the first profile response or stored reload. The tap handlers that build
        /// profile URLs check it first.
        /// </summary>
        UserInfo userInfo;

        #region 关注
        /// <summary>
        /// Keeps only the panel's first child, the header, and hides the pinned slot. It then
        /// resets the paging state: the end-of-list flag is cleared, stored feeds are removed and
        /// the page is 0. reload_data therefore adds nothing, and GetAttenFeedList requests page 0.
        /// </summary>
        private void index_1_first_load() {
            UIElement header = stackPanelConcern.Children.First();
            this.stackPanelConcern.Children.Clear();
            this.stackPanelConcern.Children.Add(header);

            topFeed.Visibility = Visibility.Collapsed;
            scrollConcern.ScrollToVerticalOffset(0);

            //重置参数
            VAR("AttenFeedList_no_next", null);
            VAR("feeds", null);
            VAR("feeds_pagenum", 0);

            index_1_reload_data();

            GetAttenFeedList();


        }

        private void index_1_reactive_load() {
            index_1_reload_data();
        }

        private void index_1_back_load() {

        }

        /// <summary>
        /// The busy flag set here is cleared in on_getAttenFeedList whether or not the response
        /// passes CheckLoadedData.
        /// </summary>
        private void GetAttenFeedList() {
            stackPanelConcern.SetBusyFlag();

            Dictionary<string, object> param = new Dictionary<string, object>();

            var feeds = VAR("feeds") as List<object>;
            if (feeds == null) {
                feeds = new List<object>();
                VAR("feeds", feeds);
            }

            // The stored page number is sent and the stored value moves one ahead before the
            // request goes out. For example, 0 is sent and 1 is stored, so the next call asks for
            // page 1 even if this request fails.
            int pagenum = int.Parse(VAR("feeds_pagenum").ToString());

            param["page"] = pagenum;
            VAR("feeds_pagenum", ++pagenum);

            // The cursor is the id and time of the last stored feed; with nothing stored, both
            // start at 0.
            if (feeds.Count == 0) {
                param["startID"] = 0;
                param["timeStamp"] = 0;
            }
            else {
                Dictionary<string, object> lastFeed = feeds.Last() as Dictionary<string, object>;
                param["startID"] = lastFeed["feedID"];
                param["timeStamp"] = lastFeed["time"];
            }
            param["pageSize"] = 20;

            ShowProgressBar("正在加载数据...");
            WebApi.Instance.getAttenFeedList(param, on_getAttenFeedList);
        }

        /// <summary>
        /// Every received feed, pinned ones included, is appended to the stored list, so
        /// index_1_reload_data can redraw the same set. A feed with top "1" replaces whatever sits
        /// in the pinned slot, so with several such feeds the last one wins.
        /// </summary>
        void on_getAttenFeedList(Dictionary<string, object> param) {
            CloseProgressBar();
            if (CheckLoadedData(param)) {
                var feeds = VAR("feeds") as List<object>;
                var data = param["data"] as Dictionary<string, object>;
                List<object> feedList = data["feeds"] as List<object>;
                if (feedList == null)
                    feedList = new List<object>();
                foreach (Dictionary<string, object> feed in feedList) {
                    feeds.Add(feed);
                    if (feed.ContainsKey("top")&&feed["top"].ToString()=="1") {
                        topFeed.DataContext = QKClassHelp.Create<Feed>(feed);
                        topFeed.Visibility = Visibility.Visible;
                    }
                    else {
                        stackPanelConcern.AddChild(
                            CreateElement(
                            "concernTemplate",
                            QKClassHelp.Create<Feed>(feed)));
                    }
                }

                // A hasNext of "0" sets the flag that stops stackPanelConcern_LoadData from
                // requesting more pages.
                if (param["hasNext"].ToString() == "0") {
                    VAR("AttenFeedList_no_next", "1");
                }
            }
            stackPanelConcern.ClearBusyFlag();
        }

        /// <summary>
        /// Redraws from the stored raw feeds in stored order and adds to the panel as it stands; it
        /// makes no request.
        /// </summary>
        private void index_1_reload_data() {

            var feeds = VAR("feeds") as List<object>;
            if (feeds != null) {
                foreach (Dictionary<string, object> feed in feeds) {
                    // As on the first load, only a "top" value of "1" sends a feed to the pinned slot.
                    if (!(feed.ContainsKey("top") && feed["top"].ToString() == "1"))
                    {
                        stackPanelConcern.AddChild(
                            CreateElement(
                            "concernTemplate",
                            QKClassHelp.Create<Feed>(feed)));
                    }else{
                        topFeed.DataContext = QKClassHelp.Create<Feed>(feed);
                        topFeed.Visibility = Visibility.Visible;
                    }
                }
            }
        }
        #endregion

        #region 附近
        /// <summary>
        /// Has three outcomes. With no network, the configured UnConnect error text appears after a
        /// one-second delay. Without location permission, a message appears and the system-GPS hint
        /// is shown. Otherwise, an IsOpenLocation cookie of "False" means the user has not agreed
        /// yet and is asked once per page, while any other cookie value starts GetData directly.
        /// </summary>
        private void index_0_first_load() {
            if (!isLoad)
                return;
            this.stackPanel.Children.Clear();
            CloseAll();
            if (!NetworkInterface.GetIsNetworkAvailable()) {
                // A one-shot timer that stops itself after its first tick; the message reads its
                // text from the api_err_msg table in SystemConfig.
                DispatcherTimer networktimer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(1) };
                networktimer.Tick += (s, e) => {
                    var msgs = (Dictionary<string, object>)SystemConfig.getData()["api_err_msg"];
                    var msg = msgs[((int)ENUM_NETWORK_ERR.UnConnect).ToString()] as string;
                    MessageBox.Show(msg);
                    networktimer.Stop();

                };
                networktimer.Start();
                VAR("hasOpen", "1");
            }
            else {
                if (!SystemCore.Instance.LocationPermission) {
                    //gps权限
                    MessageBox.Show("切客需要使用手机定位功能，请在系统设置中开启手机的定位功能！");
                    txtOPenGPSSystem.Visibility = System.Windows.Visibility.Visible;
                    VAR("hasOpen", "1");
                }
                else {
                    //判断是否第一次
                    if (COOKIE("IsOpenLocation") == "False") {
                        //只询问第一次
                        if (VAR("hasOpen") == null) {

                            //声明一个计时器
                            DispatcherTimer timer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(1) };
                            // If canShowMsg is false, the && short-circuits, no dialog appears and
                            // the open-GPS panel is shown. Pressing OK stores "True" in the
                            // cookie, so later first loads go straight to GetData.
                            timer.Tick += (s, e) => {
                                if (canShowMsg && MessageBox.Show("切客需要知道你的位置，是否允许打开定位服务？", "确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK) {
                                    VAR("hasOpen", "1");
                                    COOKIE("IsOpenLocation", "True");
                                    //开始获取数据
                                    GetData();
                                }
                                else {
                                    VAR("hasOpen", "1");
                                    stackPanelOpenGPS.Visibility = System.Windows.Visibility.Visible;
                                }

                                timer.Stop();
                            };
                            timer.Start();
                        }
                        else {
                            stackPanelOpenGPS.Visibility = System.Windows.Visibility.Visible;
                        }
                    }
                    else {
                        VAR("hasOpen", "1");
                        GetData();
                    }
                }
            }
        }

        /// <summary>
        /// With a position already available, the nearby request starts at once. Otherwise a
        /// one-second poll in timer_Tick waits for a fix, gives up after 30 ticks and keeps the
        /// progress bar up meanwhile.
        /// </summary>
        private void GetData() {
            //先判断当前是否有定位信息
            if (!SystemCore.Instance.position().IsNaN) {
                GetNearPoiList();
                CloseAll();
            }
            else {
                //每秒获取一次定位，30秒后超时,出提示"未获取到定位信息"
                // A wait still running (refresh pressed again) is stopped before its field is replaced.
                if (this.timer != null)
                    this.timer.Stop();
                this.timer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(1) };
                this.timecount = 0;
                timer_pagecount = Utils.get_page_counter();
                //开启等待界面
                ShowProgressBar("正在获取位置信息...");
                this.timer.Tick += new EventHandler(timer_Tick);
                this.timer.Start();

            }
        }
        /// <summary>
        /// Hides both location hints; called before a new attempt and once a position is available.
        /// </summary>
        private void CloseAll() {
            txtOPenGPSSystem.Visibility = System.Windows.Visibility.Collapsed;
            stackPanelOpenGPS.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void index_0_reactive_load() {
            index_0_reload_data();
        }

        /// <summary>
        /// Draws one item per stored place and shows the no-result text only for an empty stored
        /// list. With nothing stored, the panel and text are left as they are.
        /// </summary>
        void index_0_reload_data() {
            //重新加载最近访问地点
            var pois = VAR("around_pois") as List<object>;
            if (pois != null) {
                var nearbyPois = pois.Select(c => QKClassHelp.Create<Poi>(c as Dictionary<string, object>));
                foreach (var poi in nearbyPois) {
                    CreatePoiItem(poi);
                }

                if (pois.Count == 0) {
                    txtCheckInNoresult.Visibility = System.Windows.Visibility.Visible;
                }
                else {
                    txtCheckInNoresult.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        private void index_0_back_load() {
        }

        /// <summary>
        /// Sends a fixed request: typeID 0, dist 1 and count 20, passed to the API as given.
        /// </summary>
        private void GetNearPoiList() {
            var param = new Dictionary<string, object>();
            param["typeID"] = 0;
            param["dist"] = 1;
            param["count"] = 20;

            ShowProgressBar("正在获取数据...");
            WebApi.Instance.getNearPoiList(param, on_getNearPoiList);
        }

        /// <summary>
        /// Stores both the place list and the location, then draws through index_0_reload_data. A
        /// pois value that is not a list is stored but draws nothing.
        /// </summary>
        void on_getNearPoiList(Dictionary<string, object> param) {
            CloseProgressBar();
            if (CheckLoadedData(param)) {
                Dictionary<string, object> data = param["data"] as Dictionary<string, object>;
                VAR("around_pois", data["pois"]);
                VAR("around_loc", data["loc"]);
                index_0_reload_data();


            }
        }
        /// <summary>
        /// Each tick counts one second. When a position appears, the timer stops, the field is
        /// cleared and the request goes out. At the 30th tick with no fix, it stops, closes the
        /// progress bar and shows a two-second notice.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e) {
            timecount++;
            if (!SystemCore.Instance.position().IsNaN) {
                timer.Stop();
                timer = null;
                GetNearPoiList();
            }
            else {
                if (timecount >= 30) {
                    timer.Stop();
                    timer = null;
                    CloseProgressBar();
                    ShowState("暂时无法获取位置信息");

                }
            }
        }
        /// <summary>
        /// Each call opens the popup and starts its own two-second timer, which stops itself and
        /// closes the popup.
        /// </summary>
        private void ShowState(string strState) {
            txtState.Text = strState;
            DispatcherTimer timerClose = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(2) };
            timerClose.Tick += (s, e) => {
                var t = s as DispatcherTimer;
                t.Stop();
                this.popupState.IsOpen = false;
            };
            this.popupState.IsOpen = true;
            timerClose.Start();
        }
        #endregion

        void btnSearch_Click(object sender, EventArgs e) {
            NavigateTo("/page/Main/Search.xaml");
        }

        void btnDeveloping_Click(object sender, EventArgs e) {
            NavigateTo("/page/Main/Developing.xaml");
        }

        /// <summary>
        /// Clearing the selection lets the same place be tapped again. The resulting second
        /// SelectionChanged call has a null item and is ignored by the check.
        /// </summary>
        void listBoxAround_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            ListBox listBox = sender as ListBox;
            if (listBox.SelectedItem != null) {
                var poi = listBox.SelectedItem as Poi;
                listBox.SelectedItem = null;
                NavigateTo(new NavigateUri() { Uri = new Uri("/page/Main/Place/Index.xaml?poiID=" + poi.poiID, UriKind.Relative), Param = poi.OriginalData });
            }
        }
        private void btnRefresh_Click(object sender, EventArgs e) {
            Reload();
        }
        /// <summary>
        /// True while the photo window is open; OnBackKeyPress then skips the exit so the back
        /// press reaches the base class.
        /// </summary>
        bool childWindowIsOpen = false;
        /// <summary>
        /// Navigation stays disabled until the photo window's close callback runs. The image URL
        /// comes from the tapped Image's Tag.
        /// </summary>
        private void imgFeed_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            childWindowIsOpen = true;
            ZALDATIA.NavigationService.CanNavigate = false;
            Image imgImg = sender as Image;
            BrowserBigPhotoChildWindow openImgCWindow = new BrowserBigPhotoChildWindow();
            openImgCWindow.Url = imgImg.Tag as string;
            openImgCWindow.Open(()=>{
                childWindowIsOpen = false;
                ZALDATIA.NavigationService.CanNavigate = true;
            });
        }

        /// <summary>
        /// The tapped panel's Tag chooses the profile sub-page through the pg parameter; nothing
        /// happens before userInfo is loaded.
        /// </summary>
        private void StackPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            var panel = sender as Panel;
            if (userInfo != null) {
                NavigateTo("/page/Main/My/Index.xaml?pg=" + (panel.Tag as string) + "&userName=" + userInfo.nickName
                    + "&userID=" + userInfo.userID);
            }
        }

        /// <summary>
        /// Created in the constructor and reused; OnPageLoad passes the ones each tab shows.
        /// </summary>
        ApplicationBarIconButton btnSearch;
        ApplicationBarIconButton btnRefresh;

        /// <summary>
        /// Loads the "template" resource as a Canvas and binds the place to it. It attaches the raw
        /// dictionary and the place page URI through NavigationService, so tapping the item opens
        /// the same page as listBoxAround_SelectionChanged.
        /// </summary>
        void CreatePoiItem(Poi poi) {
            DataTemplate template = this.Resources["template"] as DataTemplate;
            var element = template.LoadContent() as Canvas;
            element.DataContext = poi;
            ZALDATIA.NavigationService.SetParam(element, poi.OriginalData);
            ZALDATIA.NavigationService.SetNavigate(element, new Uri("/page/Main/Place/Index.xaml?poiID=" + poi.poiID, UriKind.Relative));

            stackPanel.AddChild(element);
        }

        private void stackPanelMsg_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            if (userInfo != null) {
                NavigateTo("/page/Main/My/MessagePage.xaml?userName=" + userInfo.nickName
                    + "&userID=" + userInfo.userID);
            }
        }

        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            NavigateTo("/page/Main/My/ChangeHeadPhoto.xaml");
        }

        /// <summary>
        /// Raised by the feed panel to ask for more rows; it fetches the next page unless the
        /// end-of-list flag holds "1".
        /// </summary>
        private void stackPanelConcern_LoadData(object sender, EventArgs e) {
            var no_next = VAR("AttenFeedList_no_next");
            if (no_next == null || no_next as string != "1") {
                GetAttenFeedList();
            }
        }

        int timer_pagecount;
        /// <summary>
        /// The one position-poll timer shared by GetData and timer_Tick; null before the first poll
        /// and after a poll ends.
        /// </summary>
        DispatcherTimer timer;
        /// <summary>
        /// Ticks counted since GetData started the current poll; timer_Tick stops at 30.
        /// </summary>
        int timecount;

        /// <summary>
        /// Builds the feed heading from the feed type and clears old inlines first, since Loaded
        /// can fire again for the same element. Types "4", "18" and "19" place the place name
        /// between fixed words, and any other type uses name "@" place.
        /// </summary>
        private void poiComplex_Loaded(object sender, RoutedEventArgs e) {
            var tb = sender as TextBlock;
            var model = tb.DataContext as Feed;
            if (model == null)
                return;

            tb.Inlines.Clear();
            if (model.type.ToString() == "4") {
                StringExtention.StringCut(tb,
                new string[4] { model.nickName.ToString(), "@", model.poiName.ToString(), "签到" });
            }
            else if (model.type.ToString() == "18") {
                StringExtention.StringCut(tb,
                new string[4] { model.nickName.ToString(), "成为", model.poiName.ToString(), "地主" });
            }
            else if (model.type.ToString() == "19") {
                StringExtention.StringCut(tb,
                new string[3] { model.nickName.ToString(), "开荒", model.poiName.ToString() });

            }
            else if (model.type.ToString() == "17") {
                // Type 17 has no place. The sibling txtMsg shows the first descs entry, then the
                // fixed text and msg. For example, descs ["X"] and msg 5 give "X", then the text,
                // then 5, then the ticket word.
                StringExtention.StringCut(tb,
                new string[2] { model.nickName.ToString(), "获得游票" });
                FrameworkElement grid = (tb.Parent as FrameworkElement);
                TextBlock txtMsg = grid.FindName("txtMsg") as TextBlock;
                txtMsg.Text = ((model.descs as List<object>).FirstOrDefault() as string) + ",获得" + model.msg + "游票";
            }
            else {
                StringExtention.StringCut(tb,
                new string[3] { model.nickName.ToString(), "@", model.poiName.ToString() });

            }
        }

       

        /// <summary>
        /// Stores "True" in IsOpenLocation so the next tab 0 first load skips the question and
        /// calls GetData, then reloads.
        /// </summary>
        private void HyperlinkButton_Click(object sender, RoutedEventArgs e) {
            COOKIE("IsOpenLocation", "True");
            this.Reload();
        }
    }
}
