/*
 * UI tests of start-up and sign-in: registering, email and third-party sign-ins, logout, timeouts
 * and the version check. Each test instance has a random six-character id, so its emails and
 * nicknames are new to the server. The helpers chain together: SignIn fills a login form and
 * passes the account-activation page, then FirstTimeOnMainPage dismisses the privacy notice.
 * Restart relaunches with the session emptied and the cookies kept. SignInAgainstVersion serves
 * replies from OwnServer that accept any sign-in and answer checkVersion with the chosen code.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;
using Xunit;
using MainPage = ZALDATIA.Pages.Main.Index;
using LoginPage = ZALDATIA.Pages.Index;

namespace ZALDATIA.Tests
{
    public class SignInTests : AppTest
    {
        /// <summary>
        /// The first six hex characters of a new GUID.
        /// </summary>
        readonly string id = Guid.NewGuid().ToString("N").Substring(0, 6);

        void Register()
        {
            Launch();
            Phone.Pivot(1);
            Phone.Type("txtRegisterEmail", id + "@x.com");
            Phone.Type("txtRegisterPwd", "secret");
            Phone.Type("txtRegisterNickname", "ab");
            Phone.Tap("btnRegiester");
            // A two-letter nickname is below the 4-letter minimum; "nick" plus the id, 10
            // characters, passes.
            Assert.Contains("昵称名字长度为2-7个汉字或4-14个字母、数字！", Phone.Messages);
            Phone.Type("txtRegisterNickname", "nick" + id);
            Phone.Tap("btnRegiester");
            FirstTimeOnMainPage();
        }

        // a new user reads the privacy notice first
        void FirstTimeOnMainPage()
        {
            WaitFor(typeof(MainPage));
            WaitFor("隐私声明");
            Phone.Tap("确定");
        }

        // a new start of the app: its memory is gone, its cookies stay
        void Restart()
        {
            Utils.session("User", null);
            Launch();
            Phone.Settle();
        }

        // signs in on the page, an unknown name is activated here (104) with a nickname
        void SignIn(string nameBox, string pwdBox, string button = "btnLogin")
        {
            Phone.Type(nameBox, id + "@x.com");
            Phone.Type(pwdBox, "secret");
            Phone.Tap(button);
            WaitFor(typeof(ZALDATIA.Pages.LoginAndRegister.ActiveAccount));
            Phone.Type("txtNickName", "nick" + id);
            Phone.Tap("btnActive");
            FirstTimeOnMainPage();
        }

        [Fact]
        public void A_remembered_user_goes_straight_to_the_main_page()
        {
            Register();
            Restart();
            // The user remembered in the cookies skips the login page.
            Assert.IsType<MainPage>(Phone.CurrentPage);
        }

        [Fact]
        public void Signs_in_with_an_email_account()
        {
            Launch();
            Phone.Type("txtLoginPwd", "abc");
            Phone.Type("txtLoginEmail", id + "@x.com");
            Phone.Tap("btnLogin");
            // Three characters break the 4-16 password rule, so the form refuses before anything
            // is sent.
            Assert.Contains("密码密码由4-16位字母和数字组成！", Phone.Messages);
            SignIn("txtLoginEmail", "txtLoginPwd");
            // Menu(1) logs out to the login page, which keeps the email filled in.
            Phone.Menu(1);
            WaitFor(typeof(LoginPage));
            Assert.True(Phone.Shows(id + "@x.com"));
            // the remembered password is in its box
            Phone.Tap("btnLogin");
            WaitFor(typeof(MainPage));
            Phone.Menu(1);
            WaitFor(typeof(LoginPage));
            Phone.Type("txtLoginPwd", "wrong");
            Phone.Tap("btnLogin");
            // The server's rejection arrives later, so RunUntil waits for its message.
            Assert.True(Phone.RunUntil(() => Phone.Messages.Contains("提示: 邮箱或密码输入有误，请重新输入！")));
            Phone.Type("txtLoginPwd", "secret");
            Phone.Tap("btnLogin");
            WaitFor(typeof(MainPage));
        }

        [Fact]
        public void Registers_a_new_account()
        {
            Register();
        }

        [Fact]
        public void Signs_in_with_a_Sina_account_and_logs_out_to_its_page()
        {
            Launch();
            Phone.Tap("新浪微博登录");
            WaitFor(typeof(ZALDATIA.Pages.LoginAndRegister.SinaLogin));
            Phone.Tap("btnLogin");
            Assert.Contains("新浪微博帐号不能为空", Phone.Messages);
            SignIn("txtUserName", "txtPwd");
            Phone.Menu(1);
            WaitFor(typeof(ZALDATIA.Pages.LoginAndRegister.SinaLogin));
            Assert.True(Phone.Shows(id + "@x.com"));
        }

        [Fact]
        public void Signs_in_with_an_SDO_account_and_logs_out_to_the_login_page()
        {
            Launch();
            Phone.Tap("盛大通行证登录");
            WaitFor(typeof(ZALDATIA.Pages.LoginAndRegister.SndaLogin));
            Phone.Type("txtUserName", id);
            // Without a password, the login button does nothing.
            Assert.False(Phone.Tap("btnLogin"));
            SignIn("txtUserName", "txtPwd");
            Phone.Menu(1);
            WaitFor(typeof(LoginPage));
        }

        [Fact]
        public void Logs_out_and_the_next_start_stays_on_the_login_page()
        {
            Register();
            Phone.Menu(0);
            WaitFor(typeof(ZALDATIA.Pages.AboutAndSetting.Index));
            Phone.Back();
            WaitFor(typeof(MainPage));
            Phone.Menu(1);
            WaitFor(typeof(LoginPage));
            Restart();
            // Restart keeps cookies, so landing on the login page shows that logout dropped the
            // remembered user.
            Assert.IsType<LoginPage>(Phone.CurrentPage);
        }

        [Fact]
        public void A_sign_in_that_times_out_asks_to_retry()
        {
            OutOfReach();
            Launch();
            // The first timeout is answered OK to retry and the second Cancel to stop. That gives
            // two identical prompts, after which the button works again.
            Phone.Answers.Enqueue(MessageBoxResult.OK);
            Phone.Answers.Enqueue(MessageBoxResult.Cancel);
            Phone.Type("txtLoginEmail", id + "@x.com");
            Phone.Type("txtLoginPwd", "secret");
            Phone.Tap("btnLogin");
            Assert.True(Phone.RunUntil(() => Phone.Messages.Count == 2));
            Phone.Settle();
            Assert.All(Phone.Messages, m => Assert.Equal("确认: 连接超时，是否重试？", m));
            Assert.True(Phone.Tap("btnLogin"));
        }

        // signs in against a server of the test's own that takes anyone and answers checkVersion with the code
        void SignInAgainstVersion(string code, int? lastCheck)
        {
            var own = OwnServer(request => Reply("200 OK", request.Contains("do=checkVersion") ? "{\"response\":\"" + code + "\",\"message\":\"版本" + code + "\"}"
                : "{\"response\":\"100\",\"message\":\"\",\"data\":{\"userID\":\"1\",\"sessID\":\"s\",\"autoID\":\"a\"}}"));
            // Clearing both copies of the user makes Launch show the login page.
            Utils.cookie("User", null);
            Utils.session("User", null);
            // The last check time is set to now plus lastCheck seconds, or removed when lastCheck
            // is null.
            Utils.cookie("last_check_version_time", lastCheck == null ? null : (Utils.ConvertToUnixTimestamp(DateTime.Now) + lastCheck).ToString());
            // Messages are cleared so each call's assertions see only its own messages.
            Phone.Messages.Clear();
            Launch();
            Phone.Type("txtLoginEmail", id + "@x.com");
            Phone.Type("txtLoginPwd", "secret");
            Phone.Tap("btnLogin");
            Phone.Settle();
            // The server is stopped after Settle, once this sign-in's requests have had their
            // replies.
            own.Stop();
        }

        [Fact]
        public void Version_check_201_shows_the_message_and_goes_on_202_shows_it_and_stops()
        {
            SignInAgainstVersion("201", null);
            Assert.Equal(new[] { "版本201" }, Phone.Messages);
            Assert.IsType<MainPage>(Phone.CurrentPage);
            SignInAgainstVersion("202", null);
            Assert.Equal(new[] { "版本202" }, Phone.Messages);
            // A 202 keeps the app on the login page after showing its message.
            Assert.IsType<LoginPage>(Phone.CurrentPage);
        }

        [Fact]
        public void Version_check_runs_unless_one_was_made_in_the_last_24_hours()
        {
            // -86000 s is under a day's 86400 s, so no check is made and the sign-in reaches the
            // main page. -87000 s is past a day, so the check runs. A time 1000 s in the future
            // doesn't suppress the check either.
            SignInAgainstVersion("202", -86000);
            Assert.Empty(Phone.Messages);
            Assert.IsType<MainPage>(Phone.CurrentPage);
            SignInAgainstVersion("202", -87000);
            Assert.Equal(new[] { "版本202" }, Phone.Messages);
            SignInAgainstVersion("202", 1000);
            Assert.Equal(new[] { "版本202" }, Phone.Messages);
        }
    }
}
