// Stand-in for the phone's launcher: starts the app against the backend named on the command line,
// prints each page it shows and each alert, and on Enter (or the end of input) puts the app to sleep,
// which saves its properties, and stops.
//   dotnet run --project stubs/Host -- --api http://127.0.0.1:5000 [--dev URL] [--prod URL] [--properties FILE]
// Device settings come from the environment: GALDELIN_SCANNER_FRAME, GALDELIN_DEVICE_LOCATION, GALDELIN_PLACES_FILE.
using System;
using Galdelin.Host;
using Galdelin.RemoteConsumption.App.Core.ApiCalls;

string Setting(string name, string fallback)
{
    var i = Array.IndexOf(args, "--" + name);
    return i >= 0 && i + 1 < args.Length ? args[i + 1] : Environment.GetEnvironmentVariable("GALDELIN_" + name.ToUpperInvariant()) ?? fallback;
}

var api = Setting("api", "http://127.0.0.1:5000");
ApiClient.DevBaseAddress = Setting("dev", api);
ApiClient.ProdBaseAddress = Setting("prod", api);

var phone = Phone.Start(Setting("properties", "properties.json"));
Console.ReadLine();
phone.Sleep();
