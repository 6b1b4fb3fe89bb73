namespace PMS.Shared.Core.Enums
{
    /// <summary>
    /// Sent by name in the "RequestSource" header, so the back end can tell where a call came from.
    /// </summary>
    public enum RequestSource
    {
        Blazor
    }
}
