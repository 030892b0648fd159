/*
 * UI tests of the people pages. Each test first builds server state directly through Call, using
 * each account's session from sess, and only then signs one user in on the simulated Phone, so the
 * pages load that state when they first show. From there the test drives taps, pivots and scrolls
 * and asserts on the rendered screen text. CheckIn and Follow create places, check-ins and follows
 * ahead of SignIn, and Mine opens one section of the main page's "me" tab. Rows and Line read the
 * screen line by line, for counts and whole-line checks that a substring match would get wrong.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Windows;
using Xunit;
using Concern = ZALDATIA.Pages.Main.Concern;
using My = ZALDATIA.Pages.Main.My;

namespace ZALDATIA.Tests
{
    public class PeopleTests : AppTest
    {
        // the person adds a place of the type and checks in there (so is its lord)
        string CheckIn(string nick, string place, int type = 72)
        {
            // addPoi answers with the new place's poiID. Every place made here gets the same
            // address and coordinates, which the card test relies on when it puts the phone's GPS
            // there.
            var id = (string)Call("do=addPoi&sessID=" + sess[nick] + "&poiName=" + place + "&typeID=" + type + "&address=上海市某路1号&lat=31.2&lng=121.5")["poiID"];
            Call("do=checkIn&sessID=" + sess[nick] + "&poiID=" + id + "&content=hello");
            return id;
        }

        /// <summary>
        /// Adds the follow on the server, as the given account.
        /// </summary>
        void Follow(string nick, string userID)
        {
            Call("do=addAtten&sessID=" + sess[nick] + "&userID=" + userID);
        }

        // the main page's "me" tab, then one of its sections
        void Mine(string section)
        {
            Phone.Pivot(2);
            // Waiting for 消息 makes sure the tab has rendered before the section is tapped.
            WaitFor("消息");
            Phone.Tap(section);
            WaitFor(typeof(My.Index));
        }

        int Rows(string prefix)
        {
            // Counts trimmed screen lines that begin with the prefix. With fans F01 to F21 and one
            // page of 20 loaded, Rows("F") gives 20.
            return Phone.Screen().Split('\n').Count(l => l.Trim().StartsWith(prefix));
        }

        bool Line(string text)
        {
            // Compares whole trimmed lines rather than substrings, so a leftover 加关注 button is
            // told apart from the 加关注成功 notice.
            return Phone.Screen().Split('\n').Any(l => l.Trim() == text);
        }

        [Fact]
        public void My_pages_list_check_ins_territories_stamp_groups_following_and_no_fans()
        {
            Account("Bob");
            string ann = Account("Ann");
            // Bob checks in twice at the cafe (type 72) and once at a type 1 library, so the stamp
            // for the cafe's group counts 2 check-ins.
            string cafe = CheckIn("Bob", "咖啡馆");
            Call("do=checkIn&sessID=" + sess["Bob"] + "&poiID=" + cafe + "&content=again");
            CheckIn("Bob", "图书馆", 1);
            Follow("Bob", ann);
            SignIn("Bob");
            Mine("签到");
            WaitFor("Bob@咖啡馆签到");
            // A check-in made moments ago shows 刚刚 or a count of seconds on its own line.
            Assert.Matches(@"\n\s*(刚刚|\d+秒前)\n", Phone.Screen());
            // Pivot 1 lists territories; Bob is lord of both places he added.
            Phone.Pivot(1);
            WaitFor("图书馆");
            Assert.True(Phone.Shows("咖啡馆"));
            // one group per place type, each with its stamp; a stamp opens its detail over the page
            Phone.Pivot(2);
            WaitFor("文化教育");
            Assert.True(Phone.Shows("美食餐饮"));
            Phone.Tap("[image]");
            WaitFor("在美食餐饮类地点签到2次");
            // The stamp's detail is drawn as a child window, and Back closes it without leaving
            // My.Index.
            Assert.Contains("-- child window --", Phone.Screen());
            Phone.Back();
            Assert.IsType<My.Index>(Phone.CurrentPage);
            Assert.False(Phone.Shows("签到2次"));
            Phone.Pivot(3);
            WaitFor("Ann");
            // Settle lets late loads finish before the absence check. Bob follows Ann but she
            // doesn't follow back, so there is no mutual mark.
            Phone.Settle();
            Assert.False(Phone.Shows("互相关注"));
            Phone.Pivot(4);
            // Nobody follows Bob, so the fans pivot shows the empty-list text.
            WaitFor("暂无数据");
        }

        [Fact]
        public void A_fan_followed_back_shows_as_mutual_in_fans_and_following()
        {
            string bob = Account("Bob");
            Account("Ann");
            // Ann follows Bob before he signs in, so his fans list shows her with a follow button
            // and no mutual mark.
            Follow("Ann", bob);
            SignIn("Bob");
            Mine("粉丝");
            WaitFor("加关注");
            Assert.True(Phone.Shows("Ann") && !Phone.Shows("互相关注"));
            Phone.Tap("加关注");
            WaitFor("加关注成功");
            // After following back, the row turns mutual, and the whole-line check confirms the
            // button is gone.
            Assert.True(Phone.Shows("互相关注") && !Line("加关注"));
            Phone.Pivot(4);
            WaitFor("互相关注");
            Assert.True(Phone.Shows("Ann"));
        }

        [Fact]
        public void Lists_page_by_page_index_until_the_server_has_no_more()
        {
            string bob = Account("Bob");
            // There are 21 fans, one more than a page of 20, so a second page is needed and it
            // holds a single row.
            for (int i = 1; i <= 21; i++)
            {
                Account("F" + i.ToString("00"));
                Follow("F" + i.ToString("00"), bob);
            }
            SignIn("Bob");
            Mine("粉丝");
            WaitFor("F21");
            Assert.Equal(20, Rows("F"));
            // The first scroll loads the page with F01. The second scroll gets nothing new, so the
            // count stays at 21.
            Phone.Scroll();
            WaitFor("F01");
            Assert.Equal(21, Rows("F"));
            Phone.Scroll();
            Phone.Settle();
            Assert.Equal(21, Rows("F"));
        }

        [Fact]
        public void A_users_card_from_a_place_follows_them_and_opens_their_pages()
        {
            Account("Bob");
            Account("Ann");
            CheckIn("Bob", "咖啡馆");
            // Putting the phone on the place's coordinates makes the cafe appear in Ann's nearby
            // list.
            Phone.Gps(31.2, 121.5);
            SignIn("Ann");
            WaitFor("咖啡馆");
            Phone.Tap("咖啡馆");
            WaitFor("#txtNickName");
            // Tapping the lord's nickname on the place page opens his user card.
            Phone.Tap("txtNickName");
            WaitFor(typeof(Concern.Index));
            WaitFor("#txtUserName");
            Assert.True(Phone.Shows("咖啡馆") && !Phone.Shows("已关注"));
            Assert.True(Phone.Tap("加关注"));
            WaitFor("加关注成功");
            Assert.True(Phone.Shows("已关注") && Phone.Shows("2 取消关注"));
            // Deactivating and activating again must bring back the card with its follow state.
            Phone.Deactivate();
            Phone.Activate();
            WaitFor("#txtUserName");
            Assert.True(Phone.Shows("已关注") && Phone.Shows("2 取消关注"));
            // 签到 on the card opens that user's own pages, starting with check-ins.
            Phone.Tap("签到");
            WaitFor(typeof(Concern.User));
            WaitFor("Bob@咖啡馆签到");
            Assert.True(Phone.Shows("hello"));
            Phone.Pivot(1);
            WaitFor("15");
            Assert.True(Phone.Shows("咖啡馆"));
            Phone.Pivot(2);
            WaitFor("美食餐饮");
            Phone.Tap("[image]");
            WaitFor("在美食餐饮类地点签到1次");
            Phone.Back();
            // On Bob's fans pivot, the viewer's own row carries neither a follow button nor a
            // followed mark.
            Phone.Pivot(4);
            WaitFor("Ann");
            Phone.Settle();
            Assert.False(Phone.Shows("加关注") || Phone.Shows("已关注"));
            Phone.Back();
            WaitFor(typeof(Concern.Index));
            // unfollowing asks first
            Phone.Answers.Enqueue(MessageBoxResult.Cancel);
            Phone.Tap("取消关注");
            Assert.Contains("提示: 取消对Bob的关注?", Phone.Messages);
            Assert.True(Phone.Shows("已关注"));
            Phone.Tap("取消关注");
            WaitFor("取消关注成功");
            Assert.True(Phone.Shows("2 加关注") && !Phone.Shows("已关注"));
        }

        [Fact]
        public void Another_users_empty_lists_say_so_and_their_following_can_be_followed()
        {
            string bob = Account("Bob");
            Account("Ann");
            // Ann follows both Bob and Carl but has no check-ins or territories, so her check-in
            // and territory pivots show their empty texts.
            Follow("Ann", bob);
            string carl = Account("Carl");
            Follow("Ann", carl);
            SignIn("Bob");
            Mine("粉丝");
            WaitFor("Ann");
            Phone.Tap("Ann");
            WaitFor(typeof(Concern.Index));
            WaitFor("#txtUserName");
            Phone.Tap("签到");
            WaitFor("暂无签到");
            Phone.Pivot(1);
            WaitFor("暂无地盘");
            // Ann follows Bob (the viewer: no button) and Carl (not followed by Bob: follow button)
            Phone.Pivot(3);
            WaitFor("加关注");
            Assert.True(Phone.Shows("Carl") && Phone.Shows("Bob") && !Phone.Shows("已关注"));
            Phone.Tap("加关注");
            WaitFor("加关注成功");
            Assert.True(Phone.Shows("已关注") && !Line("加关注"));
            // attenRt of 1 for Carl, read with Bob's session, confirms on the server that Bob now
            // follows Carl.
            Assert.Equal("1", Call("do=getUser&sessID=" + sess["Bob"] + "&userID=" + carl)["attenRt"]);
        }

        [Fact]
        public void A_private_message_from_a_users_card()
        {
            string bob = Account("Bob");
            string ann = Account("Ann");
            Follow("Bob", ann);
            SignIn("Ann");
            Mine("粉丝");
            WaitFor("Bob");
            Phone.Tap("Bob");
            WaitFor(typeof(Concern.Index));
            WaitFor("#txtUserName");
            Phone.Tap("私信");
            WaitFor(typeof(Pages.Main.Place.SendMessage));
            // Send does nothing while the content box is empty.
            Assert.False(Phone.Tap("发送"));
            Phone.Type("txtContent", "你好");
            Assert.True(Phone.Tap("发送"));
            WaitFor(typeof(Concern.Index));
            WaitFor("发送成功");
            // Bob's first message group must carry the sent text and Ann's user id.
            var group = (Call("do=getMsgGroupList&sessID=" + sess["Bob"] + "&userID=" + bob + "&start=0&pageSize=20")["msgGroups"] as List<object>)[0] as Dictionary<string, object>;
            Assert.Equal("你好", group["lastMsg"]);
            Assert.Equal(ann, group["userID"]);
        }
    }
}
