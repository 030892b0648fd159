/*
 * Checks that loginSiteUser ends the app when a required parameter is missing.
 */
using System.Collections.Generic;
using Xunit;
using ZALDATIA;

namespace ZALDATIA.Tests
{
    public class WebApiTests
    {
        [Fact]
        public void Missing_required_field_ends_the_app()
        {
            var param = new Dictionary<string, object> { { "name", "a@b.com" } };
            // ExitException stands in for the app exiting.
            Assert.Throws<ExitException>(() => WebApi.Instance.loginSiteUser(param, null));
        }
    }
}
