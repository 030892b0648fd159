/*
 * Drives the app's main page through the device while a second HttpClient plays other phones
 * against the in-process server. Each test first builds server state with User, Place and Call,
 * then signs up or in, sets the GPS and checks the screen text. User and Place return what later
 * calls need (the session prefix, the user id, the poiID), so setup calls must run in that order.
 * Lines gives the screen text row by row for exact matches.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using System.Windows;
using SkiaSharp;
using Xunit;

namespace ZALDATIA.Tests
{
    public class MainPageTests : AppTest
    {
        readonly HttpClient http = new HttpClient();

        public MainPageTests()
        {
            // Clears the remembered latlng session value, as the base constructor clears User, so
            // no test starts with a position left by an earlier one.
            Utils.session("latlng", null);
        }

        // another person's phone (or this user's own, in a session of its own) calling the server
        JsonNode Call(string query, byte[] photo = null)
        {
            string url = "http://" + SystemConfig.data["service_url"] + "/?" + query;
            if (photo == null) return JsonNode.Parse(http.GetStringAsync(url).Result)["data"];
            // With a photo the call is a multipart POST with boundary b: one part named image with
            // filename a.jpg, the raw bytes, then the closing boundary, so the body is built as
            // bytes rather than text.
            var body = Encoding.ASCII.GetBytes("--b\r\nContent-Disposition: form-data; name=\"image\"; filename=\"a.jpg\"\r\n\r\n")
                .Concat(photo).Concat(Encoding.ASCII.GetBytes("\r\n--b--\r\n")).ToArray();
            var content = new ByteArrayContent(body);
            content.Headers.TryAddWithoutValidation("Content-Type", "multipart/form-data; boundary=b");
            return JsonNode.Parse(http.PostAsync(url, content).Result.Content.ReadAsStringAsync().Result)["data"];
        }

        // a user of the server: "sess=...&" to put before an action, and the id
        (string Sess, string ID) User(string name, string nick = null)
        {
            // With no nick the account already exists and is logged in again, giving a session of
            // its own; with a nick it is registered. The prefix sessID=...& goes straight before a
            // do= action.
            var u = Call(nick == null ? "do=loginSiteUserMagic2&name=" + name + "&pwd=secret1"
                : "do=regSiteUser&name=" + name + "&pwd=secret1&sex=1&nickName=" + nick);
            return ("sessID=" + u["sessID"] + "&", (string)u["userID"]);
        }

        string Place(string sess, string name, double lat)
        {
            // Every place lies at longitude 121.5 with type 72, so only the latitude sets its
            // distance from a phone put at 31.2, 121.5.
            return (string)Call(sess + "do=addPoi&typeID=72&address=Road&poiName=" + name + "&lat=" + lat + "&lng=121.5")["poiID"];
        }

        // the screen's lines without their indents and group marks
        string[] Lines()
        {
            return Phone.Screen().Split('\n').Select(l => l.TrimStart(' ', '-')).ToArray();
        }

        [Fact]
        public void Lists_the_places_near_the_phone_and_opens_one()
        {
            // Cafe lies 0.0001° of latitude north of the phone: at about 111 km per degree that is
            // 11 m, hence 距离11米; Park at 31.21 is about 1.1 km off. Bob's one check-in gives Cafe
            // its 1人来过.
            var bob = User("bob@b.com", "bobby");
            string cafe = Place(bob.Sess, "Cafe", 31.2001);
            Place(bob.Sess, "Park", 31.21);
            Call(bob.Sess + "do=checkIn&poiID=" + cafe);
            SignUp("amy@b.com", "amyamy");
            Phone.Settle();
            // Before the GPS gives a position the list stays empty, even once the app has settled.
            Assert.False(Phone.Shows("Cafe"));
            Phone.Gps(31.2, 121.5);
            WaitFor("Park");
            Assert.Contains("距离11米", Lines());
            Assert.Contains("1人来过", Lines());
            Phone.Tap("Cafe");
            WaitFor(typeof(ZALDATIA.Pages.Main.Place.Index));
            // The screen lists the navigation address, so this checks that the place page opened
            // with Cafe's poiID.
            Assert.True(Phone.Shows("/page/Main/Place/Index.xaml?poiID=" + cafe + " =="));
            WaitFor("bobby");
        }

        [Fact]
        public void Location_asked_once_per_answer_remembered_in_the_cookie()
        {
            // The ask is counted by its text: none while the sign-up box was unticked, one on the
            // launch whose queued Cancel refuses it, a second on the next launch, none after, and
            // a different message once the system's location is off.
            const string ask = "需要知道你的位置，是否允许打开定位服务？";
            Place(User("bob@b.com", "bobby").Sess, "Cafe", 31.2);
            Phone.Gps(31.2, 121.5);
            SignUp("amy@b.com", "amyamy", allowLocation: false);
            WaitFor("打开定位服务");
            Assert.DoesNotContain(Phone.Messages, m => m.EndsWith(ask));
            Phone.Answers.Enqueue(MessageBoxResult.Cancel);
            Launch();
            WaitFor("打开定位服务");
            Assert.Single(Phone.Messages, m => m.EndsWith(ask));
            Launch();
            WaitFor("Cafe");
            Assert.Equal(2, Phone.Messages.Count(m => m.EndsWith(ask)));
            Launch();
            WaitFor("Cafe");
            Assert.Equal(2, Phone.Messages.Count(m => m.EndsWith(ask)));
            Phone.LocationAllowed = false;
            Launch();
            WaitFor("txtOPenGPSSystem");
            Assert.Contains(Phone.Messages, m => m.EndsWith("需要使用手机定位功能，请在系统设置中开启手机的定位功能！"));
        }

        [Fact]
        public void Refused_location_shows_the_panel_whose_link_turns_it_on()
        {
            Place(User("bob@b.com", "bobby").Sess, "Cafe", 31.2);
            Phone.Gps(31.2, 121.5);
            SignUp("amy@b.com", "amyamy", allowLocation: false);
            WaitFor("打开定位服务");
            // Tapping the panel's link is enough: the list loads and the panel goes.
            Phone.Tap("打开定位服务");
            WaitFor("Cafe");
            Assert.False(Phone.Shows("打开定位服务"));
        }

        [Fact]
        public void Without_a_position_the_wait_gives_up_after_30_ticks()
        {
            Place(User("bob@b.com", "bobby").Sess, "Cafe", 31.2);
            SignUp("amy@b.com", "amyamy");
            // refresh while waiting: the wait starts again, once
            Phone.Run(1.5);
            // The refresh at 1.5 restarts the 30-tick wait, so nothing can give up before 31.5: at
            // 1.5 + 27 = 28.5 the give-up text is still absent, then it appears.
            Phone.AppBar(0);
            Assert.False(Phone.RunUntil(() => Phone.Shows("暂时无法获取位置信息"), 27));
            WaitFor("暂时无法获取位置信息");
            Phone.Gps(31.2, 121.5);
            // A position that comes after the give-up does not fill the list by itself; only the
            // next refresh does.
            Phone.Run(1.5);
            Assert.False(Phone.Shows("Cafe"));
            Phone.AppBar(0);
            WaitFor("Cafe");
        }

        [Fact]
        public void Lists_the_feeds_of_followed_people_page_by_page_and_opens_a_photo()
        {
            var bob = User("bob@b.com", "bobby");
            string cafe = Place(bob.Sess, "Cafe", 31.2);
            // A 64×48 JPEG made in memory is the uploaded photo; the 21 records after it are
            // newer, so the first page shows rec21 and no photo feed until Scroll loads the older
            // page.
            var jpeg = new SKBitmap(64, 48).Encode(SKEncodedImageFormat.Jpeg, 90).ToArray();
            Call(bob.Sess + "do=uploadPhoto&content=look&poiID=" + cafe, jpeg);
            for (int i = 1; i <= 21; i++) Call(bob.Sess + "do=createRecord&content=rec" + i + "&poiID=" + cafe);
            Phone.Gps(31.2, 121.5);
            SignUp("amy@b.com", "amyamy");
            Call(User("amy@b.com").Sess + "do=addAtten&userID=" + bob.ID);
            Phone.Pivot(1);
            WaitFor("rec21");
            Assert.False(Phone.Shows("look"));
            Phone.Scroll();
            WaitFor("bobby开荒Cafe");
            Assert.True(Phone.Shows("look"));
            Phone.Tap("imgFeed");
            // The tapped feed photo opens full size, shown on screen as an image named img, and
            // its loading text must be gone.
            WaitFor("[image]  #img");
            Assert.False(Phone.Shows("正在加载"));
            Phone.Back();
            WaitFor("rec21");
            // once the big photo is closed, a feed's comments open again
            Phone.Tap("评论");
            WaitFor(typeof(ZALDATIA.Pages.Main.Concern.CommentsList));
            Phone.Back();
            Phone.Pivot(0);
            Phone.Tap("Cafe");
            WaitFor(typeof(ZALDATIA.Pages.Main.Place.Index));
        }

        [Fact]
        public void Feed_pins_my_newest_says_each_type_and_stops_after_the_last_page()
        {
            var carl = User("carl@b.com", "carlos");
            // Carl's record exists before amy follows him, so it can only appear after she follows
            // him and refreshes.
            Call(carl.Sess + "do=createRecord&content=old&poiID=" + Place(carl.Sess, "Shop", 31.3));
            var bob = User("bob@b.com", "bobby");
            string cafe = Place(bob.Sess, "Cafe", 31.2);
            Call(bob.Sess + "do=checkIn&poiID=" + cafe);
            Call(bob.Sess + "do=createRecord&content=rec&poiID=" + cafe);
            Phone.Gps(31.2, 121.5);
            SignUp("amy@b.com", "amyamy");
            var amy = User("amy@b.com");
            Call(amy.Sess + "do=checkIn&poiID=" + cafe);
            Call(amy.Sess + "do=addAtten&userID=" + bob.ID);
            Phone.Pivot(1);
            WaitFor("bobby开荒Cafe");
            var lines = Lines().ToList();
            // Expected order: amy's own newest check-in pinned on top under her nick, then bob's
            // feeds newest first: record, check-in, becoming lord, adding the place.
            Assert.Equal(new[] { "amyamy", "bobby@Cafe", "bobby@Cafe签到", "bobby成为Cafe地主", "bobby开荒Cafe" },
                lines.Where(l => l == "amyamy" || l.Contains("@Cafe") || l.Contains("Cafe地主") || l.Contains("开荒")));
            Call(amy.Sess + "do=addAtten&userID=" + carl.ID);
            // Scrolling past the last page loads nothing new, so carl's feed waits for the app-bar
            // refresh.
            Phone.Scroll();
            Phone.Settle();
            Assert.False(Phone.Shows("carlos"));
            Phone.AppBar(0);
            WaitFor("carlos@Shop");
        }

        [Fact]
        public void My_summary_shows_me_my_counts_and_unread_messages()
        {
            var bob = User("bob@b.com", "bobby");
            string cafe = Place(bob.Sess, "Cafe", 31.2);
            Phone.Gps(31.2, 121.5);
            SignUp("amy@b.com", "amyamy");
            var amy = User("amy@b.com");
            Call(amy.Sess + "do=checkIn&poiID=" + cafe);
            Call(amy.Sess + "do=addAtten&userID=" + bob.ID);
            Call(bob.Sess + "do=addAtten&userID=" + amy.ID);
            // The me tab shows one followed and one fan; bob's comment on the first feed of amy's
            // follow list plus his message then make the unread count two after a refresh.
            Phone.Pivot(2);
            WaitFor("amyamy");
            Assert.Contains("消息", Lines());
            Assert.Contains("Cafe", Lines());
            Assert.Equal(new[] { "关注", "1", "粉丝", "1" }, Lines().SkipWhile(l => l != "关注").Take(4));
            string feed = (string)Call(amy.Sess + "do=getAttenFeedList&startID=0&pageSize=20")["feeds"][0]["feedID"];
            Call(bob.Sess + "do=sendCmt&content=nice&feedID=" + feed);
            Call(bob.Sess + "do=sendMsg&content=hi&recvID=" + amy.ID);
            Phone.AppBar(0);
            WaitFor("2条消息");
            Phone.Tap("2条消息");
            WaitFor(typeof(ZALDATIA.Pages.Main.Place.MessagePage));
            Phone.Back();
            WaitFor(typeof(ZALDATIA.Pages.Main.Index));
            Phone.Tap("勋章");
            WaitFor(typeof(ZALDATIA.Pages.Main.My.Index));
            // The medal tap opens the my page with pg=2, as its navigation address on screen
            // shows.
            Assert.True(Phone.Shows("/page/Main/My/Index.xaml?pg=2&"));
            Phone.Back();
            WaitFor(typeof(ZALDATIA.Pages.Main.Index));
            Phone.Tap("[image]");
            WaitFor(typeof(ZALDATIA.page.Main.My.ChangeHeadPhoto));
        }

        [Fact]
        public void The_privacy_notice_shows_once_per_user()
        {
            Place(User("bob@b.com", "bobby").Sess, "Cafe", 31.2);
            Phone.Gps(31.2, 121.5);
            // Login is done by hand to see the notice; after logging out through menu item 1, a
            // second login tap goes straight to the list with no notice, while a new user in
            // SignUp must see it again.
            Launch();
            WaitFor(typeof(ZALDATIA.Pages.Index));
            Phone.Type("txtLoginEmail", "bob@b.com");
            Phone.Type("txtLoginPwd", "secret1");
            Phone.Tap("btnLogin");
            WaitFor("隐私声明");
            Phone.Tap("确定");
            WaitFor("Cafe");
            Phone.Menu(1);
            WaitFor(typeof(ZALDATIA.Pages.Index));
            Phone.Tap("btnLogin");
            WaitFor(typeof(ZALDATIA.Pages.Main.Index));
            WaitFor("Cafe");
            Assert.False(Phone.Shows("隐私声明"));
            Phone.Menu(1);
            WaitFor(typeof(ZALDATIA.Pages.Index));
            SignUp("amy@b.com", "amyamy");
        }
    }
}
