/*
 * Shows the details of one stamp in a child window. The constructor turns the caller's raw
 * dictionary into a MyStamp, binds it to LayoutRoot, uses the caller's title for the pivot and
 * stampName as the item header.
 */
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace ZALDATIA.Pages.Main.My
{
    /// <summary>
    ///印花详细显示
    /// </summary>
    public partial class StampDetailChildWindow : ChildWindow
    {
        public StampDetailChildWindow(Dictionary<string, object> stampData,string title)
        {
            InitializeComponent();
            MyStamp stamp = QKClassHelp.Create<MyStamp>(stampData);
            LayoutRoot.DataContext = stamp;
            pivot.Title = title;
            pItemStamp.Header = stamp.stampName;
        }
        /// <summary>
        /// 印花信息
        /// </summary>
        public class MyStamp : QKBaseClass
        {
            /// <summary>
            /// The properties are typed object so they can hold the dictionary's values as they
            /// are, and the window's bindings read them.
            /// </summary>
            public object stampID { get; set; }
            public object stampName { get; set; }
            public object stampTotal { get; set; }
            public object stampDesc { get; set; }
            public object imgUrl { get; set; }
            public object imgUrl160 { get; set; }
        }

    }
}
