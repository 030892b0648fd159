using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using Xunit;

namespace ZALDATIA.Tests
{
    /// <summary>The app's own HTTP path (WebApi over HttpConnection), against a listener of the test's own.</summary>
    public class HttpTests : AppTest
    {
        // each request the listener takes is answered with the next reply added here (none: it stays unanswered)
        readonly BlockingCollection<string> replies = new BlockingCollection<string>();

        public HttpTests()
        {
            Launch();
            WaitFor(typeof(ZALDATIA.Pages.Index));
            OwnServer(request => replies.Take());
        }

        static Dictionary<string, object> Login()
        {
            return new Dictionary<string, object> { { "name", "a@b.com" }, { "pwd", "secret" }, { "auto", "1" } };
        }

        Dictionary<string, object> Ask()
        {
            Dictionary<string, object> got = null;
            WebApi.Instance.loginSiteUser(Login(), r => got = r);
            Assert.True(Phone.RunUntil(() => got != null));
            return got;
        }

        [Fact]
        public void A_reply_not_200_is_code_2_and_a_body_not_JSON_is_code_3()
        {
            replies.Add(Reply("500 Internal Server Error", ""));
            var got = Ask();
            Assert.Equal("2", got["response"]);
            Assert.Equal("服务器错误", got["message"]);
            replies.Add(Reply("200 OK", "<html>busy</html>"));
            got = Ask();
            Assert.Equal("3", got["response"]);
            Assert.Equal("数据格式错误", got["message"]);
        }

        [Fact]
        public void A_reply_that_does_not_come_in_time_is_code_1()
        {
            Dictionary<string, object> got = null;
            var param = Login();
            param["do"] = "loginSiteUser";
            // the actions send with the default time-out (60 s); call_api takes the caller's time-out in seconds
            typeof(WebApi).GetMethod("call_api", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(WebApi.Instance, new object[] { param, new System.Action<Dictionary<string, object>>(r => got = r), 1, null, null });
            Assert.True(Phone.RunUntil(() => got != null, 5));
            Assert.Equal("1", got["response"]);
            Assert.Equal("网络连接超时", got["message"]);
            replies.Add(Reply("200 OK", "{}")); // .NET's Abort leaves the request open until it is answered
        }

        [Fact]
        public void A_reply_reaches_only_the_page_that_asked()
        {
            Dictionary<string, object> first = null;
            WebApi.Instance.loginSiteUser(Login(), r => first = r);
            Phone.Pivot(1); // a tab change (like a navigation) moves the page counter
            replies.Add(Reply("200 OK", "{\"response\":\"100\",\"message\":\"first\"}"));
            Assert.True(Phone.RunUntil(() => replies.Count == 0));
            replies.Add(Reply("200 OK", "{\"response\":\"100\",\"message\":\"second\"}"));
            Assert.Equal("second", Ask()["message"]);
            Phone.Settle();
            Assert.Null(first);
        }
    }
}
