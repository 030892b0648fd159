/*
 * Searches for places by keyword and shows the results as a list. Pressing Enter in the search box
 * calls SearchPoi, which sends the keyword and page size through WebApi.Instance.searchPoi while a
 * progress bar is shown. The reply is handled by on_searchPoi, which stores the returned pois
 * under the page variable around_pois. index_0_reload_data then rebuilds the list from that
 * variable, creating one templated item bound to a Poi for each entry. First load and reactivation
 * both redraw from around_pois, so results that are already stored reappear, and Poi's getters
 * turn raw values into image paths and display text for the bindings.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Linq;

namespace ZALDATIA.Pages.Main.Place
{
    public partial class Search : BasePage
    {
        /// <summary>
        /// Sent as the result count for each search request.
        /// </summary>
        const int search_result_page_size = 30;

        public Search()
        {
            InitializeComponent();

            SetAutoSaveControlList(pivot
                                    , txtSearch);
        }

        /// <summary>
        /// Only pivot index 0 is handled; any other index or status ends the app.
        /// </summary>
        protected override void OnPageLoad(int status, int index)
        {
            // 热门地点
            if (index == 0)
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
            else
            {
                Utils.app_die();
            }
        }

        private void index_0_first_load()
        {
            // Only first load clears the keyword. Reactivation keeps the typed text, and both
            // paths redraw the results from around_pois.
            txtSearch.Text = "";
            index_0_reload_data();
        }

        private void index_0_reactive_load()
        {
            index_0_reload_data();
        }

        private void index_0_reload_data()
        {
            // Reads the list saved by on_searchPoi. The as cast gives null when nothing is stored
            // or the value is not a List<object>, and then the whole block is skipped.
            List<object> pois = VAR("around_pois") as List<object>;
            if(pois != null)
            {
                // List 中都是 Dictionary
                IEnumerable<Poi> qpois = pois.Select(c => QKClassHelp.Create<Poi>(c));
                // qpois is a deferred LINQ query, so Create runs while the loop enumerates it.
                // Clearing the children first stops items from an earlier search from staying
                // above the new ones.
                listBoxPlace.Children.Clear();
                foreach(Poi poi in qpois)
                {
                    // Items are appended in the order the server returned them.
                    CreatePoiItem(poi);
                }

                // An empty list shows the no-result text; a missing around_pois value leaves the
                // page unchanged.
                if (qpois.Count() == 0)
                {
                    txtNoresult.Visibility = Visibility.Visible;
                }
                else
                {
                    txtNoresult.Visibility = Visibility.Collapsed;
                }
                
                // 设置标题
                itemSearch.Header = "搜索结果";
                // 加载显示底部文本
                headContentDeveloping.Visibility = Visibility.Visible;
            }
        }

        private void CreatePoiItem(Poi poi)
        {
            // Each call loads a fresh copy of the page resource keyed template. If its root is not
            // a ListBoxItem, item is null and setting DataContext throws.
            DataTemplate myDataTemplate = Resources["template"] as DataTemplate;
            ListBoxItem item = myDataTemplate.LoadContent() as ListBoxItem;
            item.DataContext = poi;

            // 添加元素
            listBoxPlace.AddChild(item);
        }

        /// <summary>
        /// Nothing is redrawn on back navigation, so the list built before leaving stays as it was.
        /// </summary>
        private void index_0_back_load()
        {
            
        }

        /// <summary>
        /// Enter moves focus to the page before searching.
        /// </summary>
        private void txtSearch_KeyUp(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Enter)
            {
                this.Focus();
                SearchPoi();
            }
        }

        private void SearchPoi()
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            // The text is sent as typed, and an empty keyword is not rejected here.
            param["kWord"] = txtSearch.Text;
            param["count"] = search_result_page_size;

            // on_searchPoi closes this bar as its first step, and a retry opens a new one through
            // this line.
            ShowProgressBar("正在搜索...");
            WebApi.Instance.searchPoi(param, on_searchPoi);
        }

        private void on_searchPoi(Dictionary<string, object> param)
        {
            // 无论成功还是失败,都要关闭提示框
            CloseProgressBar();

            // A response of "1" means a timeout; retrying on OK reruns the same search, and Cancel
            // falls through to CheckLoadedData, which shows the time-out message.
            string response = param["response"] as string;
            // 网络连接超时
            if (response == "1" && MessageBox.Show("连接超时，是否重试？", "确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                SearchPoi();
            }
            else if (CheckLoadedData(param))
            {
                // data 字段
                Dictionary<string, object> data = param["data"] as Dictionary<string, object>;

                // 保存附近地点数据
                VAR("around_pois", data["pois"]);
                // The new result list replaces whatever was stored before. Because reload reads
                // from that stored value, the results survive reactivation of the page.
                index_0_reload_data();
            }
        }

        private void hyperlinkButtonDeleloping_Click(object sender, RoutedEventArgs e)
        {
            // EscapeDataString keeps spaces or & in the keyword from breaking the query string;
            // for example "a b" is sent as "a%20b".
            NavigateTo("/page/Main/Developing.xaml?DevelopeName=" + Uri.EscapeDataString(txtSearch.Text));
        }


        /// <summary>
        /// Instances are built by QKClassHelp.Create from each result dictionary. The typeID,
        /// checkInCount, distance and actType getters return formatted strings, not the values that
        /// were set, so reading one back does not give the raw server value.
        /// </summary>
        public class Poi : QKBaseClass
        {
            public object poiID { get; set; }

            private object _typeId;
            public object typeID
            {
                get 
                {
                    // Builds an image path from the type id, e.g. type 3 gives poitype_3.png.
                    return string.Format("/ZALDATIA;component/resource/poitype_{0}.png", _typeId);
                }
                set
                {
                    _typeId = value;
                }
            }

            public object poiName { get; set; }
            public object address { get; set; }

            private object _checkInCount;
            public object checkInCount
            {
                get 
                {
                    // For example, 12 gives " 12人来过", including the leading space.
                    return string.Format(" {0}人来过", _checkInCount);
                }
                set
                {
                    _checkInCount = value;
                }
            }

            private object _distance;
            public object distance
            {
                get
                {
                    // Shown text, e.g. 250 becomes "距离250米".
                    return string.Format("距离{0}米", _distance);
                }
                set
                {
                    _distance = value;
                }
            }

            public object isUsual { get; set; }

            // 地点对应的活动,字符串到字符串的转换
            private object _actType;
            public object actType
            {
                get
                {
                    string result = string.Empty;

                    // Maps the code to an icon name; any other value, including non-strings,
                    // yields an empty name before ".png".
                    switch (_actType as string)
                    {
                        case "1":
                            result = "hot";
                            break;
                        case "2":
                            result = "money";
                            break;
                        case "3":
                            result = "gift";
                            break;
                        default:
                            break;
                    }

                    // For example, "3" gives /ZALDATIA;component/resource/gift.png, while an
                    // integer 3 gives /ZALDATIA;component/resource/.png because the as string cast
                    // yields null.
                    return string.Format("/ZALDATIA;component/resource/{0}.png", result);
                }
                set
                {
                    _actType = value;
                }
            }
        }
    }
}
