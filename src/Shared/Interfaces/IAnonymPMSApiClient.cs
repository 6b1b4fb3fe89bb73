namespace PMS.Blazor.Services.Http.Shared.Interfaces
{
    /// <summary>
    /// Anonymous calls to the PMS back end, through the named client "PMS.ServerAPI.Anonym".
    /// </summary>
    public interface IAnonymPMSApiClient
    {
        #region Generisch

        /// <summary>
        /// Naming skip or take selects this list overload over the single-object one.
        /// loadReferences is always sent, e.g. "Rooms?loadReferences=False&amp;take=1".
        /// </summary>
        Task<List<T>> GetAsync<T>(string controller, string endpoint = null, int? skip = null, int? take = null, bool loadReferences = false, string? cultureCode = null) where T : new();

        Task<T> GetAsync<T>(string controller, string endpoint = null, string? cultureCode = null) where T : new();

        Task<List<T>> GetForAsync<T>(string controller, string endpoint = null, string cultureCode = null) where T : new();

        /// <summary>
        /// Unlike the list read, this defaults loadReferences to true.
        /// </summary>
        Task<T> GetByIdAsync<T>(object entityId, string controller, string endpoint = null, bool loadReferences = true, string cultureCode = null) where T : new();

        /// <summary>
        /// Bodies go out with camelCase names, e.g. {"id":4,"name":"Anna","parent":null}.
        /// </summary>
        Task<T> PostAsync<T>(object entityDTO, string controller, string endpoint = null, string? cultureCode = null, CancellationToken? cancellationToken = null) where T : new();

        Task<List<T>> PostForAsync<T>(object entityDTO, string controller, string endpoint = null, string? cultureCode = null, CancellationToken? cancellationToken = null) where T : new();

        Task<List<T>> PutForAsync<T>(object entityDTO, string controller, string endpoint = null, string? cultureCode = null) where T : new();

        Task<T> PutAsync<T>(object entityId, object entityDTO, string controller, string endpoint = null, string? cultureCode = null) where T : new();

        Task DeleteAsync(object entityId, string controller, string endpoint = null);

        /// <summary>
        /// A bool third argument picks this overload, and a string picks the one above.
        /// </summary>
        Task<T> PostAsync<T>(object entityDTO, string controller, bool loadReference, string endpoint = null, string? cultureCode = null, CancellationToken? cancellationToken = null) where T : new();

        #endregion
    }
}
