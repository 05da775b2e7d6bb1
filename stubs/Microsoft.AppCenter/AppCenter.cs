// Stand-in for Microsoft.AppCenter (not served here): the analytics and crash service. It starts the
// services it is given and sends nothing.
using System;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
            Console.WriteLine($"AppCenter: started {string.Join(", ", Array.ConvertAll(services, s => s.Name))}");
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
    }
}
