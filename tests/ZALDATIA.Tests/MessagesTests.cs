/*
 * Tests the messages page, a feed's comments and private conversations, with other people acting
 * through the base class's Call and stored sessions while the app signs in as one account after
 * another. Feeds sets up two accounts where amyamy follows bobby and bobby's added place gives him
 * feeds; Messages and Comments take the app from the main page to the pages under test. Find and
 * Highlighted read the current page's element tree directly where screen text cannot show colour
 * or order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Xunit;
using Concern = ZALDATIA.Pages.Main.Concern;
using Place = ZALDATIA.Pages.Main.Place;

namespace ZALDATIA.Tests
{
    public class MessagesTests : AppTest
    {
        // bobby adds a place, so he has feeds (he opened it and became its lord); amyamy follows him
        string Feeds()
        {
            string bob = Account("bobby");
            Account("amyamy");
            Call("do=addAtten&sessID=" + sess["amyamy"] + "&userID=" + bob);
            return (string)Call("do=addPoi&sessID=" + sess["bobby"] + "&poiName=Cafe&typeID=72&address=Road 1&lat=31.2&lng=121.5")["poiID"];
        }

        // the "me" tab's unread count opens the messages page
        void Messages()
        {
            Phone.Pivot(2);
            WaitFor("条消息");
            Phone.Tap("条消息");
            WaitFor(typeof(Place.MessagePage));
        }

        // the first feed's comments, from the friends' feed tab of the main page
        void Comments()
        {
            Phone.Pivot(1);
            WaitFor("评论");
            Phone.Tap("评论");
            WaitFor(typeof(Concern.CommentsList));
        }

        object Find(string name) { return ((FrameworkElement)Phone.CurrentPage).FindName(name); }

        // the nickname of the first conversation row is orange
        bool Highlighted()
        {
            // Reads the first row's second child panel's first TextBlock, so it depends on the row
            // layout; orange is ARGB 255, 255, 102, 0.
            var row = (Grid)((Panel)Find("listBoxMessage")).Children[0];
            var nick = (TextBlock)((Panel)row.Children[1]).Children[0];
            return nick.Foreground is SolidColorBrush && ((SolidColorBrush)nick.Foreground).Color.Equals(Color.FromArgb(255, 255, 102, 0));
        }

        [Fact]
        public void A_comment_on_a_feed_is_seen_under_comments_to_me_and_replied_to()
        {
            Feeds();
            SignIn("amyamy");
            Comments();
            Phone.Tap("txtComment");
            // An empty comment box makes the confirm tap fail, as Tap returns false.
            Assert.False(Phone.Tap("确认"));
            Phone.Type("txtComment", "nice place");
            // with the server out of reach, a retry and then no more: the text stays in the box
            string url = OutOfReach();
            // Old messages are cleared so the count of three covers only this send and its queued
            // OK and Cancel answers.
            Phone.Messages.Clear();
            Phone.Answers.Enqueue(MessageBoxResult.OK);
            Phone.Answers.Enqueue(MessageBoxResult.Cancel);
            Phone.Tap("确认");
            Assert.True(Phone.RunUntil(() => Phone.Messages.Count == 3));
            Assert.True(Phone.Shows("[nice place]  #txtComment"), Phone.Screen());
            SystemConfig.data["service_url"] = url;
            Phone.Tap("txtComment");
            Phone.Tap("确认");
            WaitFor("评论成功");
            Phone.Back();
            SignIn("bobby");
            Messages();
            Phone.Pivot(1);
            WaitFor("nice place");
            // A fresh comment shows its time as 刚刚 or some seconds ago, on a line of its own.
            Assert.Matches(@"\n\s*(刚刚|\d+秒前)\n", Phone.Screen());
            Phone.Tap("nice place");
            WaitFor(typeof(Concern.ReplyComment));
            Phone.Type("txtReply", "thanks");
            // The reply send fails the same way; the queued Cancel stops retries and the text
            // stays in txtReply.
            OutOfReach();
            Phone.Answers.Enqueue(MessageBoxResult.Cancel);
            Phone.Tap("回复");
            Assert.True(Phone.RunUntil(() => Phone.Shows("[thanks]  #txtReply")), Phone.Screen());
            SystemConfig.data["service_url"] = url;
            Phone.Tap("回复");
            WaitFor("回消息成功");
            Phone.Back();
            Comments();
            WaitFor("回复amyamy:thanks");
            // A reply sent from the messages page confirms with 回消息成功; the comments page's own
            // 回复评论成功 shows only after the second reply sent there.
            Assert.False(Phone.Shows("回复评论成功"));
            Phone.Tap("nice place");
            WaitFor(typeof(Concern.ReplyComment));
            Phone.Type("txtReply", "welcome");
            Phone.Tap("回复");
            WaitFor("回复评论成功");
            Assert.Equal(2, Phone.Screen().Split("回复amyamy:").Length - 1);
            // Three comments now: amyamy's and the two replies.
            Assert.Matches(@"评论\s+3\n", Phone.Screen());
        }

        [Fact]
        public void The_place_of_a_feed_opens_from_its_comments()
        {
            string cafe = Feeds();
            SignIn("amyamy");
            Comments();
            Phone.Tap("Cafe");
            WaitFor(typeof(Place.Index));
            Assert.True(Phone.Shows("/page/Main/Place/Index.xaml?poiID=" + cafe + " =="), Phone.Screen());
        }

        [Fact]
        public void Two_people_exchange_private_messages_from_their_conversation()
        {
            string bob = Account("bobby");
            string amy = Account("amyamy");
            Call("do=sendMsg&sessID=" + sess["amyamy"] + "&recvID=" + bob + "&content=hello");
            SignIn("bobby");
            Messages();
            WaitFor("hello");
            // amyamy's message makes bobby's first conversation row orange; after he replies and
            // refreshes it no longer is.
            Assert.True(Phone.RunUntil(Highlighted));
            Assert.Matches(@"\n\s*(刚刚|\d+秒前)\n", Phone.Screen());
            Phone.Tap("hello");
            WaitFor(typeof(Place.MessageGroupDetails));
            WaitFor("hello");
            Phone.Tap("txtMsg");
            Assert.False(Phone.Tap("发送"));
            Phone.Type("txtMsg", "hi amy");
            Phone.Tap("发送");
            WaitFor("发消息成功");
            Phone.Back();
            WaitFor(typeof(Place.MessagePage));
            Phone.Tap("刷新");
            WaitFor("hi amy");
            Assert.False(Highlighted());
            Phone.Back();
            SignIn("amyamy");
            Messages();
            WaitFor("hi amy");
            Phone.Tap("hi amy");
            WaitFor(typeof(Place.MessageGroupDetails));
            WaitFor("hello");
            Phone.Tap("txtMsg");
            Phone.Type("txtMsg", "see you");
            Phone.Tap("发送");
            WaitFor("发消息成功");
            var docks = ((IEnumerable<Place.MessageGroupDetails.MessageGroupDetail>)((ItemsControl)Find("listBoxMessageGroupDetail")).ItemsSource).Select(m => m.Dock);
            // From amyamy's view her own messages dock right and bobby's left: hello, hi amy, see
            // you.
            Assert.Equal(new[] { Dock.Right, Dock.Left, Dock.Right }, docks);
            // 22 more from bobby make 25 in all; the opened conversation shows the newest 20,
            // more03 to more22, and Scroll loads more01, more02 and the first three, so hello
            // arrives last.
            for (int i = 1; i <= 22; i++) Call("do=sendMsg&sessID=" + sess["bobby"] + "&recvID=" + amy + "&content=more" + i.ToString("00"));
            Phone.Back();
            WaitFor(typeof(Place.MessagePage));
            Phone.Tap("刷新");
            WaitFor("more22");
            Phone.Tap("more22");
            WaitFor(typeof(Place.MessageGroupDetails));
            WaitFor("more03");
            Assert.False(Phone.Shows("more02"));
            Phone.Scroll();
            WaitFor("hello");
            Assert.Equal(25, ((ItemsControl)Find("listBoxMessageGroupDetail")).ItemsSource.Cast<object>().Count());
        }

        [Fact]
        public void The_system_conversation_takes_no_reply()
        {
            string cafe = Feeds();
            // Three check-ins by amyamy make her the new lord of bobby's place, which reaches
            // bobby as a system message.
            for (int i = 0; i < 3; i++) Call("do=checkIn&sessID=" + sess["amyamy"] + "&poiID=" + cafe + "&content=hi");
            SignIn("bobby");
            Messages();
            WaitFor("系统消息");
            Phone.Tap("系统消息");
            WaitFor(typeof(Place.MessageGroupDetails));
            WaitFor("amyamy成为了Cafe的新地主");
            Assert.False(Phone.Shows("#txtMsg"));
        }

        [Fact]
        public void Comments_and_comments_to_me_come_a_page_of_twenty_at_a_time()
        {
            Feeds();
            // The first feed in bobby's own follow list, read through the base Call's
            // dictionaries, receives the 21 comments.
            string feed = (string)((Dictionary<string, object>)((List<object>)Call("do=getAttenFeedList&sessID=" + sess["bobby"] + "&startID=0&pageSize=20")["feeds"])[0])["feedID"];
            for (int i = 1; i <= 21; i++) Call("do=sendCmt&sessID=" + sess["amyamy"] + "&feedID=" + feed + "&cmtID=0&content=cmt" + i.ToString("00"));
            SignIn("bobby");
            Messages();
            Phone.Pivot(1);
            // Both lists show the newest twenty, cmt02 to cmt21, and cmt01 only after Scroll.
            WaitFor("cmt21");
            Assert.False(Phone.Shows("cmt01"));
            Phone.Scroll();
            WaitFor("cmt01");
            Phone.Back();
            Comments();
            WaitFor("cmt21");
            Assert.False(Phone.Shows("cmt01"));
            Phone.Scroll();
            WaitFor("cmt01");
        }
    }
}
