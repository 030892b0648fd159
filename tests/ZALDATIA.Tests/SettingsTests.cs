/*
 * UI tests of the settings pages and of the state the app keeps in its session and cookies. They
 * cover cropping the profile picture, the location switch, feedback, the help and privacy pages,
 * binding a sync site, the crash log, and restoring after deactivation. Each test signs up first,
 * and Settings opens the settings page from the main page. User reads the signed-in user's
 * dictionary from the session, which the tests check alongside cookies, messages and decoded
 * images.
 */
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using SkiaSharp;
using Xunit;

namespace ZALDATIA.Tests
{
    public class SettingsTests : AppTest
    {
        void Settings()
        {
            Phone.Tap("设置");
            WaitFor(typeof(ZALDATIA.Pages.AboutAndSetting.Index));
        }

        static Dictionary<string, object> User() { return (Dictionary<string, object>)Utils.session("User"); }

        [Fact]
        public void The_moved_and_zoomed_frame_becomes_my_picture()
        {
            // 400x400: red left of x = 200, blue right of it
            string file = Path.GetTempFileName();
            using (var picture = new SKBitmap(400, 400))
            using (var canvas = new SKCanvas(picture))
            {
                canvas.Clear(SKColors.Red);
                canvas.DrawRect(200, 0, 200, 400, new SKPaint { Color = SKColors.Blue });
                File.WriteAllBytes(file, picture.Encode(SKEncodedImageFormat.Jpeg, 100).ToArray());
            }
            SignUp();
            Phone.Pivot(2);
            WaitFor("阿明");
            Phone.Tap("[image]");
            Phone.Run(0.2); // the page goes back only from a cancel that comes 100 ms or more after the chooser opened
            // Cancelling the chooser after that delay returns to the main page.
            Phone.Photo(null);
            WaitFor(typeof(ZALDATIA.Pages.Main.Index));
            Phone.Tap("[image]");
            Phone.Photo(file);
            // Waits until the crop page's image has a source before any gesture is made.
            Assert.True(Phone.RunUntil(() => ((Image)((FrameworkElement)Phone.CurrentPage).FindName("img")).Source != null));
            // zoomed twice and moved 300 left: the frame's corner sits at x = 150 of the picture, the red-blue edge at 100 in the frame
            Phone.Pinch("img", 2);
            Phone.Drag("img", -300, 0);
            Phone.Tap("btnOK");
            Assert.True(Phone.RunUntil(() => Phone.Messages.Contains("上传头像成功")));
            WaitFor(typeof(ZALDATIA.Pages.Main.Index));
            // Waits until the session's icon100 has been replaced by the uploaded .jpg URL.
            Assert.True(Phone.RunUntil(() => ((string)User()["icon100"]).EndsWith(".jpg")));
            using (var http = new HttpClient())
            using (var icon = SKBitmap.Decode(http.GetByteArrayAsync((string)User()["icon100"]).Result))
            {
                // The icon is 250 by 250 with the red-blue edge at x = 100, so x = 50 must be red
                // and x = 200 blue; the thresholds leave room for JPEG color loss.
                Assert.Equal(250, icon.Width);
                Assert.Equal(250, icon.Height);
                Assert.True(icon.GetPixel(50, 125).Red > 200 && icon.GetPixel(50, 125).Blue < 50);
                Assert.True(icon.GetPixel(200, 125).Blue > 200 && icon.GetPixel(200, 125).Red < 50);
            }
        }

        [Fact]
        public void The_location_switch_is_remembered_and_the_nearby_tab_follows_it()
        {
            Phone.Gps(31.2, 121.5);
            SignUp();
            Settings();
            Phone.Tap("toggleSwitch");
            // The switch is stored in the IsOpenLocation cookie as the string False or True.
            Assert.Equal("False", Utils.cookie("IsOpenLocation"));
            Phone.Back();
            // With location off, the nearby tab asks for the position instead of listing places.
            WaitFor("需要知道你的位置才能列出附近的地点");
            Settings();
            Assert.True(Phone.Shows("[off] 关"));
            Phone.Tap("toggleSwitch");
            Assert.Equal("True", Utils.cookie("IsOpenLocation"));
            Phone.Back();
            Assert.True(Phone.RunUntil(() => !Phone.Shows("需要知道你的位置")));
        }

        [Fact]
        public void Feedback_is_sent_and_settings_says_so()
        {
            SignUp();
            Settings();
            Phone.Tap("意见反馈");
            WaitFor(typeof(ZALDATIA.page.AboutAndSetting.Suggest));
            // Send is disabled until some text is typed.
            Assert.False(Phone.AppBar(0));
            Phone.Type("textBox1", "很好用");
            Assert.True(Phone.AppBar(0));
            WaitFor("反馈成功！");
            Assert.IsType<ZALDATIA.Pages.AboutAndSetting.Index>(Phone.CurrentPage);
            // The success flag passed through the session is cleared once settings has shown the
            // message.
            Assert.Null(Utils.session("SendCallBackSuccess"));
        }

        [Fact]
        public void Help_and_privacy_show_their_text()
        {
            SignUp();
            Settings();
            Phone.Tap("帮助");
            WaitFor("附近：列出你周围的地点");
            Phone.Back();
            Phone.Tap("隐私声明");
            WaitFor("你可以在“设置”中关闭位置服务");
        }

        [Fact]
        public void Binds_a_sync_site_and_keeps_it_with_the_user()
        {
            SignUp();
            Settings();
            Phone.Tap("新浪微博");
            WaitFor("绑定新浪微博");
            Phone.Type("txtUserName", "ming");
            // Binding needs both the user name and the password before it can be submitted.
            Assert.False(Phone.AppBar(0));
            Phone.Type("txtPwd", "secret1");
            Assert.True(Phone.AppBar(0));
            WaitFor(typeof(ZALDATIA.Pages.AboutAndSetting.Index));
            // The bound state must reach both the session's user and the cookie copy stored as
            // JSON.
            Assert.Equal("1", ((Dictionary<string, object>)((List<object>)User()["syncSites"])[0])["isBind"]);
            Assert.Contains("\"isBind\":\"1\"", Utils.cookie("User"));
        }

        [Fact]
        public void A_crash_is_logged_and_the_log_page_shows_and_clears_it_with_its_password()
        {
            string file = Path.GetTempFileName();
            // A file that isn't an image makes the picture decode fail, which closes the app and
            // sets the onError cookie to 1.
            File.WriteAllText(file, "not a picture");
            SignUp();
            Phone.Pivot(2);
            WaitFor("阿明");
            Phone.Tap("[image]");
            Phone.Photo(file);
            Assert.True(Phone.RunUntil(() => Phone.IsClosed));
            Assert.Equal("1", Utils.cookie("onError"));
            // After the relaunch, the log page lists the log file, and tapping it shows the
            // exception text.
            Launch();
            WaitFor(typeof(ZALDATIA.Pages.Main.Index));
            Settings();
            Phone.Tap("日志");
            WaitFor(".txt");
            Phone.Tap(".txt");
            Assert.Contains(Phone.Messages, m => m.Contains("The image could not be decoded."));
            Phone.Type("txtPassword", "wrong");
            Phone.Tap("清空日志");
            // A wrong password leaves the log in place; the right one clears it, removes the file
            // from the list and resets onError to 0.
            Assert.Equal("密码输入错误！", Phone.Messages[Phone.Messages.Count - 1]);
            Phone.Type("txtPassword", "LOG_PAGE_PASSWORD");
            Phone.Tap("清空日志");
            Assert.Equal("已清空日志！", Phone.Messages[Phone.Messages.Count - 1]);
            Assert.False(Phone.Shows(".txt"));
            Assert.Equal("0", Utils.cookie("onError"));
        }

        [Fact]
        public void Coming_back_brings_the_page_its_tab_and_what_was_typed()
        {
            SignUp();
            Phone.Pivot(2);
            WaitFor("阿明");
            Phone.Deactivate();
            // Activating after a plain deactivate restores the main page on its third pivot.
            Phone.Activate();
            WaitFor("[我的]");
            WaitFor("阿明");
            Settings();
            Phone.Tap("意见反馈");
            Phone.Type("textBox1", "说到一半");
            Phone.Deactivate();
            Utils.session("User", null); // a tombstoned app loses its statics
            Phone.Activate();
            Assert.NotNull(Utils.session("User"));
            // The typed feedback is restored and can still be sent.
            WaitFor("[说到一半]");
            Assert.True(Phone.AppBar(0));
            WaitFor("反馈成功！");
        }
    }
}
