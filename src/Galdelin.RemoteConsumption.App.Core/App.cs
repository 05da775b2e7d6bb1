/*
 * Builds app-wide colour and style resources, then opens the PIN login page if a non-blank
 * username is stored in the persistent Properties dictionary, and the full login page if not.
 * Static helpers replace Current.MainPage with the login, PIN or main page, each on the same blue
 * background. SetAppMode sets a shared static mode from a username.
 */
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Galdelin.RemoteConsumption.App.Core.Enums;
using Galdelin.RemoteConsumption.App.Core.Pages;
using ZXing.Net.Mobile.Forms;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
namespace Galdelin.RemoteConsumption.App.Core
{
	public class App : Application
	{
		/// <summary>
		/// Blank and missing entries are treated alike: the getter turns both into null, and the
		/// setter deletes the key instead of storing whitespace.
		/// </summary>
		public static string Username
		{
			get { 
				if ( !Current.Properties.ContainsKey("Username"))
				{
					return null;
				}
				if(string.IsNullOrWhiteSpace((Current.Properties["Username"].ToString())))
                {
					return null;
                }
				return Current.Properties["Username"].ToString();
			}
            set {
                if (string.IsNullOrWhiteSpace(value))
                    Current.Properties.Remove("Username");
                else
                    Current.Properties["Username"] = value;
            }
		}

        public static AppMode Mode { get; set; }
		public App ()
		{
			InitializeComponent();

			// The constructor runs before OnStart, so this reads only a name persisted from an
			// earlier session.
			if (Username != null)
			{
				GotoLoginPinScreen();
			}
			else
			{
				GotoLoginScreen();
			}
		}
        public static void SetAppMode(string userName)
        {
            // This is an exact, case-sensitive match, so any other name, including null, selects
            // Prod.
            if (userName == "wavinappuser")
            {
                Mode = AppMode.Dev;
            }
            else
            {
                Mode = AppMode.Prod;
            }
        }
        public static void GotoLoginScreen()
		{
            Current.MainPage = new LoginPage
            {
                BackgroundColor = Color.FromHex("#244B90")
            };

        }
        public static void GotoLoginPinScreen()
        {
            Current.MainPage = new LoginPinPage
            {
                BackgroundColor = Color.FromHex("#244B90")
            };

        }
        public static void GotoMainScreen()
		{
			Current.MainPage = new MainPage
            {
                BackgroundColor = Color.FromHex("#244B90")
            };
		}

		protected override void OnStart()
		{
			// An empty string stored here still reads back as null through Username.
			if (!Current.Properties.ContainsKey("Username"))
				Current.Properties["Username"] = "";
			// Handle when your app starts
			AppCenter.Start("ios={Your iOS App secret here};" +
				  "uwp={Your UWP App secret here};" +
				  "android={Your Android App secret here}",
				  typeof(Analytics), typeof(Crashes));
		}

		protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }

        private void InitializeComponent()
        {
            var resources = new ResourceDictionary();
            Resources = resources;
            resources.Add("NavigationPrimary", Color.FromHex("#2196F3"));
            resources.Add("BelvodorBlue", Color.FromHex("#244B90"));

            var navigationPageStyle = new Style(typeof(NavigationPage));
            navigationPageStyle.Setters.Add(new Setter
            {
                Property = NavigationPage.BarBackgroundColorProperty,
                Value = resources["BelvodorBlue"]
            });
            navigationPageStyle.Setters.Add(new Setter
            {
                Property = NavigationPage.BarTextColorProperty,
                Value = resources["BelvodorBlue"]
            });
            resources.Add(navigationPageStyle);

            var entryStyle = new Style(typeof(Entry));
            entryStyle.Setters.Add(new Setter
            {
                Property = VisualElement.BackgroundColorProperty,
                Value = Color.Transparent
            });
            resources.Add(entryStyle);
        }
    }
}
