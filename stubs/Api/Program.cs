// Stand-in for the app's backend (see Backend.cs). Start: dotnet run --project stubs/Api -- --urls http://127.0.0.1:5000
Galdelin.Api.Backend.Build(args).Run();
