using Galdelin.RemoteConsumption.App.Core;
using Galdelin.RemoteConsumption.App.Core.Pages;
using Galdelin.RemoteConsumption.App.Core.Pages.MainPages;
using Xunit;

namespace Galdelin.RemoteConsumption.App.Tests
{
    public class LoginTests
    {
        [Fact]
        public void KnownUserReachesMainScreenAndIsRemembered()
        {
            using (var session = new Session())
            {
                session.Type("usernameEntry", "jdevries");
                session.Type("passwordEntry", "12345");
                session.Click("Login");
                session.WaitFor<OverviewPage>();
                Assert.Equal("jdevries", session.Phone.Run(() => Core.App.Username));
                Assert.True(session.Phone.WaitUntil(() => ((OverviewPage)session.Page).Models.Count == 4));
            }
        }
    }
}
