/*
 * Drives the app on a simulated phone from launch to the login page, checks that tapping login
 * depends on the entered fields, and checks that pressing back there closes the app.
 */
using Xunit;

namespace ZALDATIA.Tests
{
    public class StartTests : AppTest
    {
        [Fact]
        public void Starts_on_the_login_page_and_back_closes_the_app()
        {
            Launch();
            WaitFor(typeof(ZALDATIA.Pages.Index));
            Assert.True(Phone.Shows("txtLoginEmail") && Phone.Shows("txtLoginPwd"));
            Phone.Type("txtLoginEmail", "ab");
            // A two-character email with no password makes the tap return false.
            Assert.False(Phone.Tap("btnLogin"));
            Phone.Type("txtLoginPwd", "secret");
            // After a password is added, the same tap returns true.
            Assert.True(Phone.Tap("btnLogin"));
            Assert.Contains(Phone.Messages, m => m.Contains("邮箱"));
            Phone.Back();
            Assert.True(Phone.RunUntil(() => Phone.IsClosed));
        }
    }
}
