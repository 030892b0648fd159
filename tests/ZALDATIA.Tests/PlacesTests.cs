/*
 * UI tests of place search, adding a place, the place page, check-in, records, photos and the map.
 * Besides the screen, these tests check the requests the app itself sent. The constructor
 * subscribes to the HTTP diagnostics listener, Sending copies each outgoing query that carries
 * rand into sent, Sent filters those by action, and Dispose ends the subscriptions. LaoWangsPlace
 * registers the 老王 account once per test and adds places on the server with that account as their
 * lord. SignUp then puts the phone at the same coordinates and signs a new user in, and Search and
 * OpenPlace find and open a place on the phone.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using SkiaSharp;
using Xunit;
using Place = ZALDATIA.Pages.Main.Place;

namespace ZALDATIA.Tests
{
    public class PlacesTests : AppTest, IDisposable
    {
        // the query of every request the app sent (its requests carry "rand")
        readonly List<string> sent = new List<string>();
        /// <summary>
        /// Holds the subscriptions that Dispose ends. It also serves as the lock, since the
        /// diagnostics callback can add a listener while Dispose runs.
        /// </summary>
        readonly List<IDisposable> watching = new List<IDisposable>();
        /// <summary>
        /// Session of the 老王 account, created on first use by LaoWangsPlace.
        /// </summary>
        string lao;

        public PlacesTests()
        {
            // AllListeners reports every diagnostic listener, existing or created later; only the
            // HTTP handler's listener is subscribed to, for its request events.
            watching.Add(DiagnosticListener.AllListeners.Subscribe(new Watch<DiagnosticListener>(l =>
            {
                if (l.Name == "HttpHandlerDiagnosticListener") lock (watching) watching.Add(l.Subscribe(new Watch<KeyValuePair<string, object>>(Sending)));
            })));
        }

        /// <summary>
        /// IDisposable is listed again on this class, so disposal through the interface lands here
        /// rather than on the base method; the base Dispose still runs once the subscriptions are
        /// ended.
        /// </summary>
        public new void Dispose()
        {
            lock (watching) watching.ForEach(w => w.Dispose());
            base.Dispose();
        }

        void Sending(KeyValuePair<string, object> e)
        {
            // Only request-start events matter; responses and other events are ignored.
            if (e.Key != "System.Net.Http.HttpRequestOut.Start") return;
            // The payload's Request property is read through reflection, which yields the outgoing
            // message and its URI.
            var uri = ((HttpRequestMessage)e.Value.GetType().GetProperty("Request").GetValue(e.Value)).RequestUri;
            // Only queries containing rand= are kept. Each is unescaped so assertions can match
            // plain text such as poiName=老王面馆, and the lock guards against callbacks arriving from
            // the threads that send the requests.
            lock (sent) if (uri.Query.Contains("rand=")) sent.Add(Uri.UnescapeDataString(uri.Query));
        }

        /// <summary>
        /// Minimal observer that forwards each value to the given action and ignores completion and
        /// errors.
        /// </summary>
        sealed class Watch<T> : IObserver<T>
        {
            readonly Action<T> next;
            public Watch(Action<T> next) { this.next = next; }
            public void OnNext(T value) { next(value); }
            public void OnCompleted() { }
            public void OnError(Exception error) { }
        }

        /// <summary>
        /// The trailing &amp; keeps one action name from matching a longer one that starts with it.
        /// The result is a copy taken under the lock.
        /// </summary>
        List<string> Sent(string action) { lock (sent) return sent.Where(q => q.Contains("do=" + action + "&")).ToList(); }


        // 老王 adds 老王面馆 (and is its lord with 10 points); returns the place's id
        string LaoWangsPlace(string tel = "021-12345678", string name = "老王面馆")
        {
            // The account is registered once per test instance; later calls reuse the session.
            if (lao == null) lao = (string)Call("do=regSiteUser&name=lao@b.com&pwd=secret1&nickName=老王&sex=1")["sessID"];
            // Each place gets type 72, sub-type 74, the same address and the same coordinates. The
            // value returned is the new place's poiID.
            return (string)Call("do=addPoi&sessID=" + lao + "&poiName=" + name + "&typeID=72&subTypeID=74&address=上海市某路1号&phone=" + tel + "&lat=31.2&lng=121.5")["poiID"];
        }

        void SignUp()
        {
            // The GPS sits on the places' coordinates, so search results show a distance of 0 m.
            Phone.Gps(31.2, 121.5);
            SignUp("a@b.com");
        }

        void Search(string keyword)
        {
            // The search entry is tapped only when the search page isn't already showing, so
            // repeated searches reuse it.
            if (!(Phone.CurrentPage is Place.Search)) Phone.Tap("搜索");
            WaitFor(typeof(Place.Search));
            Phone.Type("txtSearch", keyword);
            Phone.Enter("txtSearch");
        }

        void OpenPlace(string name)
        {
            Search(name);
            // Waits for a result line equal to the name once leading spaces and dashes are
            // trimmed, so an address line or a partial match doesn't count; the screen is printed
            // on failure.
            Assert.True(Phone.RunUntil(() => Phone.Screen().Split('\n').Any(l => l.TrimStart(' ', '-') == name)), Phone.Screen());
            Phone.Tap(name);
            WaitFor(typeof(Place.Index));
            // Settle lets the place page finish its loads before the caller asserts.
            Phone.Settle();
        }

        void WaitForMessage(string message)
        {
            Assert.True(Phone.RunUntil(() => Phone.Messages.Contains(message)), string.Join("\n", Phone.Messages));
        }

        [Fact]
        public void Searches_places_and_opens_one_from_the_results()
        {
            LaoWangsPlace();
            SignUp();
            Search("面馆");
            // 距离0米 shows the phone sits on the place, and 0人来过 shows it has had no visits yet.
            WaitFor("距离0米");
            Assert.True(Phone.Shows("老王面馆") && Phone.Shows("上海市某路1号") && Phone.Shows("0人来过"));
            Search("咖啡");
            WaitFor("没有搜索结果");
            Assert.True(Phone.Shows("(添加地点)") && !Phone.Shows("老王面馆"));
            Search("面馆");
            // Searching again must clear the earlier no-results text before the place can be
            // tapped.
            Assert.True(Phone.RunUntil(() => !Phone.Shows("没有搜索结果")), Phone.Screen());
            Phone.Tap("老王面馆");
            WaitFor(typeof(Place.Index));
            WaitFor("老王  #txtNickName");
            Assert.True(Phone.Shows("老王面馆"));
        }

        [Fact]
        public void Adds_a_place_and_opens_its_page()
        {
            SignUp();
            Search("老王面馆");
            WaitFor("没有搜索结果");
            Phone.Tap("添加地点");
            WaitFor(typeof(Place.Developing));
            Assert.True(Phone.Shows("[老王面馆]  #txtName"));
            Phone.Tap("txtType");
            Phone.Tap("美食餐饮");
            Phone.Tap("川菜");
            Phone.Type("txtAddress", "某路1");
            Phone.Type("txtPhoneNumber", "12-34");
            // AppBar(0) submits. First the short address fails the 4-50 length rule, then the bad
            // phone number fails, and neither attempt sends addPoi.
            Phone.AppBar(0);
            Assert.Equal("地址长度为4-50个字！", Phone.Messages.Last());
            Phone.Type("txtAddress", "上海市某路1号");
            Phone.AppBar(0);
            Assert.Equal("请输入正确的电话号码！", Phone.Messages.Last());
            Assert.Empty(Sent("addPoi"));
            Phone.Type("txtPhoneNumber", "021-12345678");
            // a person reads the box a while: the place's first reply arrives meanwhile
            Phone.OnMessageBox = (text, caption, button) => { System.Threading.Thread.Sleep(1000); return System.Windows.MessageBoxResult.OK; };
            Phone.AppBar(0);
            WaitFor(typeof(Place.Index));
            // The first add makes the user lord of the place with +10 experience.
            WaitForMessage("恭喜你，开荒成功！: 经验值+10点，恭喜你成为本地地主，继续加油吧！");
            WaitFor("阿明  #txtNickName");
            Phone.Settle();
            // The lord's 开荒 line must appear exactly once, even though the message box was held
            // open while the reply came in.
            Assert.Single(Phone.Screen().Split('\n'), l => l.EndsWith("阿明 开荒"));
            // The type picked in two taps is sent as the typeID and subTypeID pair, after the
            // name, phone and address.
            Assert.Contains("poiName=老王面馆&phone=021-12345678&address=上海市某路1号&typeID=72&subTypeID=74", Sent("addPoi").Single());
        }

        [Fact]
        public void Developing_asks_for_name_type_and_address_steps_back_through_the_type_picker_and_caps_the_name()
        {
            SignUp();
            // The 28-character keyword becomes the proposed name, which exceeds the 20-character
            // limit checked on submit.
            Search("一个名字超过了二十个字的地点一个名字超过了二十个字的地点");
            WaitFor("没有搜索结果");
            Phone.Tap("添加地点");
            WaitFor(typeof(Place.Developing));
            Phone.Type("txtAddress", "上海市某路1号");
            // With no type picked, the submit button does nothing.
            Assert.False(Phone.AppBar(0));
            Phone.Tap("txtType");
            Phone.Tap("美食餐饮");
            // Inside the sub-type list the app bar is hidden. Each Back steps up one level, first
            // to the parent types and then to the form.
            Assert.True(Phone.Shows("川菜") && !Phone.Shows("appbar:"));
            Phone.Back();
            Assert.True(!Phone.Shows("川菜") && Phone.Shows("旅游景点"));
            Phone.Back();
            Assert.True(!Phone.Shows("旅游景点") && Phone.Shows("appbar:"));
            Phone.Tap("txtType");
            Phone.Tap("休闲娱乐");
            Phone.Tap("咖啡厅");
            Assert.True(Phone.Shows("[咖啡厅]  #txtType"));
            // another parent tapped, then backed out of: the picked pair stays
            Phone.Tap("txtType");
            Phone.Tap("美食餐饮");
            Phone.Back();
            Phone.Back();
            // The type is still 休闲娱乐/咖啡厅, so the only failure left is the long name.
            Phone.AppBar(0);
            Assert.Equal("名称不能超过20字!", Phone.Messages.Last());
            Phone.Type("txtName", "街角咖啡");
            Phone.AppBar(0);
            WaitFor(typeof(Place.Index));
            // The phone was left empty, which the form accepts, and it is sent as phone= with
            // nothing after it.
            Assert.Contains("poiName=街角咖啡&phone=&address=上海市某路1号&typeID=142&subTypeID=143", Sent("addPoi").Single());
        }

        [Fact]
        public void Place_page_shows_the_place_its_lord_and_its_feed_twenty_at_a_time()
        {
            string poi = LaoWangsPlace();
            // There are 25 records, so the first page of 20 shows 记录25 down to 记录06 and the second
            // page holds the other five.
            for (int i = 1; i <= 25; i++) Call("do=createRecord&sessID=" + lao + "&poiID=" + poi + "&content=记录" + i.ToString("00"));
            SignUp();
            OpenPlace("老王面馆");
            Assert.True(Phone.Shows("老王  #txtNickName") && Phone.Shows("记录25") && Phone.Shows("记录06"));
            Assert.False(Phone.Shows("记录05"));
            // The last screen line is the app bar, with its four buttons in order.
            Assert.Equal("appbar: 0 刷新 | 1 记录 | 2 照片 | 3 地图", Phone.Screen().Trim().Split('\n').Last());
            Phone.Scroll();
            WaitFor("记录01");
            // A third scroll, after the server's short page, must not ask again, so there are
            // exactly two feed requests.
            Phone.Scroll();
            Phone.Run(1);
            var pages = Sent("getPoiFeedList2");
            Assert.Equal(2, pages.Count);
            // The first page starts from zero; the next one passes page=1 and a non-zero startID.
            Assert.Contains("&page=0&startID=0&timeStamp=0&pageSize=20", pages[0]);
            Assert.Contains("&page=1&startID=", pages[1]);
            Assert.DoesNotContain("startID=0&", pages[1]);
        }

        [Fact]
        public void Checks_in_and_sees_the_success_window()
        {
            LaoWangsPlace();
            SignUp();
            OpenPlace("老王面馆");
            Phone.Tap("btnRegistration");
            WaitFor(typeof(Place.CheckIn));
            Assert.True(Phone.Shows("老王面馆  #txtPoiName"));
            // 150 characters are typed, but the box stops at 140 and its counter reads 140/140.
            Phone.Type("txtContent", new string('好', 150));
            Assert.True(Phone.Shows("140/140"));
            Phone.AppBar(0);
            WaitFor("签到成功");
            // The check-in earns +5, against the lord's 10, which leaves 5 to go.
            Assert.True(Phone.Shows("经验值+5点，在此地总经验值：5") && Phone.Shows("距离地主老王还差5点，继续加油吧"));
            Assert.Contains("&privacy=0&sync=1&content=" + new string('好', 140) + "&", Sent("checkIn").Single());
            Phone.Tap("确定");
            // 确定 closes the window, and the new check-in text then shows in the place's feed.
            Assert.True(Phone.RunUntil(() => !Phone.Shows("签到成功")));
            WaitFor(new string('好', 140));
        }

        [Fact]
        public void CheckIn_private_turns_sync_off_and_the_window_tells_a_new_lord_from_one_who_kept_the_place()
        {
            string poi = LaoWangsPlace();
            SignUp();
            // The app's own signed-in session is reused so server calls act as the same user.
            string me = (string)((Dictionary<string, object>)Utils.session("User"))["sessID"];
            // Three records at +2 each plus the check-in's +5 make 11, past the lord's 10, so this
            // check-in takes the place.
            for (int i = 0; i < 3; i++) Call("do=createRecord&sessID=" + me + "&poiID=" + poi + "&content=来过");
            OpenPlace("老王面馆");
            Phone.Tap("btnRegistration");
            WaitFor(typeof(Place.CheckIn));
            Phone.Tap("checkBoxPrivacy");
            // A private check-in unticks and disables syncing.
            Assert.True(Phone.Shows("[ ] 同步到绑定的网站  #checkBoxSync  (disabled)"));
            Phone.AppBar(0);
            WaitFor("恭喜您成为该地地主，继续加油吧");
            Assert.Contains("&privacy=1&sync=0&", Sent("checkIn").Single());
            Phone.Tap("确定");
            Phone.Settle();
            Phone.Tap("btnRegistration");
            WaitFor(typeof(Place.CheckIn));
            Phone.AppBar(0);
            // A second check-in by the new lord gets the keep-your-place text.
            WaitFor("地主加油，努力保住你的地盘");
        }

        [Fact]
        public void Writes_a_record_and_the_place_page_says_it_once()
        {
            LaoWangsPlace();
            SignUp();
            OpenPlace("老王面馆");
            Phone.AppBar(1);
            WaitFor(typeof(Place.WriteRecord));
            // Submit is disabled while the record is empty.
            Assert.False(Phone.AppBar(0));
            Phone.Type("txtRecord", "味道不错");
            Phone.AppBar(0);
            WaitFor(typeof(Place.Index));
            // The record earns +2, so the user is 8 short of the lord's 10.
            WaitForMessage("记录成功！: 经验值+2，距离地主老王还差8点，继续加油吧");
            WaitFor("味道不错");
            Phone.AppBar(3);
            WaitFor(typeof(Place.POIMap));
            Phone.Back();
            WaitFor(typeof(Place.Index));
            Phone.Settle();
            // Going to the map and back must not show the success message a second time.
            Assert.Single(Phone.Messages, m => m.StartsWith("记录成功"));
        }

        [Fact]
        public void Uploads_a_photo_with_a_description()
        {
            string poi = LaoWangsPlace();
            SignUp();
            OpenPlace("老王面馆");
            Phone.AppBar(2);
            Assert.True(Phone.RunUntil(() => Phone.ChooserOpen));
            // Photo(null) cancels the chooser and leads back to the place page.
            Phone.Photo(null);
            WaitFor(typeof(Place.Index));
            Phone.AppBar(2);
            Assert.True(Phone.RunUntil(() => Phone.ChooserOpen));
            // A 40 by 30 JPEG is written to the temp folder, with the process id in its name.
            string file = Path.Combine(Path.GetTempPath(), "places-photo-" + Environment.ProcessId + ".jpg");
            using (var picture = new SKBitmap(40, 30))
            {
                picture.Erase(SKColors.Orange);
                File.WriteAllBytes(file, picture.Encode(SKEncodedImageFormat.Jpeg, 90).ToArray());
            }
            Phone.Photo(file);
            WaitFor("[image]  #img");
            Assert.True(Phone.Shows("老王面馆: [上传照片]"));
            Phone.Type("txtDescription", "门口的招牌");
            Phone.AppBar(0);
            WaitFor(typeof(Place.Index));
            // The photo earns +3, which leaves the user 7 short.
            WaitForMessage("上传成功！: 经验值+3，距离地主老王还差7点，继续加油吧");
            WaitFor("门口的招牌");
            Assert.Single(Sent("uploadPhoto"));
            // With pageSize=1 the newest feed item comes back, and its small-picture URL must
            // decode to the uploaded 40 by 30 size.
            var feed = (Dictionary<string, object>)((List<object>)Call("do=getPoiFeedList2&sessID=" + lao + "&poiID=" + poi + "&startID=0&pageSize=1")["feeds"])[0];
            using (var http = new HttpClient())
            using (var stored = SKBitmap.Decode(http.GetByteArrayAsync((string)((List<object>)feed["minPicUrls"])[0]).Result))
                Assert.Equal((40, 30), (stored.Width, stored.Height));
            // once the big photo is closed, the lord's name opens his page again
            Phone.Tap("imgFeed");
            WaitFor("[image]  #img");
            Phone.Back();
            Phone.Tap("txtNickName");
            WaitFor(typeof(ZALDATIA.Pages.Main.Concern.Index));
        }

        [Fact]
        public void Map_shows_the_place_and_calls_its_phone_number()
        {
            LaoWangsPlace();
            LaoWangsPlace("", "小李烧烤");
            SignUp();
            OpenPlace("老王面馆");
            Phone.AppBar(3);
            WaitFor(typeof(Place.POIMap));
            Assert.True(Phone.Shows("老王面馆: [地图]") && Phone.Shows("上海市某路1号"));
            WaitFor("地图加载失败");
            Phone.Tap("hyperlinkButtonCall");
            // The call is recorded in Launched with the number and the place's name.
            Assert.Equal("call 021-12345678 (老王面馆)", Phone.Launched.Last());
            Phone.Back();
            WaitFor(typeof(Place.Index));
            Phone.Back();
            WaitFor(typeof(Place.Search));
            OpenPlace("小李烧烤");
            Phone.AppBar(3);
            WaitFor(typeof(Place.POIMap));
            // The second place was added with an empty phone, so its map page has no phone entry.
            Assert.False(Phone.Shows("电话"));
        }
    }
}
