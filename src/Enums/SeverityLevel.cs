namespace PMS.Shared.Core.Enums
{
    /// <summary>
    /// Holds one level only, so default(SeverityLevel) is ERROR.
    /// </summary>
    public enum SeverityLevel
    {
        ERROR
    }
}
