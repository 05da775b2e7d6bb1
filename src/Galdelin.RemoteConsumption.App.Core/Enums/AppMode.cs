namespace Galdelin.RemoteConsumption.App.Core.Enums
{
    /// <summary>
    /// Which backend ApiClient calls: Dev for the test user, Prod for everyone else.
    /// </summary>
    public enum AppMode
    {
        Dev,
        Prod
    }
}
