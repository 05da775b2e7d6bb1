/*
 * Checks that the properties file picks the start page. An empty file opens LoginPage, and a
 * stored username opens LoginPinPage showing that name.
 */
using Galdelin.RemoteConsumption.App.Core.Pages;
using Xunit;

namespace Galdelin.RemoteConsumption.App.Tests
{
    public class StartTests
    {
        [Fact]
        public void FreshStoreOpensLoginAndStoredNameOpensPinLogin()
        {
            using (var fresh = new Session())
            {
                fresh.WaitFor<LoginPage>();
            }

            using (var remembered = new Session("jdevries"))
            {
                remembered.WaitFor<LoginPinPage>();
                Assert.Equal("jdevries", remembered.Find<Xamarin.Forms.Label>("usernameLabel").Text);
            }
        }
    }
}
