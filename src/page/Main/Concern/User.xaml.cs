/*
 * Shows one user's activity in five pivot tabs: a check-in feed, a territory list, stamp groups,
 * followed users and fans. OnPageLoad sends each tab's first, reactive and back loads to that
 * tab's own methods. First loads reset the tab's cached list in VAR storage, reactive loads redraw
 * from that cache, and back loads fetch only when no page has arrived yet. Each Get method builds
 * paging parameters from the cache and calls WebApi; the callback appends rows to both the cache
 * and the list control and records whether more pages exist. Row Loaded handlers, follow buttons
 * and tap handlers then act on the rows already drawn.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using System.Collections.Generic;
using System.Linq;
namespace ZALDATIA.Pages.Main.Concern
{
    public  partial  class User : BasePage
    {
        /// <summary>
        /// Page sizes for the four paged lists: feed, territories, followed users and fans. Each is
        /// sent as pageSize, and the territory, fan and followed-user requests also divide the
        /// cached row count by it to get the next start index.
        /// </summary>
        const int User_FEED_LIST_PAGE_SIZ = 20;
        const int User_Area_LIST_PAGE_SIZ = 20;
        const int User_AttenUser_LIST_PAGE_SIZ = 20;
        const int User_Fans_LIST_PAGE_SIZ = 20;
        /// <summary>
        /// The pivot is passed to SetAutoSaveControlList once, at construction, next to reading the
        /// session user.
        /// </summary>
        public User()
        {
            InitializeComponent();
            // Reads the userID entry of the session "User" dictionary once per page instance. The
            // cast and indexer expect that entry to be present when the page is built.
            this.UserId = ((Dictionary<String, Object>)Utils.session("User"))["userID"].ToString();
            this.SetAutoSaveControlList(new Object[] { this.pivot });
        }
        /// <summary>
        /// Kept as a string so that both row Loaded handlers can compare it with each row's
        /// userID.ToString().
        /// </summary>
        String UserId;
        protected override void OnPageLoad(Int32 status, Int32 index)
        {
            // The title is set from GET("userName") on every load, before the tab dispatch, so
            // reactive and back loads set it as well. StackPanel_MouseLeftButtonUp later reads
            // this title back.
            this.pivot.Title = this.GET("userName");
            // index is the pivot tab: 0 is the feed, 1 territories, 2 stamps, 3 followed users and
            // 4 fans. Any status other than the three known ones goes to Utils.app_die. An index
            // outside 0 to 4 matches no branch and loads nothing.
            if (index == 0)
            {
                if (status == STATUS_FIRST_LOAD) this.index_0_first_load();
                else if (status == STATUS_REACTIVE_LOAD) this.index_0_reactive_load();
                else if (status == STATUS_BACK_LOAD) this.index_0_back_load();
                else Utils.app_die();
            }
            else if (index == 1)
            {
                if (status == STATUS_FIRST_LOAD) this.index_1_first_load();
                else if (status == STATUS_REACTIVE_LOAD) this.index_1_reactive_load();
                else if (status == STATUS_BACK_LOAD) this.index_1_back_load();
                else Utils.app_die();
            }
            else if (index == 2)
            {
                if (status == STATUS_FIRST_LOAD) this.index_2_first_load();
                else if (status == STATUS_REACTIVE_LOAD) this.index_2_reactive_load();
                else if (status == STATUS_BACK_LOAD) this.index_2_back_load();
                else Utils.app_die();
            }
            else if (index == 3)
            {
                if (status == STATUS_FIRST_LOAD) this.index_3_first_load();
                else if (status == STATUS_REACTIVE_LOAD) this.index_3_reactive_load();
                else if (status == STATUS_BACK_LOAD) this.index_3_back_load();
                else Utils.app_die();
            }
            else if (index == 4)
            {
                if (status == STATUS_FIRST_LOAD) this.index_4_first_load();
                else if (status == STATUS_REACTIVE_LOAD) this.index_4_reactive_load();
                else if (status == STATUS_BACK_LOAD) this.index_4_back_load();
                else Utils.app_die();
            }
        }

        /// <summary>
        /// Dropping the cached list makes GetStampList create a new empty one, so the response is
        /// not appended to stamps kept from an earlier load.
        /// </summary>
        void index_2_first_load()
        {
            this.VAR("StampList", null);
            this.index_2_reload_data();
            GetStampList();
        }
        /// <summary>
        /// The stamp request carries only userID, with no start or pageSize, so this tab loads in a
        /// single response.
        /// </summary>
        void GetStampList()
        {
            // The list must exist in VAR before the request goes out, because on_getStampList
            // reads it back and appends to it.
            List<Object> StampList = this.VAR("StampList") as List<Object>;
            if (StampList == null)
            {
                StampList = new List<Object>();
                this.VAR("StampList", StampList);
            }
            Dictionary<String, Object> param = new Dictionary<String, Object>();
            param["userID"] = this.GET("userID");
            this.ShowProgressBar("正在加载数据...");
            WebApi.Instance.getStampList(param, on_getStampList);
        }
        /// <summary>
        /// For each type dictionary in data.typeStamps, this caches the raw dictionary and builds a
        /// TypeStamp whose baseStamp holds MyStamp objects made from the item's "base" list. It
        /// then swaps ItemsSource instead of adding rows one by one.
        /// </summary>
        void on_getStampList(Dictionary<String, Object> param)
        {
            this.CloseProgressBar();
            if (this.CheckLoadedData(param))
            {
                List<Object> StampList = this.VAR("StampList") as List<Object>;
                Dictionary<String, Object> info = param["data"] as Dictionary<String, Object>;
                List<Object> list = info["typeStamps"] as List<Object>;
                List<TypeStamp> outList = new List<TypeStamp>();
                foreach (Dictionary<String, Object> item in list)
                {
                    TypeStamp data = QKClassHelp.Create<TypeStamp>(item);
                    // The raw dictionary is cached, not the TypeStamp, so index_2_reload_data can
                    // rebuild the typed objects later with the same steps.
                    StampList.Add(item);
                    var arr = item["base"] as List<Object>;
                    // A missing or empty "base" list skips the baseStamp assignment. For example,
                    // an item with base = [] is added to outList with baseStamp left as Create
                    // produced it.
                    if (arr != null && arr.Count > 0)
                    {
                        List<MyStamp> myList = new List<MyStamp>();
                        foreach (var stamp in arr)
                        {
                            MyStamp myStamp = QKClassHelp.Create<MyStamp>(stamp);
                            myList.Add(myStamp);
                        }
                        data.baseStamp = myList;
                    }
                    outList.Add(data);
                }
                // Assigning a new list replaces whatever the control showed before, unlike the
                // other tabs, which add child elements.
                this.listBoxStamp.ItemsSource = outList;
                
            }
        }
        void index_2_reactive_load()
        {
            this.index_2_reload_data();   
        }

        /// <summary>
        /// Rebuilds the typed stamp groups from the cached raw dictionaries without a request. It
        /// repeats the conversion in on_getStampList, and leaves the control unchanged while the
        /// cache is null.
        /// </summary>
        void index_2_reload_data()
        {
            var result = this.VAR("StampList") as List<Object>;
            if (result != null)
            {
                List<TypeStamp> outList = new List<TypeStamp>();
                foreach (var item in result)
                {
                    TypeStamp data = QKClassHelp.Create<TypeStamp>(item as Dictionary<String, Object>);
                    var arr = (item as Dictionary<String, Object>)["base"] as List<Object>;
                    if (arr != null && arr.Count > 0)
                    {
                        List<MyStamp> myList = new List<MyStamp>();
                        foreach (var stamp in arr)
                        {
                            MyStamp myStamp = QKClassHelp.Create<MyStamp>(stamp);
                            myList.Add(myStamp);
                        }
                        data.baseStamp = myList;
                    }
                    outList.Add(data);
                }
               this.listBoxStamp.ItemsSource = outList;
                
            }
        }

        /// <summary>
        /// Refetches only when the cache is missing or empty, for example after the first response
        /// failed CheckLoadedData. A filled cache is left as it is on screen.
        /// </summary>
        void index_2_back_load()
        {
            var result = this.VAR("StampList") as List<Object>;
            if (result == null || result.Count == 0)
            {
                GetStampList();
            }
        }

        /// <summary>
        /// Clears the drawn rows, the cache and its no_next flag before fetching. The first request
        /// therefore starts at start 0, and back loads will retry until a page is accepted.
        /// </summary>
        void index_1_first_load()
        {
            listBoxArea.Children.Clear();
            this.VAR("TerritoryList_no_next", null);
            this.VAR("TerritoryList", null);
            this.index_1_reload_data();

            this.GetTerritoryList();
        }
        /// <summary>
        /// Redraws every cached territory as a MyArea row from listBoxAreaTemplate and sets the
        /// empty-result text from the cached count. With a null cache it changes nothing.
        /// </summary>
        void index_1_reload_data()
        {
            var result = this.VAR("TerritoryList") as List<Object>;
            if (result != null)
            {
                foreach (var item in result)
                {
                    listBoxArea.AddChild(this.CreateElement("listBoxAreaTemplate",
                    QKClassHelp.Create<MyArea>(item as Dictionary<String, Object>),
                    null), null);
                }
                if (result.Count == 0)
                {
                    txtAreaNoResult.Visibility = Visibility.Visible;
                }
                else
                {
                    txtAreaNoResult.Visibility = Visibility.Collapsed;
                }
            }
        }
        void GetTerritoryList()
        {
            // The busy flag is set before the request. on_getTerritoryList clears it whether or
            // not the data check passes.
            this.listBoxArea.SetBusyFlag();
            Dictionary<String, Object> param = new Dictionary<String, Object>();
            param["userID"] = this.GET("userID");
            List<Object> TerritoryList = this.VAR("TerritoryList") as List<Object>;
            if (TerritoryList == null)
            {
                TerritoryList = new List<Object>();
                this.VAR("TerritoryList", TerritoryList);
            }
            // start is a page index, not a row offset. With 40 cached rows and a page size of 20,
            // the next request asks for start 2. An empty cache sends 0, the same value the
            // division would give.
            if (TerritoryList.Count == 0)
            {
                param["start"] = 0;
            }
            else
            {
                param["start"] = TerritoryList.Count / User_Area_LIST_PAGE_SIZ;
            }
            this.ShowProgressBar("正在加载数据...");
            param["pageSize"] = User_Area_LIST_PAGE_SIZ;
            WebApi.Instance.getTerritoryList(param, on_getTerritoryList);
        }
        /// <summary>
        /// Appends each returned item to the cache and to the control, so the control holds all
        /// pages in arrival order. A data entry that is not a list counts as zero rows.
        /// </summary>
        void on_getTerritoryList(Dictionary<String, Object> param)
        {
            this.CloseProgressBar();
            if (this.CheckLoadedData(param))
            {
                List<Object> TerritoryList = this.VAR("TerritoryList") as List<Object>;
                List<Object> data = param["data"] as List<Object>;
                if (data == null) data = new List<Object>();
                foreach (var item in data)
                {
                    TerritoryList.Add(item);
                    listBoxArea.AddChild(this.CreateElement("listBoxAreaTemplate",
                    QKClassHelp.Create<MyArea>(item as Dictionary<String, Object>),
                    null), null);
                }
                // The empty-result text follows the running total, not this page. A final empty
                // page after earlier rows keeps the text hidden.
                if (TerritoryList.Count == 0)
                {
                    txtAreaNoResult.Visibility = Visibility.Visible;
                }
                else
                {
                    txtAreaNoResult.Visibility = Visibility.Collapsed;
                }
                // hasNext "0" stores no_next "1", which stops listBoxArea_BeginLoadData; any other
                // hasNext stores "0". The flag is written only when CheckLoadedData passes, so
                // after a failed response it keeps its earlier value.
                if (param["hasNext"].ToString() == "0")
                {
                    this.VAR("TerritoryList_no_next", "1");
                }
                else
                {
                    this.VAR("TerritoryList_no_next", "0");
                }
            }
            this.listBoxArea.ClearBusyFlag();
        }

        void index_1_reactive_load()
        {
            this.index_1_reload_data();
        }
        /// <summary>
        /// A null no_next means no page has been accepted since the last first load, so coming back
        /// to the page retries. Once any page is accepted, back loads leave the list as it is.
        /// </summary>
        void index_1_back_load()
        {
            if (this.VAR("TerritoryList_no_next") == null)
            {
                this.GetTerritoryList();
            }
        }
        /// <summary>
        /// Fetches the next page when the control asks for more, unless the last accepted response
        /// reported none. A null flag also fetches.
        /// </summary>
        void listBoxArea_BeginLoadData(object sender, EventArgs e)
        {
            if (this.VAR("TerritoryList_no_next") as String != "1")
                this.GetTerritoryList();
        }
        /// <summary>
        /// Besides clearing rows, cache and flag, this resets the page counter that GetCheckInList
        /// advances on each request.
        /// </summary>
        void index_0_first_load()
        {
            this.listBoxCheckIn.Children.Clear();
            this.VAR("ActionList_no_next", null);
            this.VAR("ActionList", null);
            this.VAR("ActionList_pagenum", 0);
            this.index_0_reload_data();
            this.GetCheckInList();
        }
        /// <summary>
        /// Redraws the feed the same way index_1_reload_data redraws territories, using Feed rows
        /// from listBoxCheckInTemplate and txtActionsNoresult for the empty case.
        /// </summary>
        void index_0_reload_data()
        {
            var result = this.VAR("ActionList") as List<Object>;
            if (result != null)
            {
                foreach (var item in result)
                {
                    this.listBoxCheckIn.AddChild(this.CreateElement("listBoxCheckInTemplate",
                    QKClassHelp.Create<Feed>(item as Dictionary<String, Object>),
                    null), null);
                }
                if (result.Count == 0)
                {
                    txtActionsNoresult.Visibility = Visibility.Visible;
                }
                else
                {
                    txtActionsNoresult.Visibility = Visibility.Collapsed;
                }
            }
        }
        void index_0_reactive_load()
        {
            this.index_0_reload_data();
        }
        /// <summary>
        /// As on the territory tab, returning to the page refetches only while no feed page has
        /// been accepted.
        /// </summary>
        void index_0_back_load()
        {
            if (this.VAR("ActionList_no_next") == null)
            {
                this.GetCheckInList();
            }
        }
        void GetCheckInList()
        {
            this.listBoxCheckIn.SetBusyFlag();
            Dictionary<String, Object> param = new Dictionary<String, Object>();
            param["userID"] = this.GET("userID");
            param["type"] = 1;
            var ActionList = this.VAR("ActionList") as List<Object>;
            if (ActionList == null)
            {
                ActionList = new List<Object>();
                VAR("ActionList", ActionList);
            }
            // The page counter is stored separately from the row count and advanced before the
            // request is sent. A retry after a failed load therefore asks for the next number, not
            // the same page again. A counter never stored, as before the tab's first load, reads 0.
            Int32 pagenum = Utils.intval(this.VAR("ActionList_pagenum"));
            param["page"] = pagenum;
            this.VAR("ActionList_pagenum", pagenum += 1);
            // An empty cache sends startID and timeStamp 0. Otherwise both come from the last
            // cached feed: a last feed with feedID 900 and time 1700 sends startID 900 and
            // timeStamp 1700, together with the page number.
            if (ActionList.Count == 0)
            {
                param["startID"] = 0;
                param["timeStamp"] = 0;
            }
            else
            {
                Dictionary<String, Object> lastFeed = ActionList.Last() as Dictionary<String, Object>;
                param["startID"] = lastFeed["feedID"];
                param["timeStamp"] = lastFeed["time"];
            }
            this.ShowProgressBar("正在加载数据...");
            param["pageSize"] = User_FEED_LIST_PAGE_SIZ;
            WebApi.Instance.getUserFeedList2(param, on_GetCheckInList);
        }
        /// <summary>
        /// Reads rows from the "feeds" entry of the data dictionary instead of from data itself, as
        /// the other list callbacks do. Each feed is cached raw and drawn as a Feed row.
        /// </summary>
        void on_GetCheckInList(Dictionary<String, Object> param)
        {
            this.CloseProgressBar();
            if (this.CheckLoadedData(param))
            {
                var ActionList = this.VAR("ActionList") as List<Object>;
                Dictionary<String, Object> info = (param["data"] as Dictionary<String, Object>);
                List<Object> list = info["feeds"] as List<Object>;
                if (list == null) list = new List<Object>();
                foreach (var item in list)
                {
                    ActionList.Add(item);
                    this.listBoxCheckIn.AddChild(this.CreateElement("listBoxCheckInTemplate",
                    QKClassHelp.Create<Feed>(item as Dictionary<String, Object>),
                    null), null);
                }
                if (ActionList.Count == 0)
                {
                    txtActionsNoresult.Visibility = Visibility.Visible;
                }
                else
                {
                    txtActionsNoresult.Visibility = Visibility.Collapsed;
                }
                // Same no_next rule as the territory list, stored under ActionList_no_next and
                // read by listBoxCheckIn_BeginLoadData.
                if (param["hasNext"].ToString() == "0")
                {
                    this.VAR("ActionList_no_next", "1");
                }
                else
                {
                    this.VAR("ActionList_no_next", "0");
                }
            }
            this.listBoxCheckIn.ClearBusyFlag();
        }
        void listBoxCheckIn_BeginLoadData(object sender, EventArgs e)
        {
            if (this.VAR("ActionList_no_next") as String != "1")
                this.GetCheckInList();
        }
        /// <summary>
        /// The fans tab follows the territory pattern: clear the drawn rows, drop the cache and its
        /// flag, redraw, then fetch from start 0.
        /// </summary>
        void index_4_first_load()
        {
            this.listBoxFans.Children.Clear();
            this.VAR("FansList_no_next", null);
            this.VAR("FansList", null);
            this.index_4_reload_data();

            this.GetFansList();
        }
        void index_4_reactive_load()
        {
            this.index_4_reload_data();
        }
        void index_4_back_load()
        {
            if (this.VAR("FansList_no_next") == null)
            {
                this.GetFansList();
            }
        }
        /// <summary>
        /// Redraws cached fans as FansUser rows and sets txtFansNoresult from the cached count. A
        /// null cache leaves everything unchanged.
        /// </summary>
        void index_4_reload_data()
        {
            var result = this.VAR("FansList") as List<Object>;
            if (result != null)
            {
                foreach (var item in result)
                {
                    listBoxFans.AddChild(this.CreateElement("listBoxFansTemplate",
                    QKClassHelp.Create<FansUser>(item as Dictionary<String, Object>),
                    null), null);
                }
                if (result.Count == 0)
                {
                    txtFansNoresult.Visibility = Visibility.Visible;
                }
                else
                {
                    txtFansNoresult.Visibility = Visibility.Collapsed;
                }
            }
        }
        void GetFansList()
        {
            this.listBoxFans.SetBusyFlag();
            Dictionary<String, Object> param = new Dictionary<String, Object>();
            param["userID"] = this.GET("userID");
            List<Object> FansList = this.VAR("FansList") as List<Object>;
            if (FansList == null)
            {
                FansList = new List<Object>();
                VAR("FansList", FansList);
            }
            if (FansList.Count == 0)
            {
                param["start"] = 0;
            }
            else
            {
                // The page index is derived as for territories. With 20 cached fans the next
                // request asks for start 1.
                param["start"] = FansList.Count / User_Fans_LIST_PAGE_SIZ;
            }
            param["pageSize"] = User_Fans_LIST_PAGE_SIZ;
            this.ShowProgressBar("正在加载数据...");
            WebApi.Instance.getFansList(param, on_getFansList);
        }
        /// <summary>
        /// Appends returned fans to the cache and the control, updates the empty-result text from
        /// the total, and records hasNext in FansList_no_next. The busy flag is cleared even when
        /// the data check fails.
        /// </summary>
        void on_getFansList(Dictionary<String, Object> param)
        {
            this.CloseProgressBar();
            if (this.CheckLoadedData(param))
            {
                var FansList = this.VAR("FansList") as List<Object>;
                List<Object> data = param["data"] as List<Object>;
                if (data == null) data = new List<Object>();
                foreach (var item in data)
                {
                    FansList.Add(item);
                    listBoxFans.AddChild(this.CreateElement("listBoxFansTemplate",
                    QKClassHelp.Create<FansUser>(item as Dictionary<String, Object>),
                    null), null);
                }
                if (FansList.Count == 0)
                {
                    txtFansNoresult.Visibility = Visibility.Visible;
                }
                else
                {
                    txtFansNoresult.Visibility = Visibility.Collapsed;
                }
                if (param["hasNext"].ToString() == "0")
                {
                    this.VAR("FansList_no_next", "1");
                }
                else
                {
                    this.VAR("FansList_no_next", "0");
                }
            }
            this.listBoxFans.ClearBusyFlag();
        }

        private void listBoxFans_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void listBoxFans_BeginLoadData(object sender, EventArgs e)
        {
            if (this.VAR("FansList_no_next") as String != "1")
                this.GetFansList();
        }
        /// <summary>
        /// Runs as each fan row loads. A row whose userID string equals UserId gets its head image
        /// and nickname set to navigate to Index.xaml with pg=2 and canBack=1. Any other row makes
        /// one of its two follow panels visible according to flag.
        /// </summary>
        private void gridFansItem_Loaded(object sender, RoutedEventArgs e)
        {
            Grid grid = sender as Grid;
            var data = grid.DataContext as FansUser;
            if (data.userID.ToString() == UserId)
            {
                var imgHead = grid.FindName("imgHead") as Image;
                var txtNickName = grid.FindName("txtNickName") as TextBlock;
                ZALDATIA.NavigationService.SetNavigate(imgHead, new Uri("/page/Main/Index.xaml?pg=2&canBack=1", UriKind.Relative));
                ZALDATIA.NavigationService.SetNavigate(txtNickName, new Uri("/page/Main/Index.xaml?pg=2&canBack=1", UriKind.Relative));
            }
            else
            {
                if (data != null)
                {
                    var panelAttenImg = grid.FindName("panelAttenImg") as StackPanel;
                    var panelAtten = grid.FindName("panelAtten") as StackPanel;
                    // flag "1" or "3" makes panelAtten visible; any other value makes
                    // panelAttenImg visible. This branch only sets one panel to Visible and never
                    // collapses the other.
                    if (data.flag.ToString() == "1" || data.flag.ToString() == "3")
                    {
                        panelAtten.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        panelAttenImg.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Same reset-then-fetch sequence as the fans tab, applied to the followed-users list and
        /// its AttenList cache.
        /// </summary>
        void index_3_first_load()
        {
            this.listBoxConcern.Children.Clear();
            this.VAR("AttenList_no_next", null);
            this.VAR("AttenList", null);
            this.index_3_reload_data();

            this.GetAttenList();
        }
        void index_3_reactive_load()
        {
            this.index_3_reload_data();
        }
        void index_3_back_load()
        {
            if (this.VAR("AttenList_no_next") == null)
            {
                this.GetAttenList();
            }
        }
        /// <summary>
        /// Unlike the other list tabs, this redraw and on_getAttenList do not touch any
        /// empty-result text.
        /// </summary>
        void index_3_reload_data()
        {
            var result = this.VAR("AttenList") as List<Object>;
            if (result != null)
            {
                foreach (var item in result)
                {
                    this.listBoxConcern.AddChild(this.CreateElement("listBoxConcernTemplate",
                    QKClassHelp.Create<AttenUser>(item as Dictionary<String, Object>),
                    null), null);
                }
            }
        }
        void GetAttenList()
        {
            this.listBoxConcern.SetBusyFlag();
            Dictionary<String, Object> param = new Dictionary<String, Object>();
            param["userID"] = this.GET("userID");
            List<Object> AttenList = this.VAR("AttenList") as List<Object>;
            if (AttenList == null)
            {
                AttenList = new List<Object>();
                this.VAR("AttenList", AttenList);
            }
            if (AttenList.Count == 0)
            {
                param["start"] = 0;
            }
            else
            {
                // Page index again: 60 cached followed users with a page size of 20 send start 3.
                param["start"] = AttenList.Count / User_AttenUser_LIST_PAGE_SIZ;
            }
            param["pageSize"] = User_AttenUser_LIST_PAGE_SIZ;
            this.ShowProgressBar("正在加载数据...");
            WebApi.Instance.getAttenList(param, on_getAttenList);
        }
        void on_getAttenList(Dictionary<String, Object> param)
        {
            this.CloseProgressBar();
            if (this.CheckLoadedData(param))
            {
                var AttenList = this.VAR("AttenList") as List<Object>;
                List<Object> data = param["data"] as List<Object>;
                if (data == null) data = new List<Object>();
                foreach (var item in data)
                {
                    AttenList.Add(item);
                    this.listBoxConcern.AddChild(this.CreateElement("listBoxConcernTemplate",
                    QKClassHelp.Create<AttenUser>(item as Dictionary<String, Object>),
                    null), null);
                }
                // hasNext "0" marks the list complete, so listBoxConcern_BeginLoadData stops
                // requesting pages.
                if (param["hasNext"].ToString() == "0")
                {
                    this.VAR("AttenList_no_next", "1");
                }
                else
                {
                    this.VAR("AttenList_no_next", "0");
                }
            }
            this.listBoxConcern.ClearBusyFlag();
        }
        private void listBoxConcern_BeginLoadData(object sender, EventArgs e)
        {
            if (this.VAR("AttenList_no_next") as String != "1")
                this.GetAttenList();
            
        }

        private void listBoxConcern_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }
        /// <summary>
        /// Same per-row logic as gridFansItem_Loaded, applied to AttenUser rows in the
        /// followed-users list.
        /// </summary>
        private void gridConrenItem_Loaded(object sender, RoutedEventArgs e)
        {
            Grid grid = sender as Grid;
            var data = grid.DataContext as AttenUser;
            if (data.userID.ToString() == this.UserId)
            {
                var imgHead = grid.FindName("imgHead") as Image;
                var txtNickName = grid.FindName("txtNickName") as TextBlock;
                ZALDATIA.NavigationService.SetNavigate(imgHead, new Uri("/page/Main/Index.xaml?pg=2&canBack=1", UriKind.Relative));
                ZALDATIA.NavigationService.SetNavigate(txtNickName, new Uri("/page/Main/Index.xaml?pg=2&canBack=1", UriKind.Relative));
            }
            else
            {
                if (data != null)
                {
                    var panelAttenImg = grid.FindName("panelAttenImg") as StackPanel;
                    var panelAtten = grid.FindName("panelAtten") as StackPanel;
                    if (data.flag.ToString() == "1" || data.flag.ToString() == "3")
                    {
                        panelAtten.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        panelAttenImg.Visibility = Visibility.Visible;
                    }
                }
            }
        }
        private void Image_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        private void imgTravelVotes_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }
        private void ApplicationBarRefresh_Click(object sender, EventArgs e)
        {
            // Reload runs OnPageLoad as a first load of the current tab again, which resets that
            // tab's cache.
            this.Reload();
        }
        void StackPanel_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The tapped panel's Tag must hold a MyStamp. Its OriginalData and the pivot title,
            // which is the userName value set in OnPageLoad, are passed to the stamp detail
            // window.
            MyStamp tag = (sender as StackPanel).Tag as MyStamp;
            Pages.Main.My.StampDetailChildWindow _childWindow = new Pages.Main.My.StampDetailChildWindow(tag.OriginalData,this.pivot.Title as String);
            _childWindow.Open();
        }

        private void imgFeed_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Navigation is switched off while the photo window is open and switched back on by
            // the callback given to Open. The tapped image's Tag supplies the URL.
            ZALDATIA.NavigationService.CanNavigate = false;
            Image image = sender as Image;
            BrowserBigPhotoChildWindow _childWindow = new BrowserBigPhotoChildWindow() { Url = image.Tag as String };
            _childWindow.Open(() => { ZALDATIA.NavigationService.CanNavigate = true; });
        }

        private void panelFans_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.AddFansAtten(sender);
        }
        /// <summary>
        /// Sends addAtten for the fan bound to the tapped panel. The callback moves to the UI
        /// thread with Dispatcher.BeginInvoke before touching controls. A response of "1" shows a
        /// retry prompt: OK calls this method again with the same sender and starts a new request,
        /// while Cancel falls through to CheckLoadedData.
        /// </summary>
        void AddFansAtten(object sender)
        {
            Dictionary<String, Object> param = new Dictionary<String, Object>();
            var panel = sender as StackPanel;
            param["userID"] = (panel.DataContext as FansUser).userID;
            this.ShowProgressBar("正在添加关注...");
            WebApi.Instance.addAtten(param, p =>
            {
                Dispatcher.BeginInvoke(() =>
                {
                    var response = p["response"] as String;
                    if (response == "1" && System.Windows.MessageBox.Show("连接超时，是否重试？", "确认", System.Windows.MessageBoxButton.OKCancel) == System.Windows.MessageBoxResult.OK)
                    {
                        AddFansAtten(sender);
                        return;
                    }
                    if (this.CheckLoadedData(p))
                    {
                        // The follow panels are found through the tapped panel's parent Grid, so
                        // the panel must sit directly in the row grid that names panelAttenImg and
                        // panelAtten.
                        var rowGrid = panel.Parent as Grid;
                        var panelAttenImg = rowGrid.FindName("panelAttenImg") as StackPanel;
                        var panelAtten = rowGrid.FindName("panelAtten") as StackPanel;
                        (panel.DataContext as FansUser).OriginalData["flag"] = "1";
                        (panel.DataContext as FansUser).flag = "1";
                        // By this point flag "1" is set on both the typed object and its
                        // OriginalData. The row is then switched to the panel that
                        // gridFansItem_Loaded shows for flag "1".
                        panelAtten.Visibility = Visibility.Visible;
                        panelAttenImg.Visibility = Visibility.Collapsed;
                        this.CloseProgressBar();
                        this.ShowState("加关注成功");
                    }
                });
            });
        }

        /// <summary>
        /// Shows the text in popupState for two seconds. Each call makes its own timer, which stops
        /// itself on its first tick, so each timer closes the popup once.
        /// </summary>
        void ShowState(String strState)
        {
            this.txtState.Text = strState;
            DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
            _timer.Tick += (s, e) =>
            {
                var theTimer = s as DispatcherTimer;
                theTimer.Stop();
                this.popupState.IsOpen = false;
            };
            this.popupState.IsOpen = true;
            _timer.Start();
        }

        private void panelAttenImg_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            AddConcernAtten(sender);
        }
        /// <summary>
        /// Same flow as AddFansAtten, including the retry prompt and the flag update, for AttenUser
        /// rows in the followed-users list.
        /// </summary>
        void AddConcernAtten(object sender)
        {
            Dictionary<String, Object> param = new Dictionary<String, Object>();
            var panel = sender as StackPanel;
            param["userID"] = (panel.DataContext as AttenUser).userID;
            this.ShowProgressBar("正在添加关注...");
            WebApi.Instance.addAtten(param, p =>
            {
                Dispatcher.BeginInvoke(() =>
                {
                    var response = p["response"] as String;
                    if (response == "1" && System.Windows.MessageBox.Show("连接超时，是否重试？", "确认", System.Windows.MessageBoxButton.OKCancel) == System.Windows.MessageBoxResult.OK)
                    {
                        AddConcernAtten(sender);
                        return;
                    }
                    if (this.CheckLoadedData(p))
                    {
                        var rowGrid = panel.Parent as Grid;
                        var panelAttenImg = rowGrid.FindName("panelAttenImg") as StackPanel;
                        var panelAtten = rowGrid.FindName("panelAtten") as StackPanel;
                        (panel.DataContext as AttenUser).OriginalData["flag"] = "1";
                        (panel.DataContext as AttenUser).flag = "1";
                        panelAtten.Visibility = Visibility.Visible;
                        panelAttenImg.Visibility = Visibility.Collapsed;
                        this.CloseProgressBar();
                        this.ShowState("加关注成功");
                    }
                });
            });
        }

        /// <summary>
        /// Rebuilds the feed headline each time the TextBlock loads. Inlines are cleared first,
        /// then feed.type selects which words and names are passed to StringCut after the nickname.
        /// </summary>
        void TextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            var textblock = sender as TextBlock;
            var feed = textblock.DataContext as Feed;
                textblock.Inlines.Clear();
                if (feed.type.ToString() == "4")
                {
                    textblock.StringCut(feed.nickName.ToString(), "@", feed.poiName.ToString(), "签到");
                }
                else if (feed.type.ToString() == "18")
                {
                    textblock.StringCut(feed.nickName.ToString(), "成为", feed.poiName.ToString(), "地主");
                }
                else if (feed.type.ToString() == "19")
                {
                    textblock.StringCut(feed.nickName.ToString(), "开荒", feed.poiName.ToString());
                }
                else if (feed.type.ToString() == "17")
                {
                    // Type "17" also fills the sibling txtMsg, found through the parent, with the
                    // first descs entry, then ",获得", msg and "游票". For example, descs ["A"] and
                    // msg 5 give "A,获得5游票".
                    textblock.StringCut(feed.nickName.ToString(), "获得游票");
                    FrameworkElement parent = textblock.Parent as FrameworkElement;
                    TextBlock txtMsg = parent.FindName("txtMsg") as TextBlock;
                    txtMsg.Text = (feed.descs as List<Object>).FirstOrDefault() as String +
                        ",获得" + feed.msg + "游票";
                }
                else
                {
                    // Every other type, including types not listed above, uses the nickname, "@"
                    // and poiName.
                    textblock.StringCut(feed.nickName.ToString(), "@", feed.poiName.ToString());
                }
        }

        /// <summary>
        /// Typed view of one stamp group. The stamp loaders put a List&lt;MyStamp&gt; into
        /// baseStamp when the raw "base" list has entries.
        /// </summary>
        public class TypeStamp : QKBaseClass
        {
            public Object type { get; set; }
            public Object typeName { get; set; }
            public object baseStamp { get; set; }
            public object senior { get; set; }
        }

        /// <summary>
        /// One stamp. Its OriginalData is what StackPanel_MouseLeftButtonUp passes to the detail
        /// window.
        /// </summary>
        public class MyStamp : QKBaseClass
        {
            public Object stampID { get; set; }
            public Object stampName { get; set; }
            public Object stampTotal { get; set; }
            public Object stampDesc { get; set; }
            public Object imgUrl { get; set; }
            public Object imgUrl160 { get; set; }
            
        }
        public class MyArea : QKBaseClass
        {
            public Object poiID { get; set; }
            public Object poiName { get; set; }
            public Object typeID { get; set; }
            public Object subTypeID { get; set; }
            public Object exp { get; set; }
            public String TypeImg
            {
                get
                {
                    // Maps typeID to a bundled image path. For example, typeID 3 gives
                    // /ZALDATIA;component/resource/poitype_3.png.
                    return String.Format("/ZALDATIA;component/resource/poitype_{0}.png", typeID);
                }
            }
        }

        /// <summary>
        /// Row model for the followed-users list. flag selects which follow panel the row shows and
        /// is set to "1" after a successful addAtten.
        /// </summary>
        public class AttenUser : QKBaseClass
        {
            public Object userID { get; set; }
            public Object nickName { get; set; }
            public Object icon35 { get; set; }
            public Object flag { get; set; }
        }
        /// <summary>
        /// Row model for the fans list, with the same fields and flag handling as AttenUser.
        /// </summary>
        public class FansUser : QKBaseClass
        {
            public Object userID { get; set; }
            public Object nickName { get; set; }
            public Object icon35 { get; set; }
            public Object flag { get; set; }
        }
        /// <summary>
        /// One feed entry drawn by listBoxCheckInTemplate. type and msg drive TextBlock_Loaded, and
        /// feedID and time supply the next request's startID and timeStamp.
        /// </summary>
        public class Feed : QKBaseClass
        {
            public Object feedID { get; set; }
            public Object time { get; set; }
            public Object descs { get; set; }
            public Object type { get; set; }
            public Object msg { get; set; }
            public Object icon35 { get; set; }
            public Object userID { get; set; }
            public Object nickName { get; set; }
            public Object poiName { get; set; }
            public Object source { get; set; }
            public Object poiID { get; set; }
            public Object cmtCount { get; set; }
            public Object minPicUrls { get; set; }
            public Object maxPicUrls { get; set; }
            public Object flag { get; set; }
            public PicUrlGroup PicUrlGroup
            {
                get
                {
                    // The group is built once, on the first read, from the first entries of
                    // minPicUrls and maxPicUrls, then reused from the picUrlGroup field. While
                    // minPicUrls is not a list this returns null. For example, minPicUrls
                    // ["s.jpg"] and maxPicUrls ["b.jpg"] give a group holding those two values.
                    if (minPicUrls is List<Object> && picUrlGroup == null)
                    {
                        picUrlGroup = new PicUrlGroup();
                        picUrlGroup.minPicUrl = (minPicUrls as List<Object>).FirstOrDefault();
                        picUrlGroup.maxPicUrl = (maxPicUrls as List<Object>).FirstOrDefault();
                    }
                    return picUrlGroup;
                }
            }
            PicUrlGroup picUrlGroup;
        }
        /// <summary>
        /// Pair of small and large picture URLs that Feed.PicUrlGroup exposes for the feed row
        /// template.
        /// </summary>
        public class PicUrlGroup
        {
            public object minPicUrl { get; set; }
            public object maxPicUrl { get; set; }
        }
    }
}
