/*
 * Drives a five-tab pivot for the signed-in user: a feed (index 0), owned places (1), stamps (2),
 * followed users (3) and fans (4). OnPageLoad sends each tab's first, reactive and back load to
 * that tab's own loader. Each tab caches the raw server dictionaries under a VAR key, so reactive
 * loads rebuild rows from the cache, while first loads empty it and request again. Requests carry
 * the session user's userID. Except on the stamp tab, callbacks append to cache and panel and
 * record hasNext in a "_no_next" VAR flag that gates back loads and paging.
 */
using Microsoft.Phone.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using ZALDATIA.Pages.Main.Concern;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Microsoft.Phone.Shell;
using System.IO.IsolatedStorage;



namespace ZALDATIA.Pages.Main.My
{
    public partial class Index : BasePage
    {
        /// <summary>
        /// One stamp category built by QKClassHelp.Create from a server dictionary. baseStamp is
        /// filled afterwards with the List&lt;MyStamp&gt; made from that dictionary's "base" entry,
        /// and stays unset when that entry is null, not a list or empty.
        /// </summary>
        public class TypeStamp : QKBaseClass
        {
            public object type { get; set; }
            public object typeName { get; set; }
            public object baseStamp { get; set; }
            public object senior { get; set; }
            
        }
        /// <summary>
        /// A single stamp inside a category; the tap handler passes its OriginalData on to the
        /// detail window.
        /// </summary>
        public class MyStamp:QKBaseClass
        {
            public object stampID { get; set; }
            public object stampName { get; set; }
            public object stampTotal { get; set; }
            public object stampDesc { get; set; }
            public object imgUrl { get; set; }
            public object imgUrl160 { get; set; }
        }
        /// <summary>
        /// One feed row. Properties are object-typed because they are copied from the untyped
        /// server dictionary; the type codes that choose the headline wording are handled in
        /// TextBlock_Loaded.
        /// </summary>
        public class Feed : QKBaseClass
        {
            /// <summary>
            /// Backing cache for PicUrlGroup, built on first read and reused on every later read.
            /// </summary>
            private PicUrlGroup picUrlGroup;
            public object feedID { get; set; }
            public object time { get; set; }
            public object msg { get; set; }
            public object icon35 { get; set; }
            public object type { get; set; }//动态类型：1－操作，2－普通签到，3－填写心情，4－心情+普通签到，5－分享，6－头衔，7－勋章，8－回应，9－回应，10－备注，11－备注，12－领主，13－土豪，14－收藏，15－商家详情，16－new收藏，17－添加游票，18－夺取领主，19－是否新poi，21-完成任务，22-完成连锁
            public object userID { get; set; }
            public object nickName { get; set; }
            public object poiName { get; set; }
            public object source { get; set; }
            public object descs { get; set; }
            public object poiID { get; set; }
            public object cmtCount { get; set; }
            public object minPicUrls { get; set; }
            public object maxPicUrls { get; set; }
            public object flag { get; set; }
            public PicUrlGroup PicUrlGroup
            {
                get
                {
                    // The group is built only when minPicUrls arrived as a list; otherwise the
                    // getter keeps returning null. Once built it is never rebuilt, even if the URL
                    // properties are reassigned later.
                    if (minPicUrls is List<object> && picUrlGroup == null)
                    {
                        picUrlGroup = new PicUrlGroup();
                        // Only the first picture of each list is used, and an empty list yields a
                        // null URL; for minPicUrls ["a","b"] the group holds "a".
                        picUrlGroup.minPicUrl = (minPicUrls as List<object>).FirstOrDefault();
                        picUrlGroup.maxPicUrl = (maxPicUrls as List<object>).FirstOrDefault();
                    }
                    return picUrlGroup;
                }
            }
        }
        /// <summary>
        /// Plain pair of thumbnail and full-size URLs. It is not a QKBaseClass because Feed
        /// assembles it in code rather than from a server dictionary.
        /// </summary>
        public class PicUrlGroup
        {
            public object minPicUrl { get; set; }
            public object maxPicUrl { get; set; }
        }
        
        /// <summary>
        /// A user who follows the signed-in user. flag drives the row badges in
        /// gridFansItem_Loaded: "3" shows attenEachother and "2" shows panelAttenImg, whose tap
        /// calls AddAtten. AddAtten rewrites it to "3" on success.
        /// </summary>
        public class FansUser : QKBaseClass
        {
            public object userID { get; set; }
            public object nickName { get; set; }
            public object icon35 { get; set; }
            public object flag { get; set; }
        }
        /// <summary>
        /// A place row on the territory tab, built from each dictionary in TerritoryList.
        /// </summary>
        public class MyArea : QKBaseClass
        {
            public object poiID { get; set; }
            public object poiName { get; set; }
            public object typeID { get; set; }
            public object subTypeID { get; set; }
            public object exp { get; set; }//游票积分

            public string TypeImg
            {
                get
                {
                    // Maps the place type to a bundled icon; typeID 5 gives
                    // "/ZALDATIA;component/resource/poitype_5.png".
                    return string.Format("/ZALDATIA;component/resource/poitype_{0}.png",typeID);
                }
            }
        }
        /// <summary>
        /// A user the signed-in user follows. In gridConrenItem_Loaded only flag "3" changes the
        /// row.
        /// </summary>
        public class AttenUser : QKBaseClass
        {
            public object userID { get; set; }
            public object nickName { get; set; }
            public object icon35 { get; set; }
            public object flag { get; set; }
        }
        /// <summary>
        /// Sent as pageSize. The area, follow and fan tabs also divide their cached count by these
        /// values to get the next start value, so changing one changes both the request size and
        /// the paging arithmetic.
        /// </summary>
        private const int My_FEED_LIST_PAGE_SIZ = 20;
        private const int My_Area_LIST_PAGE_SIZ = 20;
        
        private const int My_AttenUser_LIST_PAGE_SIZ = 20;
        private const int My_Fans_LIST_PAGE_SIZ = 20;

        public Index()
        {
            InitializeComponent();
            SetAutoSaveControlList(new object[] { pivot});
        }


        /// <summary>
        /// BasePage calls this with a load status and the current pivot index, and it fans out to
        /// the matching index_N_* loader. First load resets that tab's cache and fetches. Reactive
        /// load only redraws from the cache. Back load fetches only when the tab has no recorded
        /// response. Any other status ends the app through Utils.app_die. An index above 4 does
        /// nothing once the title is set.
        /// </summary>
        protected override void OnPageLoad(int status, int pivot_index)
        {
            base.OnPageLoad(status, pivot_index);
            // The title is refreshed on every load, before the per-tab dispatch.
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
            else if (pivot_index == 2)
            {

                if (status == STATUS_FIRST_LOAD)
                {
                    index_2_first_load();
                }
                else if (status == STATUS_REACTIVE_LOAD)
                {
                    index_2_reactive_load();
                }
                else if (status == STATUS_BACK_LOAD)
                {
                    index_2_back_load();
                }
                else
                {
                    Utils.app_die();
                }

            }
            else if (pivot_index == 3)
            {
                if (status == STATUS_FIRST_LOAD)
                {
                    index_3_first_load();
                }
                else if (status == STATUS_REACTIVE_LOAD)
                {
                    index_3_reactive_load();
                }
                else if (status == STATUS_BACK_LOAD)
                {
                    index_3_back_load();
                }
                else
                {
                    Utils.app_die();
                }
            }
            else if (pivot_index == 4)
            {
                if (status == STATUS_FIRST_LOAD)
                {
                    index_4_first_load();
                }
                else if (status == STATUS_REACTIVE_LOAD)
                {
                    index_4_reactive_load();
                }
                else if (status == STATUS_BACK_LOAD)
                {
                    index_4_back_load();
                }
                else
                {
                    Utils.app_die();
                }
            }
        }

        #region Stamp
        /// <summary>
        /// Stamp tab start drops both the bound list and the cached StampList before fetching.
        /// After that reset the reload call finds no cache, so the list stays empty until
        /// on_getStampList answers.
        /// </summary>
        private void index_2_first_load()
        {
            //取得页面上所有数据
            this.listBoxStamp.ItemsSource = null;
            VAR("StampList", null);
            index_2_reload_data();
            GetStampList();
        }
        /// <summary>
        /// Fetches all stamp categories in one request. Unlike the other tabs it sends no start,
        /// page or pageSize, and sets no busy or no_next flag. The cache list is created here when
        /// missing so that the callback has one to append to.
        /// </summary>
        void GetStampList()
        { 
            //全局数据
            List<object> StampList = VAR("StampList") as List<object>;
            if (StampList == null)
            {
                StampList = new List<object>();
                VAR("StampList", StampList);
            }
            //请求数据
            Dictionary<string, object> param = new Dictionary<string, object>();
            //用户ID
            param["userID"] = (Utils.session("User") as Dictionary<string, object>)["userID"];
            ShowProgressBar("正在加载数据...");
            WebApi.Instance.getStampList(param, on_getStampList);
        }

       
        /// <summary>
        /// Turns data.typeStamps into TypeStamp rows. Each raw dictionary is appended to StampList
        /// unchanged, so index_2_reload_data can rebuild the same rows later without a request. The
        /// list control gets only this response's categories.
        /// </summary>
        void on_getStampList(Dictionary<string, object> param)
        {
            CloseProgressBar();
            // When CheckLoadedData rejects the response, the cache and the bound list keep their
            // previous state.
            if (CheckLoadedData(param))
            {
                List<object> StampList = VAR("StampList") as List<object>;//全局数据
                List<object> data = (param["data"] as Dictionary<string,object>)["typeStamps"] as List<object>;
                var typeStamps = new List<TypeStamp>();
                foreach (Dictionary<string, object> d in data)
                {

                    var stamp = QKClassHelp.Create<TypeStamp>(d);
                    StampList.Add(d);
                    //核心
                    var core = d["base"] as List<object>;
                    // Only a non-empty "base" list produces a baseStamp; a null or empty one
                    // leaves it unset rather than holding an empty list.
                    if (core != null && core.Count > 0)
                    {
                        var coreMyStamps=new List<MyStamp>();
                        foreach(var i in core)
                        {
                            var cm=QKClassHelp.Create<MyStamp>(i);
                            coreMyStamps.Add(cm);
                        }
                        stamp.baseStamp = coreMyStamps;
                    }
                    typeStamps.Add(stamp);
                }
                //行数据绑定（新增的数据）
                this.listBoxStamp.ItemsSource = typeStamps;
            }
        }
        

        private void index_2_reactive_load()
        {
            index_2_reload_data();
        }

        /// <summary>
        /// Rebuilds the stamp rows from the cached dictionaries with the same conversion as
        /// on_getStampList. With no cache it does nothing and leaves the current ItemsSource as it
        /// is.
        /// </summary>
        private void index_2_reload_data()
        {
            //给UI附数据
            List<object> StampList = VAR("StampList") as List<object>;
            if (StampList != null)
            {
                var typeStamps = new List<TypeStamp>();
                foreach (Dictionary<string, object> d in StampList)
                {
                    var stamp = QKClassHelp.Create<TypeStamp>(d);
                    
                    //核心
                    var core = d["base"] as List<object>;
                    if (core != null && core.Count > 0)
                    {
                        var coreMyStamps = new List<MyStamp>();
                        foreach (var i in core)
                        {
                            var cm = QKClassHelp.Create<MyStamp>(i);
                            coreMyStamps.Add(cm);
                        }
                        stamp.baseStamp = coreMyStamps;
                    }
                    typeStamps.Add(stamp);
                }
                //行数据绑定（新增的数据）
                this.listBoxStamp.ItemsSource = typeStamps;
            }
        }

       
        /// <summary>
        /// Back navigation refetches only when the cache is missing or empty. A list can be empty
        /// because the earlier response held no categories or failed CheckLoadedData.
        /// </summary>
        private void index_2_back_load()
        {
            List<object> StampList = VAR("StampList") as List<object>;
            if (StampList == null || StampList.Count == 0)
            {
                GetStampList();
            }
        }
        #endregion

        #region Area
        /// <summary>
        /// Territory tab start clears the panel, the hasNext flag and the cache, then requests the
        /// first page. Setting the flag back to null is what lets index_1_back_load fetch again if
        /// the page is left before an answer arrives.
        /// </summary>
        private void index_1_first_load()
        {
            //取得页面上所有数据
            this.listBoxArea.Children.Clear();
            VAR("TerritoryList_no_next", null);
            VAR("TerritoryList", null);
            index_1_reload_data();
            GetTerritoryList();
        }
        /// <summary>
        /// Adds one templated row per cached territory. The no-result text shows only when the
        /// cache exists but holds nothing. With a null cache, neither the rows nor the text are
        /// touched.
        /// </summary>
        private void index_1_reload_data()
        {
            //给UI附数据
            List<object> TerritoryList = VAR("TerritoryList") as List<object>;
            if (TerritoryList != null)
            {
                foreach (Dictionary<string, object> d in TerritoryList)
                {
                    //行数据绑定（新增的数据）
                    listBoxArea.AddChild(this.CreateElement("listBoxAreaTemplate", QKClassHelp.Create<MyArea>(d)));
                }
                if (TerritoryList.Count == 0)
                {
                    this.txtAreaNoresult.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.txtAreaNoresult.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// Requests the next page of places. The busy flag set here is cleared in
        /// on_getTerritoryList whatever the outcome.
        /// </summary>
        private void GetTerritoryList()
        {
            //转忙标志
            this.listBoxArea.SetBusyFlag();
            //请求数据
            Dictionary<string, object> param = new Dictionary<string, object>();
            //用户ID
            param["userID"] = (Utils.session("User") as Dictionary<string, object>)["userID"];
            //全局数据
            List<object> TerritoryList = VAR("TerritoryList") as List<object>;
            if (TerritoryList == null)
            {
                TerritoryList = new List<object>();
                VAR("TerritoryList", TerritoryList);
            }
            // Start is the number of full pages already cached: 40 entries send 2, and 25 send 1
            // because of integer division. An empty cache sends 0, the same value 0 / 20 gives.
            if (TerritoryList.Count == 0)
            {
                param["start"] = 0;
            }
            else
            {
                param["start"] = TerritoryList.Count / My_Area_LIST_PAGE_SIZ;
            }
            ShowProgressBar("正在加载数据...");
            param["pageSize"] = My_Area_LIST_PAGE_SIZ;
            WebApi.Instance.getTerritoryList(param, on_getTerritoryList);
        }

       
        /// <summary>
        /// Appends each returned place to the cache and the panel in the same order, so the cache
        /// can replay the panel later. Data that is null or not a list counts as an empty page, and
        /// it still updates the no-result text and the flag.
        /// </summary>
        void on_getTerritoryList(Dictionary<string, object> param)
        {
            CloseProgressBar();
            if (CheckLoadedData(param))
            {
                List<object> TerritoryList = VAR("TerritoryList") as List<object>;//全局数据
                List<object> data = param["data"] as List<object>;
                if (data == null)
                {
                    data = new List<object>();

                }
                foreach (Dictionary<string, object> d in data)
                {
                    TerritoryList.Add(d);//全局数据
                    //行数据绑定（新增的数据）
                    listBoxArea.AddChild(this.CreateElement("listBoxAreaTemplate", QKClassHelp.Create<MyArea>(d)));
                }
                if (TerritoryList.Count == 0)
                {

                    this.txtAreaNoresult.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.txtAreaNoresult.Visibility = System.Windows.Visibility.Collapsed;
                }

                // A hasNext of "0" stores "1", which stops listBoxArea_BeginLoadData from
                // fetching; any other value stores "0". hasNext is read only after CheckLoadedData
                // passes.
                if (param["hasNext"].ToString() == "0")//没有数据时
                {
                    VAR("TerritoryList_no_next", "1");//全局数据
                }
                else
                {
                    VAR("TerritoryList_no_next", "0");
                }



            }
            // Sits outside the success check so that a failed response still releases the panel's
            // busy state.
            listBoxArea.ClearBusyFlag();
        }
        private void index_1_reactive_load()
        {
            index_1_reload_data();
        }

        /// <summary>
        /// Refetches only while the flag is null, meaning no accepted response has arrived since
        /// the first load reset it. A flag of "0" or "1" keeps the cached rows as they are.
        /// </summary>
        private void index_1_back_load()
        {
            if (VAR("TerritoryList_no_next") == null)
            {
                GetTerritoryList();
            }
        }

        /// <summary>
        /// Raised by the panel when it wants more rows. A null flag (nothing received yet) and "0"
        /// both allow a request; only "1" blocks it.
        /// </summary>
        private void listBoxArea_BeginLoadData(object sender, EventArgs e)
        {
            if (VAR("TerritoryList_no_next") as string != "1")
            {
                GetTerritoryList();
            }
        }
        #endregion

        #region CheckInList
        /// <summary>
        /// Feed tab start resets the hasNext flag, the cache and the page counter to 0. It then
        /// clears the panel and requests page 0.
        /// </summary>
        private void index_0_first_load()
        {

            VAR("ActionList_no_next", null);
            VAR("ActionList", null);
            VAR("ActionList_pagenum", 0);
            //取得页面上所有数据
            this.listBoxCheckIn.Children.Clear();
            index_0_reload_data();
            GetCheckInList();
        }
        /// <summary>
        /// Replays the cached feed dictionaries as new Feed rows. As on the other tabs, the
        /// empty-result text shows only for a cache that exists but is empty.
        /// </summary>
        private void index_0_reload_data()
        {
            //给UI附数据
            List<object> ActionList = VAR("ActionList") as List<object>;
            if (ActionList != null)
            {
                foreach (Dictionary<string, object> d in ActionList)
                {
                    //行数据绑定（新增的数据）
                    listBoxCheckIn.AddChild(this.CreateElement("listBoxCheckInTemplate", QKClassHelp.Create<Feed>(d)));
                }
                if (ActionList.Count == 0)
                {

                    this.txtActionsNoResult.Visibility = Visibility.Visible;
                }
                else
                {
                    this.txtActionsNoResult.Visibility = Visibility.Collapsed;
                }
            }
        }
        private void index_0_reactive_load()
        {
            index_0_reload_data();
        }

        /// <summary>
        /// Same rule as the territory tab: fetch again only while no accepted response has set
        /// ActionList_no_next.
        /// </summary>
        private void index_0_back_load()
        {
            if (VAR("ActionList_no_next") == null)
            {
                GetCheckInList();
            }
        }
        /// <summary>
        /// Builds the feed request from userID, page, startID, timeStamp and pageSize. The page
        /// counter moves on when the request is sent, not when the answer arrives, so a request
        /// whose response is rejected still uses up a page number.
        /// </summary>
        private void GetCheckInList()
        {
            //转忙标志
            this.listBoxCheckIn.SetBusyFlag();
            //请求数据
            Dictionary<string, object> param = new Dictionary<string, object>();
            //用户ID
            param["userID"] = (Utils.session("User") as Dictionary<string, object>)["userID"];
            //全局数据
            List<object> ActionList = VAR("ActionList") as List<object>;
            if (ActionList == null)
            {
                ActionList = new List<object>();
                VAR("ActionList", ActionList);
            }
            // The feed tab counts pages itself instead of deriving them from the list length. The
            // stored number is sent and then advanced, so the first request sends page 0, the next
            // page 1, and so on. index_0_first_load resets it to 0; one never stored reads 0 too.
            var pagenum = Utils.intval(VAR("ActionList_pagenum"));
            param["page"] = pagenum;
            VAR("ActionList_pagenum", ++pagenum);

            // An empty cache marks the first request, which sends 0 for both startID and
            // timeStamp. Later requests send the feedID and time of the last cached feed.
            if (ActionList.Count == 0)
            {
                param["startID"] = 0;
                param["timeStamp"] = 0;
            }
            else
            {
                //后台要求传上次最后显示的feed信息，来按照次序取到feed list，因为feed list ID不是单调递增
                Dictionary<string, object> last = ActionList.Last() as Dictionary<string, object>;
                param["startID"] = last["feedID"];
                param["timeStamp"] = last["time"];
            }
            ShowProgressBar("正在加载数据...");
            param["pageSize"] = My_FEED_LIST_PAGE_SIZ;
            WebApi.Instance.getUserFeedList2(param, on_GetCheckInList);
        }

       
        /// <summary>
        /// Reads the feeds from data.feeds, whereas the territory and fan callbacks treat data
        /// itself as the list. A missing or non-list feeds value counts as an empty page.
        /// </summary>
        void on_GetCheckInList(Dictionary<string, object> param)
        {
            CloseProgressBar();
            if (CheckLoadedData(param))
            {
                List<object> ActionList = VAR("ActionList") as List<object>;//全局数据
                List<object> data = (param["data"] as Dictionary<string, object>)["feeds"] as List<object>;
                if (data == null)
                {

                    data = new List<object>();
                }
                foreach (Dictionary<string, object> d in data)
                {
                    ActionList.Add(d);//全局数据
                    //行数据绑定（新增的数据）
                    listBoxCheckIn.AddChild(this.CreateElement("listBoxCheckInTemplate", QKClassHelp.Create<Feed>(d)));
                }
                if (ActionList.Count == 0)
                {

                    this.txtActionsNoResult.Visibility = Visibility.Visible;
                }
                else
                {
                    this.txtActionsNoResult.Visibility = Visibility.Collapsed;
                }

                // Records hasNext for listBoxCheckIn_BeginLoadData and index_0_back_load, with the
                // same "0" to "1" mapping as the territory tab.
                if (param["hasNext"].ToString() == "0")//没有数据时
                {
                    VAR("ActionList_no_next", "1");//全局数据
                }
                else
                {
                    VAR("ActionList_no_next", "0");
                }


            }
            // Released even when CheckLoadedData fails, so the panel can ask for data again.
            listBoxCheckIn.ClearBusyFlag();
        }

        /// <summary>
        /// Requests the next feed page unless the last accepted response reported no further data.
        /// </summary>
        private void listBoxCheckIn_BeginLoadData(object sender, EventArgs e)
        {
            if (VAR("ActionList_no_next") as string != "1")
            {
                GetCheckInList();
            }
        }
        #endregion

        #region Fans
        /// <summary>
        /// Fan tab start follows the same reset-then-fetch order as the territory tab, using the
        /// FansList keys.
        /// </summary>
        private void index_4_first_load()
        {
            this.listBoxFans.Children.Clear();
            VAR("FansList_no_next", null);
            VAR("FansList", null);
            index_4_reload_data();
            GetFansList();
        }

        private void index_4_reactive_load()
        {
            index_4_reload_data();
        }

        private void index_4_back_load()
        {
            if (VAR("FansList_no_next") == null)
            {
                GetFansList();
            }
        }
        /// <summary>
        /// Replays cached fans as FansUser rows and toggles txtFansNoresult by whether the cache is
        /// empty; a null cache leaves both untouched.
        /// </summary>
        private void index_4_reload_data()
        {
            List<object> FansList = VAR("FansList") as List<object>;
            if (FansList != null)
            {
                foreach (Dictionary<string, object> d in FansList)
                {
                    //行数据绑定（新增的数据）
                    this.listBoxFans.AddChild(this.CreateElement("listBoxFansTemplate", QKClassHelp.Create<FansUser>(d)));
                }
                if (FansList.Count == 0)
                {
                    this.txtFansNoresult.Visibility = Visibility.Visible;
                }
                else
                {
                    this.txtFansNoresult.Visibility = Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// Paging mirrors GetTerritoryList: start is FansList.Count / 20, so 60 cached fans send
        /// start 3.
        /// </summary>
        private void GetFansList()
        {
            //转忙标志
            this.listBoxFans.SetBusyFlag();
            //请求数据
            Dictionary<string, object> param = new Dictionary<string, object>();
            //用户ID
            param["userID"] = (Utils.session("User") as Dictionary<string, object>)["userID"];
            //全局数据
            List<object> FansList = VAR("FansList") as List<object>;
            if (FansList == null)
            {
                FansList = new List<object>();
                VAR("FansList", FansList);
            }
            if (FansList.Count == 0)
            {
                param["start"] = 0;
            }
            else
            {
                param["start"] = FansList.Count / My_Fans_LIST_PAGE_SIZ;
            }
            param["pageSize"] = My_Fans_LIST_PAGE_SIZ;
            ShowProgressBar("正在加载数据...");
            WebApi.Instance.getFansList(param, on_getFansList);
        }

        /// <summary>
        /// Appends each returned fan to the cache and the panel. Data that is null or not a list is
        /// an empty page, which can still switch on the no-result text.
        /// </summary>
        void on_getFansList(Dictionary<string, object> param)
        {
            CloseProgressBar();
            if (CheckLoadedData(param))
            {
                List<object> FansList = VAR("FansList") as List<object>;//全局数据
                List<object> data = param["data"] as List<object>;
                if (data == null)
                {

                    data = new List<object>();
                }
                foreach (Dictionary<string, object> d in data)
                {
                    FansList.Add(d);//全局数据
                    //行数据绑定（新增的数据）
                    this.listBoxFans.AddChild(this.CreateElement("listBoxFansTemplate", QKClassHelp.Create<FansUser>(d)));
                }
                if (FansList.Count == 0)
                {
                    this.txtFansNoresult.Visibility = Visibility.Visible;
                }
                else
                {
                    this.txtFansNoresult.Visibility = Visibility.Collapsed;
                }


                if (param["hasNext"].ToString() == "0")//没有数据时
                {
                    VAR("FansList_no_next", "1");//全局数据
                }
                else
                {
                    VAR("FansList_no_next", "0");
                }


            }
            // Cleared whether or not the response was accepted.
            listBoxFans.ClearBusyFlag();
        }

        private void listBoxFans_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Asks for another page of fans unless FansList_no_next is "1".
        /// </summary>
        private void listBoxFans_BeginLoadData(object sender, EventArgs e)
        {
            if (VAR("FansList_no_next") as string != "1")
            {
                GetFansList();
            }
        }


        /// <summary>
        /// Runs when a fan row's grid loads and sets its badge from the bound FansUser. Flag "3"
        /// reveals attenEachother, "2" reveals panelAttenImg, and any other value leaves both as
        /// the template defines them. A grid whose DataContext is not a FansUser is left alone.
        /// </summary>
        private void gridFansItem_Loaded(object sender, RoutedEventArgs e)
        {
            Grid g = sender as Grid;
            FansUser d = g.DataContext as FansUser;
            if (d != null)
            {
                StackPanel panelAttenImg = g.FindName("panelAttenImg") as StackPanel;
                StackPanel attenEachother = g.FindName("attenEachother") as StackPanel;

                if (d.flag.ToString() == "3")
                {
                    attenEachother.Visibility = Visibility.Visible;
                }
                else if (d.flag.ToString() == "2")
                {
                    panelAttenImg.Visibility = Visibility.Visible;
                }
            }
        }

        #endregion

        #region Atten
        /// <summary>
        /// Follow tab start clears the panel, the flag and the cache, then requests the first page.
        /// </summary>
        private void index_3_first_load()
        {
            this.listBoxConcern.Children.Clear();
            VAR("AttenList_no_next", null);
            VAR("AttenList", null);
            index_3_reload_data();
            GetAttenList();


        }
        private void index_3_reactive_load()
        {
            index_3_reload_data();
        }

        /// <summary>
        /// Fetches only while AttenList_no_next is null, as on the other paged tabs.
        /// </summary>
        private void index_3_back_load()
        {
            if (VAR("AttenList_no_next") == null)
            {
                GetAttenList();
            }
        }
        /// <summary>
        /// The follow tab has no no-result text, so this only replays the cached rows.
        /// </summary>
        private void index_3_reload_data()
        {
            List<object> AttenList = VAR("AttenList") as List<object>;
            if (AttenList != null)
            {
                foreach (Dictionary<string, object> d in AttenList)
                {
                    //行数据绑定（新增的数据）
                    this.listBoxConcern.AddChild(this.CreateElement("listBoxConcernTemplate", QKClassHelp.Create<AttenUser>(d)));
                }
            }
        }
        /// <summary>
        /// Start is AttenList.Count / 20, so a cache of 20 users asks for start 1.
        /// </summary>
        private void GetAttenList()
        {
            //转忙标志
            this.listBoxConcern.SetBusyFlag();
            //请求数据
            Dictionary<string, object> param = new Dictionary<string, object>();
            //用户ID
            param["userID"] =(Utils.session("User") as Dictionary<string,object>)["userID"];
            //全局数据
            List<object> AttenList = VAR("AttenList") as List<object>;
            if (AttenList == null)
            {
                AttenList = new List<object>();
                VAR("AttenList", AttenList);
            }
            if (AttenList.Count == 0)
            {
                param["start"] = 0;
            }
            else
            {
                param["start"] = AttenList.Count / My_AttenUser_LIST_PAGE_SIZ;
            }
            param["pageSize"] = My_AttenUser_LIST_PAGE_SIZ;
            ShowProgressBar("正在加载数据...");
            WebApi.Instance.getAttenList(param, on_getAttenList);
        }

       
        /// <summary>
        /// Appends the returned users to the cache and the panel and records hasNext. It sets no
        /// empty-result text.
        /// </summary>
        void on_getAttenList(Dictionary<string, object> param)
        {
            CloseProgressBar();
            if (CheckLoadedData(param))
            {
                List<object> AttenList = VAR("AttenList") as List<object>;//全局数据
                List<object> data = param["data"] as List<object>;
                if (data == null)
                {

                    data = new List<object>();
                }
                foreach (Dictionary<string, object> d in data)
                {
                    AttenList.Add(d);//全局数据
                    //行数据绑定（新增的数据）
                    this.listBoxConcern.AddChild(this.CreateElement("listBoxConcernTemplate", QKClassHelp.Create<AttenUser>(d)));
                }



                if (param["hasNext"].ToString() == "0")//没有数据时
                {
                    VAR("AttenList_no_next", "1");//全局数据
                }
                else
                {
                    VAR("AttenList_no_next", "0");
                }


            }
            listBoxConcern.ClearBusyFlag();
        }

        /// <summary>
        /// Requests more followed users unless the last accepted response reported the end.
        /// </summary>
        private void listBoxConcern_BeginLoadData(object sender, EventArgs e)
        {
            if (VAR("AttenList_no_next") as string != "1")
            {
                GetAttenList();  
            }
        }

        /// <summary>
        /// Only flag "3" changes anything here, revealing attenEachother. Every other flag leaves
        /// the row as the template defines it.
        /// </summary>
        private void gridConrenItem_Loaded(object sender, RoutedEventArgs e)
        {
            Grid g = sender as Grid;
            AttenUser d = g.DataContext as AttenUser;
            if (d != null)
            {
                StackPanel panelAttenImg = g.FindName("panelAttenImg") as StackPanel;
                StackPanel panelAtten = g.FindName("panelAtten") as StackPanel;
                StackPanel attenEachother = g.FindName("attenEachother") as StackPanel;

                if (d.flag.ToString() == "3")
                {
                    attenEachother.Visibility = Visibility.Visible;
                }
            }
        }
        #endregion
        #region Tips
        /// <summary>
        /// Shows strState in popupState for about two seconds. Each call creates its own timer,
        /// which stops itself on its first tick and closes the popup. A second call within two
        /// seconds is therefore closed by the first call's timer.
        /// </summary>
        void ShowState(string strState)
        {
            txtState.Text = strState;
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(2);
            timer.Tick += (s, e) =>
                {
                    DispatcherTimer t = s as DispatcherTimer;
                    t.Stop();
                    popupState.IsOpen = false;
                };
            popupState.IsOpen = true;
            timer.Start();
        }
        #endregion

        private void ApplicationBarRefresh_Click(object sender, EventArgs e)
        {
            this.Reload();
        }

        /// <summary>
        /// The tapped StackPanel's Tag carries the MyStamp. Its raw OriginalData and the label "我的"
        /// are handed to StampDetailChildWindow.
        /// </summary>
        private void StackPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var stamp=(sender as StackPanel).Tag as MyStamp;
            StampDetailChildWindow stampDetail = new StampDetailChildWindow(stamp.OriginalData, "我的");
            stampDetail.Open();
        }

        /// <summary>
        /// Navigation is blocked while the full-size photo viewer is open, and the callback given
        /// to Open re-enables it. The image's Tag supplies the URL as a string.
        /// </summary>
        private void imgFeed_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ZALDATIA.NavigationService.CanNavigate = false;
            Image img = sender as Image;
            new BrowserBigPhotoChildWindow { Url = img.Tag as string }.Open(() => { ZALDATIA.NavigationService.CanNavigate = true; });
        }

        /// <summary>
        /// A tap on a fan row's panelAttenImg adds that fan to the user's follows.
        /// </summary>
        private void panelAttenImg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AddAtten(sender);
        }

        /// <summary>
        /// Sends addAtten for the FansUser bound to the tapped panel, and handles the reply on the
        /// UI thread through Dispatcher.BeginInvoke. A response of "1" offers a retry. Accepting
        /// calls AddAtten again with the same panel and returns; declining falls through to the
        /// usual CheckLoadedData handling.
        /// </summary>
        private void AddAtten(object sender)
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            var stackPanel = sender as StackPanel;
            param["userID"] = (stackPanel.DataContext as FansUser).userID;
            ShowProgressBar("正在添加关注...");
            WebApi.Instance.addAtten(param, (Dictionary<string, object> p) =>
            {
                Dispatcher.BeginInvoke(() =>
                {
                    string response = p["response"] as string;
                    if (response == "1" && MessageBox.Show("连接超时，是否重试？", "确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        this.AddAtten(sender);
                        return;
                    }
                    if (this.CheckLoadedData(p))
                    {
                        // On success the parent grid is searched for the two badges. The flag
                        // becomes "3" both on the model and in its OriginalData, and the mutual
                        // badge replaces the add panel, matching what gridFansItem_Loaded shows
                        // for flag "3".
                        Grid grid = stackPanel.Parent as Grid;
                        StackPanel panelAttenImg = grid.FindName("panelAttenImg") as StackPanel;
                        StackPanel attenEachother = grid.FindName("attenEachother") as StackPanel;
                        (stackPanel.DataContext as FansUser).OriginalData["flag"] = "3";
                        (stackPanel.DataContext as FansUser).flag = "3";
                        attenEachother.Visibility = System.Windows.Visibility.Visible;

                        panelAttenImg.Visibility = System.Windows.Visibility.Collapsed;


                        this.ShowState("加关注成功");
                        this.CloseProgressBar();
                    }
                    else
                        this.CloseProgressBar();
                });
            });
        }

        

        /// <summary>
        /// Fills a feed row's headline through StringExtention.StringCut, with segments chosen by
        /// the Feed type. Type "4" gives nickname, "@", place, "签到"; "18" gives nickname, "成为",
        /// place, "地主"; "19" gives nickname, "开荒", place; other types give nickname, "@", place.
        /// Inlines are cleared first so a repeated Loaded does not add a second copy.
        /// </summary>
        private void TextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            TextBlock txt = sender as TextBlock;
            Feed model = txt.DataContext as Feed;
            txt.Inlines.Clear();
            if (model.type.ToString() == "4") { StringExtention.StringCut(txt, new string[] { model.nickName.ToString(), "@", model.poiName.ToString(), "签到" }); }
            else if (model.type.ToString() == "18") { StringExtention.StringCut(txt, new string[] { model.nickName.ToString(), "成为", model.poiName.ToString(), "地主" }); }
            else if (model.type.ToString() == "19") { StringExtention.StringCut(txt, new string[] { model.nickName.ToString(), "开荒", model.poiName.ToString() }); }
            else if (model.type.ToString() == "17")
            {
                // Type "17" also writes txtMsg, found through the headline's parent. It joins the
                // first descs entry with ",获得", msg and "游票", so msg 5 gives text ending in
                // ",获得5游票".
                StringExtention.StringCut(txt, new string[] { model.nickName.ToString(), "获得游票" });
                var item = txt.Parent as FrameworkElement;
                TextBlock txtMsg = item.FindName("txtMsg") as TextBlock;
                txtMsg.Text = (model.descs as List<object>).FirstOrDefault() as string + ",获得" + model.msg + "游票";
            }
            else StringExtention.StringCut(txt, new string[] { model.nickName.ToString(), "@", model.poiName.ToString() });
        }
    }
}
