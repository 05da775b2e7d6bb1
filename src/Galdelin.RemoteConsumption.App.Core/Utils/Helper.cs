/*
 * Declares a class with no access modifier, so it is internal to this assembly; it holds no state
 * and nothing runs when it is built.
 */
using Galdelin.RemoteConsumption.App.Core.ApiCalls;
using Galdelin.RemoteConsumption.App.Core.Models;
using Galdelin.RemoteConsumption.App.Core.ViewModels;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Galdelin.RemoteConsumption.App.Core.Utils
{
    /// <summary>
    /// Has no members beyond an empty constructor.
    /// </summary>
    class Helper
    {
        /// <summary>
        /// Although the constructor is public, only code in the same assembly can call it, because
        /// the class is internal.
        /// </summary>
        public Helper()
        {
        }
    }
}
