using System;
using System.Linq;
using System.Windows;
using Xunit;
using Xunit.Abstractions;

namespace ZALDATIA.Tests
{
    public class PlacesTests : AppTest
    {
        readonly ITestOutputHelper output;
        public PlacesTests(ITestOutputHelper o) { output = o; }

        void SignUp()
        {
            Phone.Gps(31.2, 121.5);
            Launch();
            WaitFor(typeof(ZALDATIA.Pages.Index));
            Phone.Pivot(1);
            Phone.Type("txtRegisterEmail", "a@b.com");
            Phone.Type("txtRegisterPwd", "secret1");
            Phone.Type("txtRegisterNickname", "阿明");
            Phone.Tap("btnRegiester");
            WaitFor("隐私声明");
            Phone.Tap("确定");
            WaitFor(typeof(ZALDATIA.Pages.Main.Index));
        }

        [Fact]
        public void Debug()
        {
            SignUp();
            Phone.AppBar(1);
            WaitFor(typeof(ZALDATIA.Pages.Main.Place.Search));
            Phone.Type("txtSearch", "面馆");
            Phone.Enter("txtSearch");
            WaitFor("没有搜索结果");
            Phone.Tap("添加地点");
            WaitFor(typeof(ZALDATIA.Pages.Main.Place.Developing));
            Phone.Tap("txtType");
            Phone.Tap("美食餐饮");
            Phone.Tap("川菜");
            Phone.Type("txtAddress", "上海市某路1号");
            Phone.AppBar(0);
            WaitFor(typeof(ZALDATIA.Pages.Main.Place.Index));
            Phone.Settle();
            output.WriteLine(Phone.Screen());
            var page = (BasePage)Phone.CurrentPage;
            foreach (var f in page.GetType().GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance))
                output.WriteLine(f.Name + " = " + f.GetValue(page));
            Dump((DependencyObject)page, "");
        }

        void Dump(DependencyObject d, string ind)
        {
            var fe = d as FrameworkElement;
            output.WriteLine(ind + d.GetType().Name + " " + fe?.Name + " " + (d as UIElement)?.Visibility + " " + (d as System.Windows.Controls.TextBlock)?.Text + " dc=" + fe?.DataContext);
            var t = typeof(UIElement).Assembly.GetType("System.Windows.Tree"); foreach (DependencyObject c in (System.Collections.IEnumerable)t.GetMethod("Children", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Static).Invoke(null, new object[]{d, false})) Dump(c, ind + "  ");
        }
    }
}
