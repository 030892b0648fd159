/*
 * Drives a form page for adding a new point of interest: the user types a name, an address and an
 * optional phone number, picks a two-level category from built-in tables, and the form is checked
 * and posted through WebApi.Instance.addPoi. The constructor fills a parent and a child category
 * table linked by parentId, then hooks field_Changed so every edit is mirrored into page state
 * through VAR; reload_field reads those values back when the page is reactivated, with skip_event
 * muting the mirroring during the restore. Tapping the type box opens a full-screen overlay of
 * parent categories; choosing one reveals its children, and choosing a child stores typeID and
 * subTypeID, fills the type box and closes the overlay, while the back key closes the overlay
 * layers one at a time. btnSave_Click validates, disables the first application bar button and
 * sends the request, and on_addPoi handles the reply, navigating to the place page for the new
 * poiID when the response passes CheckLoadedData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Text.RegularExpressions;

namespace ZALDATIA.Pages.Main.Place
{
    public partial class Developing : BasePage
    {
        /// <summary>
        /// Top-level categories shown first in the picker; each has parentId 0 and an id that is
        /// one less than the id of its first child. The list is filled once in the constructor and
        /// never changed afterwards, so it can be bound directly as an ItemsSource.
        /// </summary>
        private List<PoiType> parentPoiTypeList = new List<PoiType>();
        /// <summary>
        /// Every subcategory of every parent in one flat list; poiTypeParentList_SelectionChanged
        /// picks out one parent's rows by matching parentId against the tapped parent's id. Like
        /// the parent list, it is only written in the constructor.
        /// </summary>
        private List<PoiType> childPoiTypeList = new List<PoiType>();
        /// <summary>
        /// True only while reload_field is pushing saved text back into the boxes, so field_Changed
        /// does not write the boxes back into VAR halfway through a restore.
        /// </summary>
        private bool skip_event;

        /// <summary>
        /// Builds both category tables and then wires the change handlers; nothing here reads VAR
        /// or GET, which is left to OnPageLoad.
        /// </summary>
        public Developing()
        {
            // Has to run before anything else here, because it creates the named controls
            // (txtName, pivot, gridPoiType and the rest) that the handler wiring at the end of the
            // constructor and every other method use.
            InitializeComponent();

            // Each entry's url points to an icon resource in the ZALDATIA assembly whose file name
            // is ic_poitype_ followed by the entry's own id, so entry 20 uses ic_poitype_20.png;
            // the same pattern holds for every child row below.
            parentPoiTypeList.Add(new PoiType() { parentId = 0, id = 1, msg = "文化教育", url = "/ZALDATIA;component/resource/icon/ic_poitype_1.png" });
            parentPoiTypeList.Add(new PoiType() { parentId = 0, id = 20, msg = "办公住宿", url = "/ZALDATIA;component/resource/icon/ic_poitype_20.png" });
            parentPoiTypeList.Add(new PoiType() { parentId = 0, id = 25, msg = "政府机关", url = "/ZALDATIA;component/resource/icon/ic_poitype_25.png" });
            parentPoiTypeList.Add(new PoiType() { parentId = 0, id = 32, msg = "路桥设施", url = "/ZALDATIA;component/resource/icon/ic_poitype_32.png" });
            parentPoiTypeList.Add(new PoiType() { parentId = 0, id = 40, msg = "交通运输", url = "/ZALDATIA;component/resource/icon/ic_poitype_40.png" });
            parentPoiTypeList.Add(new PoiType() { parentId = 0, id = 49, msg = "生活服务", url = "/ZALDATIA;component/resource/icon/ic_poitype_49.png" });
            parentPoiTypeList.Add(new PoiType() { parentId = 0, id = 72, msg = "美食餐饮", url = "/ZALDATIA;component/resource/icon/ic_poitype_72.png" });
            parentPoiTypeList.Add(new PoiType() { parentId = 0, id = 96, msg = "运动健身", url = "/ZALDATIA;component/resource/icon/ic_poitype_96.png" });
            parentPoiTypeList.Add(new PoiType() { parentId = 0, id = 113, msg = "酒店宾馆", url = "/ZALDATIA;component/resource/icon/ic_poitype_113.png" });
            parentPoiTypeList.Add(new PoiType() { parentId = 0, id = 123, msg = "购物场所", url = "/ZALDATIA;component/resource/icon/ic_poitype_123.png" });
            parentPoiTypeList.Add(new PoiType() { parentId = 0, id = 142, msg = "休闲娱乐", url = "/ZALDATIA;component/resource/icon/ic_poitype_142.png" });
            parentPoiTypeList.Add(new PoiType() { parentId = 0, id = 159, msg = "旅游景点", url = "/ZALDATIA;component/resource/icon/ic_poitype_159.png" });

            // Children are grouped by parent: each parent's children take the ids between it and
            // the next parent id, for example parent 1 owns ids 2 to 19 (18 rows) and parent 20
            // owns 21 to 24. Ids 180 to 199 are not used.
            childPoiTypeList.Add(new PoiType() { parentId = 1, id = 2, msg = "中小学校", url = "/ZALDATIA;component/resource/icon/ic_poitype_2.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 1, id = 3, msg = "大学院校", url = "/ZALDATIA;component/resource/icon/ic_poitype_3.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 1, id = 4, msg = "科研院所", url = "/ZALDATIA;component/resource/icon/ic_poitype_4.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 1, id = 5, msg = "幼儿园", url = "/ZALDATIA;component/resource/icon/ic_poitype_5.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 1, id = 6, msg = "图书馆", url = "/ZALDATIA;component/resource/icon/ic_poitype_6.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 1, id = 7, msg = "青少年宫", url = "/ZALDATIA;component/resource/icon/ic_poitype_7.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 1, id = 8, msg = "文化宫", url = "/ZALDATIA;component/resource/icon/ic_poitype_8.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 1, id = 9, msg = "科技馆", url = "/ZALDATIA;component/resource/icon/ic_poitype_9.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 1, id = 10, msg = "美术馆", url = "/ZALDATIA;component/resource/icon/ic_poitype_10.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 1, id = 11, msg = "文化媒体", url = "/ZALDATIA;component/resource/icon/ic_poitype_11.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 1, id = 12, msg = "培训中心", url = "/ZALDATIA;component/resource/icon/ic_poitype_12.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 1, id = 13, msg = "技术类学校", url = "/ZALDATIA;component/resource/icon/ic_poitype_13.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 1, id = 14, msg = "艺术学院", url = "/ZALDATIA;component/resource/icon/ic_poitype_14.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 1, id = 15, msg = "特殊教育", url = "/ZALDATIA;component/resource/icon/ic_poitype_15.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 1, id = 16, msg = "资质认证", url = "/ZALDATIA;component/resource/icon/ic_poitype_16.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 1, id = 17, msg = "成人教育", url = "/ZALDATIA;component/resource/icon/ic_poitype_17.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 1, id = 18, msg = "出国留学", url = "/ZALDATIA;component/resource/icon/ic_poitype_18.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 1, id = 19, msg = "其他", url = "/ZALDATIA;component/resource/icon/ic_poitype_19.png" });

            childPoiTypeList.Add(new PoiType() { parentId = 20, id = 21, msg = "商务会馆", url = "/ZALDATIA;component/resource/icon/ic_poitype_21.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 20, id = 22, msg = "办公大厦", url = "/ZALDATIA;component/resource/icon/ic_poitype_22.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 20, id = 23, msg = "居民小区", url = "/ZALDATIA;component/resource/icon/ic_poitype_23.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 20, id = 24, msg = "其他", url = "/ZALDATIA;component/resource/icon/ic_poitype_24.png" });

            childPoiTypeList.Add(new PoiType() { parentId = 25, id = 26, msg = "税务", url = "/ZALDATIA;component/resource/icon/ic_poitype_26.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 25, id = 27, msg = "法检院", url = "/ZALDATIA;component/resource/icon/ic_poitype_27.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 25, id = 28, msg = "公安机关", url = "/ZALDATIA;component/resource/icon/ic_poitype_28.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 25, id = 29, msg = "领事馆", url = "/ZALDATIA;component/resource/icon/ic_poitype_29.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 25, id = 30, msg = "福利机构", url = "/ZALDATIA;component/resource/icon/ic_poitype_30.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 25, id = 31, msg = "其他", url = "/ZALDATIA;component/resource/icon/ic_poitype_31.png" });

            childPoiTypeList.Add(new PoiType() { parentId = 32, id = 33, msg = "高速公路服务区", url = "/ZALDATIA;component/resource/icon/ic_poitype_33.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 32, id = 34, msg = "一般公路收费站", url = "/ZALDATIA;component/resource/icon/ic_poitype_34.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 32, id = 35, msg = "桥梁收费站", url = "/ZALDATIA;component/resource/icon/ic_poitype_35.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 32, id = 36, msg = "加油站", url = "/ZALDATIA;component/resource/icon/ic_poitype_36.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 32, id = 37, msg = "道路", url = "/ZALDATIA;component/resource/icon/ic_poitype_37.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 32, id = 38, msg = "铁路", url = "/ZALDATIA;component/resource/icon/ic_poitype_38.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 32, id = 39, msg = "其他", url = "/ZALDATIA;component/resource/icon/ic_poitype_39.png" });

            childPoiTypeList.Add(new PoiType() { parentId = 40, id = 41, msg = "机场", url = "/ZALDATIA;component/resource/icon/ic_poitype_41.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 40, id = 42, msg = "火车站", url = "/ZALDATIA;component/resource/icon/ic_poitype_42.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 40, id = 43, msg = "长途客运站", url = "/ZALDATIA;component/resource/icon/ic_poitype_43.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 40, id = 44, msg = "港口、码头、轮渡", url = "/ZALDATIA;component/resource/icon/ic_poitype_44.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 40, id = 45, msg = "城市地铁站", url = "/ZALDATIA;component/resource/icon/ic_poitype_45.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 40, id = 46, msg = "公交车站", url = "/ZALDATIA;component/resource/icon/ic_poitype_46.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 40, id = 47, msg = "物流", url = "/ZALDATIA;component/resource/icon/ic_poitype_47.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 40, id = 48, msg = "其他", url = "/ZALDATIA;component/resource/icon/ic_poitype_48.png" });

            childPoiTypeList.Add(new PoiType() { parentId = 49, id = 50, msg = "洗衣", url = "/ZALDATIA;component/resource/icon/ic_poitype_50.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 49, id = 51, msg = "美容美发", url = "/ZALDATIA;component/resource/icon/ic_poitype_51.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 49, id = 52, msg = "邮政储蓄", url = "/ZALDATIA;component/resource/icon/ic_poitype_52.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 49, id = 53, msg = "汽车销售租赁维修", url = "/ZALDATIA;component/resource/icon/ic_poitype_53.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 49, id = 54, msg = "银行信用社", url = "/ZALDATIA;component/resource/icon/ic_poitype_54.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 49, id = 55, msg = "城市快递", url = "/ZALDATIA;component/resource/icon/ic_poitype_55.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 49, id = 56, msg = "当铺", url = "/ZALDATIA;component/resource/icon/ic_poitype_56.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 49, id = 57, msg = "自助银行", url = "/ZALDATIA;component/resource/icon/ic_poitype_57.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 49, id = 58, msg = "证券", url = "/ZALDATIA;component/resource/icon/ic_poitype_58.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 49, id = 59, msg = "保险", url = "/ZALDATIA;component/resource/icon/ic_poitype_59.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 49, id = 60, msg = "综合医院", url = "/ZALDATIA;component/resource/icon/ic_poitype_60.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 49, id = 61, msg = "药房", url = "/ZALDATIA;component/resource/icon/ic_poitype_61.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 49, id = 62, msg = "医疗保健", url = "/ZALDATIA;component/resource/icon/ic_poitype_62.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 49, id = 63, msg = "电信", url = "/ZALDATIA;component/resource/icon/ic_poitype_63.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 49, id = 64, msg = "邮局", url = "/ZALDATIA;component/resource/icon/ic_poitype_64.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 49, id = 65, msg = "消防局", url = "/ZALDATIA;component/resource/icon/ic_poitype_65.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 49, id = 66, msg = "旅行社", url = "/ZALDATIA;component/resource/icon/ic_poitype_66.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 49, id = 67, msg = "报社出版社", url = "/ZALDATIA;component/resource/icon/ic_poitype_67.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 49, id = 68, msg = "宠物相关", url = "/ZALDATIA;component/resource/icon/ic_poitype_68.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 49, id = 69, msg = "公厕", url = "/ZALDATIA;component/resource/icon/ic_poitype_69.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 49, id = 70, msg = "墓地", url = "/ZALDATIA;component/resource/icon/ic_poitype_70.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 49, id = 71, msg = "其他", url = "/ZALDATIA;component/resource/icon/ic_poitype_71.png" });

            // Parent 72 has the largest group: ids 73 to 95 here plus ids 200 to 213 appended
            // further down, 37 rows in all.
            childPoiTypeList.Add(new PoiType() { parentId = 72, id = 73, msg = "江浙", url = "/ZALDATIA;component/resource/icon/ic_poitype_73.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 72, id = 74, msg = "川菜", url = "/ZALDATIA;component/resource/icon/ic_poitype_74.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 72, id = 75, msg = "鲁菜", url = "/ZALDATIA;component/resource/icon/ic_poitype_75.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 72, id = 76, msg = "湖北菜", url = "/ZALDATIA;component/resource/icon/ic_poitype_76.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 72, id = 77, msg = "粤菜", url = "/ZALDATIA;component/resource/icon/ic_poitype_77.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 72, id = 78, msg = "新疆/清真", url = "/ZALDATIA;component/resource/icon/ic_poitype_78.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 72, id = 79, msg = "北京菜", url = "/ZALDATIA;component/resource/icon/ic_poitype_79.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 72, id = 80, msg = "湘菜", url = "/ZALDATIA;component/resource/icon/ic_poitype_80.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 72, id = 81, msg = "东北菜", url = "/ZALDATIA;component/resource/icon/ic_poitype_81.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 72, id = 82, msg = "西北菜", url = "/ZALDATIA;component/resource/icon/ic_poitype_82.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 72, id = 83, msg = "云南菜", url = "/ZALDATIA;component/resource/icon/ic_poitype_83.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 72, id = 84, msg = "贵州菜", url = "/ZALDATIA;component/resource/icon/ic_poitype_84.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 72, id = 85, msg = "素菜", url = "/ZALDATIA;component/resource/icon/ic_poitype_85.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 72, id = 86, msg = "火锅", url = "/ZALDATIA;component/resource/icon/ic_poitype_86.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 72, id = 87, msg = "海鲜", url = "/ZALDATIA;component/resource/icon/ic_poitype_87.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 72, id = 88, msg = "小吃快餐", url = "/ZALDATIA;component/resource/icon/ic_poitype_88.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 72, id = 89, msg = "日本料理", url = "/ZALDATIA;component/resource/icon/ic_poitype_89.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 72, id = 90, msg = "韩国料理", url = "/ZALDATIA;component/resource/icon/ic_poitype_90.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 72, id = 91, msg = "东南亚菜", url = "/ZALDATIA;component/resource/icon/ic_poitype_91.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 72, id = 92, msg = "西餐", url = "/ZALDATIA;component/resource/icon/ic_poitype_92.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 72, id = 93, msg = "自助餐", url = "/ZALDATIA;component/resource/icon/ic_poitype_93.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 72, id = 94, msg = "面包甜点", url = "/ZALDATIA;component/resource/icon/ic_poitype_94.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 72, id = 95, msg = "其他", url = "/ZALDATIA;component/resource/icon/ic_poitype_95.png" });

            childPoiTypeList.Add(new PoiType() { parentId = 96, id = 97, msg = "健身中心", url = "/ZALDATIA;component/resource/icon/ic_poitype_97.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 96, id = 98, msg = "瑜伽", url = "/ZALDATIA;component/resource/icon/ic_poitype_98.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 96, id = 99, msg = "乒乓球馆", url = "/ZALDATIA;component/resource/icon/ic_poitype_99.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 96, id = 100, msg = "篮球场", url = "/ZALDATIA;component/resource/icon/ic_poitype_100.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 96, id = 101, msg = "高尔夫场", url = "/ZALDATIA;component/resource/icon/ic_poitype_101.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 96, id = 102, msg = "台球场", url = "/ZALDATIA;component/resource/icon/ic_poitype_102.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 96, id = 103, msg = "武术场", url = "/ZALDATIA;component/resource/icon/ic_poitype_103.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 96, id = 104, msg = "游泳馆", url = "/ZALDATIA;component/resource/icon/ic_poitype_104.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 96, id = 105, msg = "羽毛球馆", url = "/ZALDATIA;component/resource/icon/ic_poitype_105.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 96, id = 106, msg = "网球馆", url = "/ZALDATIA;component/resource/icon/ic_poitype_106.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 96, id = 107, msg = "滑雪溜冰场", url = "/ZALDATIA;component/resource/icon/ic_poitype_107.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 96, id = 108, msg = "足球场", url = "/ZALDATIA;component/resource/icon/ic_poitype_108.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 96, id = 109, msg = "保龄球馆", url = "/ZALDATIA;component/resource/icon/ic_poitype_109.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 96, id = 110, msg = "舞蹈", url = "/ZALDATIA;component/resource/icon/ic_poitype_110.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 96, id = 111, msg = "体育场馆", url = "/ZALDATIA;component/resource/icon/ic_poitype_111.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 96, id = 112, msg = "其他", url = "/ZALDATIA;component/resource/icon/ic_poitype_112.png" });

            childPoiTypeList.Add(new PoiType() { parentId = 113, id = 114, msg = "五星级酒店", url = "/ZALDATIA;component/resource/icon/ic_poitype_114.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 113, id = 115, msg = "四星级酒店", url = "/ZALDATIA;component/resource/icon/ic_poitype_115.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 113, id = 116, msg = "三星级酒店", url = "/ZALDATIA;component/resource/icon/ic_poitype_116.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 113, id = 117, msg = "经济型酒店", url = "/ZALDATIA;component/resource/icon/ic_poitype_117.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 113, id = 118, msg = "公寓式酒店", url = "/ZALDATIA;component/resource/icon/ic_poitype_118.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 113, id = 119, msg = "度假村", url = "/ZALDATIA;component/resource/icon/ic_poitype_119.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 113, id = 120, msg = "农家院", url = "/ZALDATIA;component/resource/icon/ic_poitype_120.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 113, id = 121, msg = "青年旅社", url = "/ZALDATIA;component/resource/icon/ic_poitype_121.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 113, id = 122, msg = "酒店其他", url = "/ZALDATIA;component/resource/icon/ic_poitype_122.png" });

            childPoiTypeList.Add(new PoiType() { parentId = 123, id = 124, msg = "综合商场", url = "/ZALDATIA;component/resource/icon/ic_poitype_124.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 123, id = 125, msg = "超市卖场/便利店", url = "/ZALDATIA;component/resource/icon/ic_poitype_125.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 123, id = 126, msg = "珠宝饰品", url = "/ZALDATIA;component/resource/icon/ic_poitype_126.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 123, id = 127, msg = "运动户外", url = "/ZALDATIA;component/resource/icon/ic_poitype_127.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 123, id = 128, msg = "品牌折扣店", url = "/ZALDATIA;component/resource/icon/ic_poitype_128.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 123, id = 129, msg = "家具家居", url = "/ZALDATIA;component/resource/icon/ic_poitype_129.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 123, id = 130, msg = "书店", url = "/ZALDATIA;component/resource/icon/ic_poitype_130.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 123, id = 131, msg = "食品烟草茶酒", url = "/ZALDATIA;component/resource/icon/ic_poitype_131.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 123, id = 132, msg = "服饰鞋包", url = "/ZALDATIA;component/resource/icon/ic_poitype_132.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 123, id = 133, msg = "手机通讯", url = "/ZALDATIA;component/resource/icon/ic_poitype_133.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 123, id = 134, msg = "化妆品", url = "/ZALDATIA;component/resource/icon/ic_poitype_134.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 123, id = 135, msg = "母婴儿童", url = "/ZALDATIA;component/resource/icon/ic_poitype_135.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 123, id = 136, msg = "数码家电", url = "/ZALDATIA;component/resource/icon/ic_poitype_136.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 123, id = 137, msg = "特色集市（综合市场）", url = "/ZALDATIA;component/resource/icon/ic_poitype_137.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 123, id = 138, msg = "眼镜/照相/钟表", url = "/ZALDATIA;component/resource/icon/ic_poitype_138.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 123, id = 139, msg = "菜场", url = "/ZALDATIA;component/resource/icon/ic_poitype_139.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 123, id = 140, msg = "彩票", url = "/ZALDATIA;component/resource/icon/ic_poitype_140.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 123, id = 141, msg = "其他", url = "/ZALDATIA;component/resource/icon/ic_poitype_141.png" });

            childPoiTypeList.Add(new PoiType() { parentId = 142, id = 143, msg = "咖啡厅", url = "/ZALDATIA;component/resource/icon/ic_poitype_143.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 142, id = 144, msg = "茶室", url = "/ZALDATIA;component/resource/icon/ic_poitype_144.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 142, id = 145, msg = "电影院", url = "/ZALDATIA;component/resource/icon/ic_poitype_145.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 142, id = 146, msg = "足浴按摩SPA", url = "/ZALDATIA;component/resource/icon/ic_poitype_146.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 142, id = 147, msg = "洗浴", url = "/ZALDATIA;component/resource/icon/ic_poitype_147.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 142, id = 148, msg = "剧场", url = "/ZALDATIA;component/resource/icon/ic_poitype_148.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 142, id = 149, msg = "游乐游艺", url = "/ZALDATIA;component/resource/icon/ic_poitype_149.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 142, id = 150, msg = "桌面游戏", url = "/ZALDATIA;component/resource/icon/ic_poitype_150.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 142, id = 151, msg = "酒吧", url = "/ZALDATIA;component/resource/icon/ic_poitype_151.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 142, id = 152, msg = "KTV", url = "/ZALDATIA;component/resource/icon/ic_poitype_152.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 142, id = 153, msg = "文化艺术", url = "/ZALDATIA;component/resource/icon/ic_poitype_153.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 142, id = 154, msg = "娱乐城夜总汇", url = "/ZALDATIA;component/resource/icon/ic_poitype_154.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 142, id = 155, msg = "棋牌馆", url = "/ZALDATIA;component/resource/icon/ic_poitype_155.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 142, id = 156, msg = "网吧", url = "/ZALDATIA;component/resource/icon/ic_poitype_156.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 142, id = 157, msg = "迪厅舞厅", url = "/ZALDATIA;component/resource/icon/ic_poitype_157.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 142, id = 158, msg = "DIY手工坊", url = "/ZALDATIA;component/resource/icon/ic_poitype_158.png" });

            // The last parent, 159, owns ids 160 to 179 (20 rows); everything after this block is
            // an extra entry added to an earlier parent.
            childPoiTypeList.Add(new PoiType() { parentId = 159, id = 160, msg = "岛屿", url = "/ZALDATIA;component/resource/icon/ic_poitype_160.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 159, id = 161, msg = "高山", url = "/ZALDATIA;component/resource/icon/ic_poitype_161.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 159, id = 162, msg = "流水", url = "/ZALDATIA;component/resource/icon/ic_poitype_162.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 159, id = 163, msg = "森林草原", url = "/ZALDATIA;component/resource/icon/ic_poitype_163.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 159, id = 164, msg = "奇景", url = "/ZALDATIA;component/resource/icon/ic_poitype_164.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 159, id = 165, msg = "温泉湿地", url = "/ZALDATIA;component/resource/icon/ic_poitype_165.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 159, id = 166, msg = "民俗", url = "/ZALDATIA;component/resource/icon/ic_poitype_166.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 159, id = 167, msg = "宗教", url = "/ZALDATIA;component/resource/icon/ic_poitype_167.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 159, id = 168, msg = "古镇生态", url = "/ZALDATIA;component/resource/icon/ic_poitype_168.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 159, id = 169, msg = "园林", url = "/ZALDATIA;component/resource/icon/ic_poitype_169.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 159, id = 170, msg = "建筑", url = "/ZALDATIA;component/resource/icon/ic_poitype_170.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 159, id = 171, msg = "广场街区", url = "/ZALDATIA;component/resource/icon/ic_poitype_171.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 159, id = 172, msg = "博物馆", url = "/ZALDATIA;component/resource/icon/ic_poitype_172.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 159, id = 173, msg = "动物园", url = "/ZALDATIA;component/resource/icon/ic_poitype_173.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 159, id = 174, msg = "植物园", url = "/ZALDATIA;component/resource/icon/ic_poitype_174.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 159, id = 175, msg = "游乐园", url = "/ZALDATIA;component/resource/icon/ic_poitype_175.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 159, id = 176, msg = "城市绿地", url = "/ZALDATIA;component/resource/icon/ic_poitype_176.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 159, id = 177, msg = "度假村", url = "/ZALDATIA;component/resource/icon/ic_poitype_177.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 159, id = 178, msg = "纪念馆", url = "/ZALDATIA;component/resource/icon/ic_poitype_178.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 159, id = 179, msg = "景点其他", url = "/ZALDATIA;component/resource/icon/ic_poitype_179.png" });

            // These rows reuse parentId 72, so the filter in poiTypeParentList_SelectionChanged
            // lists them after ids 73 to 95 in the same child list, keeping the order in which
            // they were added.
            childPoiTypeList.Add(new PoiType() { parentId = 72, id = 200, msg = "淮扬菜（苏）", url = "/ZALDATIA;component/resource/icon/ic_poitype_200.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 72, id = 201, msg = "福建菜（闽）", url = "/ZALDATIA;component/resource/icon/ic_poitype_201.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 72, id = 202, msg = "徽州菜（徽）", url = "/ZALDATIA;component/resource/icon/ic_poitype_202.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 72, id = 203, msg = "烧烤", url = "/ZALDATIA;component/resource/icon/ic_poitype_203.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 72, id = 204, msg = "台湾菜", url = "/ZALDATIA;component/resource/icon/ic_poitype_204.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 72, id = 205, msg = "江西菜", url = "/ZALDATIA;component/resource/icon/ic_poitype_205.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 72, id = 206, msg = "陕西菜", url = "/ZALDATIA;component/resource/icon/ic_poitype_206.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 72, id = 207, msg = "海南菜", url = "/ZALDATIA;component/resource/icon/ic_poitype_207.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 72, id = 208, msg = "内蒙菜", url = "/ZALDATIA;component/resource/icon/ic_poitype_208.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 72, id = 209, msg = "广西菜", url = "/ZALDATIA;component/resource/icon/ic_poitype_209.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 72, id = 210, msg = "天津菜", url = "/ZALDATIA;component/resource/icon/ic_poitype_210.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 72, id = 211, msg = "河南菜", url = "/ZALDATIA;component/resource/icon/ic_poitype_211.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 72, id = 212, msg = "河北菜", url = "/ZALDATIA;component/resource/icon/ic_poitype_212.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 72, id = 213, msg = "山西菜", url = "/ZALDATIA;component/resource/icon/ic_poitype_213.png" });

            // Two further additions to earlier parents: parent 142 ends up with 17 children (143
            // to 158 plus 214) and parent 49 with 23 (50 to 71 plus 215).
            childPoiTypeList.Add(new PoiType() { parentId = 142, id = 214, msg = "其他", url = "/ZALDATIA;component/resource/icon/ic_poitype_214.png" });
            childPoiTypeList.Add(new PoiType() { parentId = 49, id = 215, msg = "停车场", url = "/ZALDATIA;component/resource/icon/ic_poitype_215.png" });

            // One handler serves both the pivot's SelectionChanged and the text boxes'
            // TextChanged; this works because field_Changed takes object for its second parameter,
            // which C# accepts for either delegate type. Wiring happens after InitializeComponent,
            // so any later text assignment, including the ones in OnPageLoad and AddType, triggers
            // a save.
            pivot.SelectionChanged += new SelectionChangedEventHandler(field_Changed);
            txtAddress.TextChanged += new TextChangedEventHandler(field_Changed);
            txtName.TextChanged += new TextChangedEventHandler(field_Changed);
            txtPhoneNumber.TextChanged += new TextChangedEventHandler(field_Changed);
            txtType.TextChanged += new TextChangedEventHandler(field_Changed);
        }
        /// <summary>
        /// Copies the values field_Changed stored under the same four keys back into the text
        /// boxes; OnPageLoad calls it when the page is loaded again rather than for the first time.
        /// The category ids stored as typeID and subTypeID are not touched here, since they stay in
        /// VAR.
        /// </summary>
        private void reload_field()
        {
            // Without this flag, the first assignment below would fire field_Changed, which would
            // write the still-empty name, phone and type boxes into VAR; the next check would then
            // find "" under txtName and the saved name would be lost.
            skip_event = true;

            // Each key is restored only when VAR returns something for it, so a box keeps its
            // current text when nothing was saved under its name.
            if (VAR("txtAddress") != null)
            {
                txtAddress.Text = VAR("txtAddress") as string;
            }
            if (VAR("txtName") != null)
            {
                txtName.Text = VAR("txtName") as string;
            }
            if (VAR("txtPhoneNumber") != null)
            {
                txtPhoneNumber.Text = VAR("txtPhoneNumber") as string;
            }
            if (VAR("txtType") != null)
            {
                txtType.Text = VAR("txtType") as string;
            }

            // Cleared only after all four boxes are set, so normal edits from here on are mirrored
            // again.
            skip_event = false;
        }


        /// <summary>
        /// Snapshots all four text boxes into VAR at once on any change, so VAR always holds the
        /// whole form as it last looked, whichever box or pivot raised the event.
        /// </summary>
        private void field_Changed(object sender, object e)
        {
            // Ignores changes raised by reload_field itself; see skip_event.
            if (!skip_event)
            {
                // Each value is stored under the control's own name, which is the key reload_field
                // reads back.
                VAR("txtAddress", txtAddress.Text);

                VAR("txtName", txtName.Text);

                VAR("txtPhoneNumber", txtPhoneNumber.Text);

                VAR("txtType", txtType.Text);

            }
        }
        /// <summary>
        /// Splits page setup by load status: a first load pre-fills the name, a reactivated load
        /// restores the saved form, and any other status only runs the base handling.
        /// </summary>
        protected override void OnPageLoad(int status, int pivot_index)
        {
            base.OnPageLoad(status, pivot_index);

            // On a first load the name box is seeded from GET("DevelopeName"); because the
            // handlers are already wired, this assignment also fires field_Changed and stores the
            // whole form in VAR.
            if (status == STATUS_FIRST_LOAD)
            {
                String DevelopeName = GET("DevelopeName") as String;
                // A missing value becomes an empty string, so txtName.Text is never assigned null
                // and the name box simply starts blank.
                if (DevelopeName == null) DevelopeName = String.Empty;
                txtName.Text = DevelopeName;


            }
            else if (status == STATUS_REACTIVE_LOAD)
            {
                // Restores the fields saved by field_Changed before the page was left; the
                // selected category ids remain in VAR and are read again at save time.
                reload_field();
            }
        }
        /// <summary>
        /// 点击事件，显示底层容器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtType_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Sizes the overlay grid to the root frame's current size so the category picker
            // covers the whole screen, then shows it.
            PhoneApplicationFrame rootFrame = Application.Current.RootVisual as PhoneApplicationFrame;
            gridPoiType.Width = rootFrame.ActualWidth;
            gridPoiType.Height = rootFrame.ActualHeight;
            // The application bar is hidden while the picker is open;
            // poiTypeChildList_SelectionChanged and OnBackKeyPress are the two places that show it
            // again.
            this.ApplicationBar.IsVisible = false;
            gridPoiType.Visibility = Visibility.Visible;
            // Binds the fixed parent list; assigning the same list again on later taps leaves the
            // items unchanged.
            poiTypeParentList.ItemsSource = parentPoiTypeList;
        }
        /// <summary>
        /// 取消发布
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void btnCancle_Click(object sender, EventArgs e)
        {
            // Leaves the page through the navigation back stack without sending anything; the
            // values already in VAR are left as they are.
            NavigationService.GoBack();
        }
        /// <summary>
        /// 输入校验
        /// </summary>
        private bool Validate()
        {
            // String length counts UTF-16 characters, so a name of 20 Chinese characters passes
            // and 21 fails. There is no lower bound here; an empty name is kept from saving only
            // by TextBox_TextChanged leaving the save button disabled.
            if (txtName.Text.Length > 20)
            {
                MessageBox.Show("名称不能超过20字!");
                return false;
            }
            // Both ends are inclusive: an address of 4 or 50 characters passes, 3 or 51 shows the
            // message and stops the save. Checks run in order and the first failure returns, so
            // only one message is shown per attempt.
            if (txtAddress.Text.Length < 4 || txtAddress.Text.Length > 50)
            {
                MessageBox.Show("地址长度为4-50个字！");
                return false;
            }
            // The phone number is optional: an empty box counts as valid and skips the pattern
            // check entirely.
            if (txtPhoneNumber.Text == string.Empty)
            {
                return true;
            }
            // Anchored with ^ and $, so the whole text must match one form: 11 digits; 7 or 8
            // digits; a 3- or 4-digit area code, a hyphen and 7 or 8 digits; either of those last
            // two with a hyphen and a 1- to 4-digit extension. For example "010-12345678" and
            // "12345678-9" pass, while "123-456" and "010 12345678" fail.
            string pattern = "^((\\d{11})|((\\d{7,8})|(\\d{4}|\\d{3})-(\\d{7,8})|(\\d{4}|\\d{3})-(\\d{7,8})-(\\d{4}|\\d{3}|\\d{2}|\\d{1})|(\\d{7,8})-(\\d{4}|\\d{3}|\\d{2}|\\d{1})))$";
            // A new Regex is built on each call; the result depends only on the pattern and the
            // phone text.
            Regex regex = new Regex(pattern);
            if (!regex.IsMatch(txtPhoneNumber.Text))
            {
                MessageBox.Show("请输入正确的电话号码！");
                return false;
            }
            return true;
        }
        /// <summary>
        /// 数据整理
        /// </summary>
        void btnSave_Click(object sender, EventArgs e)
        {
            // Moves focus off the text box being edited before the fields are read and validated.
            this.Focus();
            if (Validate())
            {
                // Assumes the first application bar button is the save button; it is disabled so a
                // second tap cannot send the same request while the first is pending, and
                // on_addPoi enables it again.
                ApplicationBarIconButton btn = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
                btn.IsEnabled = false;
                // Request parameters keyed by the names addPoi receives; the phone is sent as
                // typed, including the empty string when left blank.
                Dictionary<string, Object> param = new Dictionary<string, Object>();

                param["poiName"] = txtName.Text;
                param["phone"] = txtPhoneNumber.Text;
                param["address"] = txtAddress.Text;
                // The category ids come from VAR, where poiTypeChildList_SelectionChanged wrote
                // them when a subcategory was picked, not from txtType, which only holds the
                // display label.
                param["typeID"] = VAR("typeID");
                param["subTypeID"] = VAR("subTypeID");
                // Shown until on_addPoi runs, which closes it first thing.
                ShowProgressBar("正在开荒...");
                // 发送请求，等待响应
                WebApi.Instance.addPoi(param, on_addPoi);
            }
        }
        // 发布POI返回
        void on_addPoi(Dictionary<string, Object> pramas)
        {
            // The progress bar opened in btnSave_Click is closed before the response is checked,
            // so it goes away whatever the outcome.
            CloseProgressBar();
            // Only a response that passes CheckLoadedData is read; the data entry is then treated
            // as a dictionary that holds at least poiID.
            if (CheckLoadedData(pramas))
            {
                Dictionary<string, Object> poiData = pramas["data"] as Dictionary<string, Object>;
                // The new point's data is kept in the session under DevelopeSuccessData and also
                // passed as the navigation Param, so the target page can reach it either way.
                SESSION("DevelopeSuccessData", poiData);
                // The id is appended to the query string as is, so a returned poiID of 123 gives
                // "/page/Main/Place/Index.xaml?poiID=123".
                NavigateTo(new NavigateUri() { Uri = new Uri("/page/Main/Place/Index.xaml?poiID=" + poiData["poiID"], UriKind.Relative), Param = poiData });
            }
            {
                // Enables the save button that btnSave_Click disabled before sending the request.
                ApplicationBarIconButton btn = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
                btn.IsEnabled = true;
            }
        }
        /// <summary>
        /// 点击保存按钮可用
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Enables saving only when name, address and type all have text; the phone number is
            // not required. For example, with name and address filled but no category chosen yet,
            // the button stays disabled until AddType fills txtType.
            ApplicationBarIconButton btn = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
            // Only emptiness is checked here; length limits and the phone format are left to
            // Validate when the button is pressed.
            if (txtName.Text != string.Empty && txtAddress.Text != string.Empty && txtType.Text != string.Empty)
            {
                btn.IsEnabled = true;
            }
            else
            {
                btn.IsEnabled = false;
            }
        }
        /// <summary>
        /// 类型切换
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void poiTypeParentList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Setting SelectedItem to null below raises this event again with nothing selected;
            // this check makes that second call do nothing.
            if (poiTypeParentList.SelectedItem != null)
            {
                // Opens the child layer over the parent list and titles it with the tapped
                // parent's label.
                gridPoiTypeChild.Visibility = Visibility.Visible;
                PoiType type = poiTypeParentList.SelectedItem as PoiType;
                // The parent id is stored only with a subcategory picked under it, so backing out
                // keeps the earlier pair.
                txtpoiTypeChild.Text = type.msg;
                // Where is lazy, so the filter runs when the list enumerates its items; since
                // childPoiTypeList is fixed after the constructor, the result is stable. Tapping
                // parent 20, for example, shows ids 21 to 24.
                poiTypeChildList.ItemsSource = childPoiTypeList.Where(c => c.parentId == type.id);
                // Clearing the selection lets the same parent be tapped again later and still
                // raise SelectionChanged.
                poiTypeParentList.SelectedItem = null;
            }
        }
        /// <summary>
        /// 类型切换
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void poiTypeChildList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // As with the parent list, the re-entrant call caused by clearing SelectedItem is
            // ignored here.
            if (poiTypeChildList.SelectedItem != null)
            {
                PoiType type = poiTypeChildList.SelectedItem as PoiType;
                // Both ids are taken from the chosen child row: for id 74 this stores typeID 72
                // and subTypeID 74, the pair btnSave_Click sends.
                VAR("typeID", type.parentId);
                VAR("subTypeID", type.id);
                // Setting txtType fires its TextChanged, so field_Changed saves the label along
                // with the other fields.
                AddType(type.msg);
                // Closes both overlay layers and brings the application bar back in one step,
                // skipping the parent list.
                gridPoiType.Visibility = Visibility.Collapsed;
                gridPoiTypeChild.Visibility = Visibility.Collapsed;
                this.ApplicationBar.IsVisible = true;
                // Cleared so the same subcategory can be chosen again the next time the picker is
                // opened.
                poiTypeChildList.SelectedItem = null;
            }
        }
        /// <summary>
        /// 添加类别
        /// </summary>
        /// <param name="str"></param>
        public void AddType(string str)
        {
            // Only the display text changes here; the ids that btnSave_Click sends must already be
            // in VAR, as poiTypeChildList_SelectionChanged stores them before calling this.
            txtType.Text = str;
        }
        /// <summary>
        /// 页面返回
        /// </summary>
        /// <param name="e"></param>
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // The back key closes the open overlay layer before it leaves the page: from the child
            // list it returns to the parent list, whose overlay stays visible with the application
            // bar still hidden.
            if (gridPoiTypeChild.Visibility == Visibility.Visible)
            {
                // Cancelling keeps the navigation stack where it is, so the press only closes this
                // layer.
                e.Cancel = true;
                gridPoiTypeChild.Visibility = Visibility.Collapsed;
            }
            else if (gridPoiType.Visibility == Visibility.Visible)
            {
                // Closing the parent overlay also brings the application bar back, mirroring what
                // txtType_MouseLeftButtonDown hid.
                e.Cancel = true;
                gridPoiType.Visibility = Visibility.Collapsed;
                this.ApplicationBar.IsVisible = true;
            }
            // The base handler runs in every case, including when e.Cancel has already been set by
            // one of the branches above.
            base.OnBackKeyPress(e);
        }
        /// <summary>
        /// One row of the category tables: id identifies the category, parentId is 0 for a
        /// top-level entry and otherwise the id of its parent, msg is the label shown in the lists
        /// and copied into txtType, and url is the icon resource path.
        /// </summary>
        public class PoiType
        {
            /// <summary>
            /// The value stored as subTypeID for a child row; for a parent row it is the key that
            /// child rows' parentId must equal to be listed under it.
            /// </summary>
            public int id { set; get; }
            public string url { set; get; }
            public string msg { set; get; }
            /// <summary>
            /// Stored as typeID when a child row is chosen, which is why a parent's own id is never
            /// saved directly.
            /// </summary>
            public int parentId { set; get; }
        }
    }
}
