namespace PMS.Shared.Core.Shared.Interfaces
{
    /// <summary>
    /// Signed-in calls to the PMS back end, and the session headers that go out with each of them.
    /// </summary>
    public interface IPMSApiClient
    {
        #region Generisch

        /// <summary>
        /// Query order is loadReferences, skip, take, e.g.
        /// "Guests/search?loadReferences=False&amp;skip=0&amp;take=20".
        /// </summary>
        Task<List<T>> GetAsync<T>(string controller, string endpoint = null, int? skip = null, int? take = null, bool loadReferences = false, string? cultureCode = null) where T : new();

        Task<T> GetAsync<T>(string controller, string endpoint = null, string? cultureCode = null) where T : new();

        Task<List<T>> GetForAsync<T>(string controller, string endpoint = null, string cultureCode = null) where T : new();

        /// <summary>
        /// loadReferences defaults to true. cultureCode comes first in the query, e.g.
        /// "Rooms/5?cultureCode=de&amp;loadReferences=True".
        /// </summary>
        Task<T> GetByIdAsync<T>(object entityId, string controller, string endpoint = null, bool loadReferences = true, string cultureCode = null) where T : new();

        Task<T> PostAsync<T>(object entityDTO, string controller, string endpoint = null, string? cultureCode = null, CancellationToken? cancellationToken = null) where T : new();

        Task<T> PostAsync<T>(object entityDTO, string controller, bool loadReference, string endpoint = null, string? cultureCode = null, CancellationToken? cancellationToken = null) where T : new();

        Task<List<T>> PostForAsync<T>(object entityDTO, string controller, string endpoint = null, string? cultureCode = null, CancellationToken? cancellationToken = null) where T : new();

        Task<List<T>> PutForAsync<T>(object entityDTO, string controller, string endpoint = null, string? cultureCode = null) where T : new();

        Task<T> PutAsync<T>(object entityId, object entityDTO, string controller, string endpoint = null, string? cultureCode = null) where T : new();

        Task DeleteAsync(object entityId, string controller, string endpoint = null);

        #endregion

        #region API übergreifende Metghoden

        /// <summary>
        /// Sent as the HId header on every later call of this instance. A second call replaces the
        /// value and does not add one.
        /// </summary>
        void SetHotelId(Guid hotelId);

        void SetUserId(Guid userId);

        void SetDeviceId(Guid deviceId);

        /// <summary>
        /// Sent unchanged as the P header.
        /// </summary>
        void SetPermissions(string permissions);

        /// <summary>
        /// Sets the RequestSource header to "Blazor".
        /// </summary>
        void SetRequestSource();

        /// <summary>
        /// A call that runs past this ends in a TaskCanceledException.
        /// </summary>
        void SetTimeOut(TimeSpan timeout);

        #endregion
    }
}
