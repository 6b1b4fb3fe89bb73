/*
 * Provides the same generic create, read, update and delete calls over a differently named
 * HttpClient: it builds relative URIs, sends requests and maps responses through GetResult. It
 * also lets callers attach identifying headers and a timeout to that client. The Set methods write
 * to DefaultRequestHeaders, so once a value is set it travels with every later request from this
 * instance, which lasts for the DI scope. Request bodies use the shared serializerOptions, and
 * responses are read with Newtonsoft.Json. A failure status or an unreadable body returns a new T
 * instead of throwing.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using PMS.Shared.Core.Enums;
using PMS.Shared.Core.Helpers;
using PMS.Shared.Core.Shared.Interfaces;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace PMS.Blazor.Services.Http.Core.Services
{
    public class PMSApiClient : IPMSApiClient
    {
        private readonly HttpClient httpClient;
        private readonly IMemoryCache memoryCache;
        private readonly bool useCache;
        /// <summary>
        /// These options are constructed without JsonSerializerDefaults.Web, so property names are
        /// written as declared rather than camel-cased as with the parameterless PostAsJsonAsync.
        /// IgnoreCycles writes null where a reference would close a cycle, instead of throwing.
        /// </summary>
        private JsonSerializerOptions serializerOptions = new()
        {
            ReferenceHandler = ReferenceHandler.IgnoreCycles
        };


        public PMSApiClient(IHttpClientFactory clientFactory, IMemoryCache memoryCache)
        {
            // CreateClient returns a fresh HttpClient on each call, so the default headers and
            // timeout set below affect only this instance, never the anonymous client.
            httpClient = clientFactory.CreateClient("PMS.ServerAPI");
            this.memoryCache = memoryCache;
        }

        #region Generisch

        /// <summary>
        /// With default arguments the query always carries loadReferences=False. skip 0 and take 50
        /// still append "&amp;skip=0&amp;take=50", because only null leaves them out.
        /// </summary>
        public async Task<List<T>> GetAsync<T>(string controller, string endpoint = null, int? skip = null, int? take = null, bool loadReferences = false, string? cultureCode = null) where T : new()
        {
            string uri = GenerateUri(controller: controller, endpoint: endpoint, entityId: null, cultureCode: cultureCode, loadReferences: loadReferences, skip: skip, take: take);

            var response = await httpClient.GetAsync(uri);

            return await GetResult<List<T>>(uri, response);
        }

        /// <summary>
        /// Puts only cultureCode in the query, so cultureCode "en" on controller "settings" gives
        /// "settings?cultureCode=en", and reads a single T.
        /// </summary>
        public async Task<T> GetAsync<T>(string controller, string endpoint = null, string? cultureCode = null) where T : new()
        {
            string uri = GenerateUri(controller: controller, endpoint: endpoint, entityId: null, cultureCode: cultureCode, loadReferences: null, skip: null, take: null);

            var response = await httpClient.GetAsync(uri);

            return await GetResult<T>(uri, response);
        }

        /// <summary>
        /// Builds the same URI as the single-object GetAsync; the only difference is that the body
        /// is deserialized as List&lt;T&gt;.
        /// </summary>
        public async Task<List<T>> GetForAsync<T>(string controller, string endpoint = null, string cultureCode = null) where T : new()
        {
            string uri = GenerateUri(controller: controller, endpoint: endpoint, entityId: null, cultureCode: cultureCode, loadReferences: null, skip: null, take: null);

            var response = await httpClient.GetAsync(uri);

            return await GetResult<List<T>>(uri, response);
        }

        /// <summary>
        /// entityId goes into the path and loadReferences (default true) into the query, so id 12
        /// gives "rooms/12?loadReferences=True". The request carries whatever default headers the
        /// client holds at send time.
        /// </summary>
        public async Task<T> GetByIdAsync<T>(object entityId, string controller, string endpoint = null, bool loadReferences = true, string cultureCode = null) where T : new()
        {
            string uri = GenerateUri(controller: controller, endpoint: endpoint, entityId: entityId, cultureCode: cultureCode, loadReferences: loadReferences, skip: null, take: null);

            var request = new HttpRequestMessage(HttpMethod.Get, uri);

            HttpResponseMessage? response = null;
            if (useCache)
            {
                response = memoryCache.Get<HttpResponseMessage>(uri);
            }

            if (response == null)
            {
                response = await httpClient.SendAsync(request);

                if (useCache)
                {
                    memoryCache.Set(uri, response, TimeSpan.FromMinutes(1));
                }
            }

            return await GetResult<T>(uri, response);
        }

        /// <summary>
        /// The null token is swapped for a non-cancellable one before the cast, and the body is
        /// written with serializerOptions.
        /// </summary>
        public async Task<T> PostAsync<T>(object entityDTO, string controller, string endpoint = null, string? cultureCode = null, CancellationToken? cancellationToken = null) where T : new()
        {
            string uri = GenerateUri(controller: controller, endpoint: endpoint, entityId: null, cultureCode: cultureCode, loadReferences: null, skip: null, take: null);

            cancellationToken = cancellationToken ?? new CancellationToken();

            var response = await httpClient.PostAsJsonAsync(uri, entityDTO, serializerOptions, cancellationToken: (CancellationToken)cancellationToken);

            return await GetResult<T>(uri, response);
        }

        /// <summary>
        /// Chosen when a bool is passed third; it adds loadReferences to the query and otherwise
        /// behaves like the overload above.
        /// </summary>
        public async Task<T> PostAsync<T>(object entityDTO, string controller, bool loadReference, string endpoint = null, string? cultureCode = null, CancellationToken? cancellationToken = null) where T : new()
        {
            string uri = GenerateUri(controller: controller, endpoint: endpoint, entityId: null, cultureCode: cultureCode, loadReferences: loadReference, skip: null, take: null);

            cancellationToken = cancellationToken ?? new CancellationToken();

            var response = await httpClient.PostAsJsonAsync(uri, entityDTO, serializerOptions, cancellationToken: (CancellationToken)cancellationToken);

            return await GetResult<T>(uri, response);
        }

        /// <summary>
        /// Sends a POST whose reply is a JSON array; failure gives an empty list.
        /// </summary>
        public async Task<List<T>> PostForAsync<T>(object entityDTO, string controller, string endpoint = null, string? cultureCode = null, CancellationToken? cancellationToken = null) where T : new()
        {
            string uri = GenerateUri(controller: controller, endpoint: endpoint, entityId: null, cultureCode: cultureCode, loadReferences: null, skip: null, take: null);

            cancellationToken = cancellationToken ?? new CancellationToken();

            var response = await httpClient.PostAsJsonAsync(uri, entityDTO, serializerOptions, cancellationToken: (CancellationToken)cancellationToken);

            return await GetResult<List<T>>(uri, response);
        }

        /// <summary>
        /// Sends a PUT to the path without an id, with the body written using serializerOptions and
        /// the reply read as a list; it takes no cancellation token.
        /// </summary>
        public async Task<List<T>> PutForAsync<T>(object entityDTO, string controller, string endpoint = null, string? cultureCode = null) where T : new()
        {
            string uri = GenerateUri(controller: controller, endpoint: endpoint, entityId: null, cultureCode: cultureCode, loadReferences: null, skip: null, take: null);

            var response = await httpClient.PutAsJsonAsync(uri, entityDTO, serializerOptions);

            return await GetResult<List<T>>(uri, response);
        }

        /// <summary>
        /// The id goes into the path as in GetByIdAsync, but no loadReferences parameter is added.
        /// </summary>
        public async Task<T> PutAsync<T>(object entityId, object entityDTO, string controller, string endpoint = null, string? cultureCode = null) where T : new()
        {
            string uri = GenerateUri(controller: controller, endpoint: endpoint, entityId: entityId, cultureCode: cultureCode, loadReferences: null, skip: null, take: null);

            var response = await httpClient.PutAsJsonAsync(uri, entityDTO, serializerOptions);

            return await GetResult<T>(uri, response);
        }

        /// <summary>
        /// Builds only the path; the response is neither checked nor read, so a non-success status
        /// completes normally.
        /// </summary>
        public async Task DeleteAsync(object entityId, string controller, string endpoint = null)
        {
            string uri = GenerateUri(controller: controller, endpoint: endpoint, entityId: entityId, cultureCode: null, loadReferences: null, skip: null, take: null);

            await httpClient.DeleteAsync(uri);
        }

        #endregion

        #region Private Methoden

        /// <summary>
        /// Example: controller "bookings" with skip 10 gives "bookings?skip=10". A null endpoint or
        /// id adds no segment, but an empty string still adds "/", so endpoint "" gives
        /// "bookings/".
        /// </summary>
        private static string GenerateUri(string controller, string endpoint, object entityId, string? cultureCode, bool? loadReferences = null, int? skip = null, int? take = null)
        {
            string uri = controller ?? "";

            if (endpoint != null)
            {
                uri += "/" + endpoint;
            }

            if (entityId != null)
            {
                uri += $"/{entityId}";
            }

            if (cultureCode != null)
            {
                uri = AddParameter(uri, "cultureCode", cultureCode);
            }

            if (loadReferences != null)
            {
                uri = AddParameter(uri, "loadReferences", loadReferences.ToString());
            }

            if (skip != null)
            {
                uri = AddParameter(uri, "skip", skip.ToString());
            }

            if (take != null)
            {
                uri = AddParameter(uri, "take", take.ToString());
            }

            return uri;
        }

        /// <summary>
        /// Appends "name=value" after '?' for the first parameter and after '&amp;' once any '?' is
        /// already in the string.
        /// </summary>
        private static string AddParameter(string uri, string name, string value)
        {
            // Füge den Parameter an die URI an
            if (uri.Contains('?'))
            {
                uri += "&";
            }
            else
            {
                uri += "?";
            }

            uri += name + "=" + value;

            return uri;
        }

        /// <summary>
        /// Follows the same flow as the anonymous client, except that ConstructorHandling lets
        /// Newtonsoft use private or protected parameterless constructors, so nested DTOs without a
        /// public one can still be filled. Non-success statuses and deserialization errors both
        /// produce new T().
        /// </summary>
        private async Task<T> GetResult<T>(string uri, HttpResponseMessage response) where T : new()
        {
            if (response.IsSuccessStatusCode)
            {
                string? s = await response.Content.ReadAsStringAsync();

                var settings = new JsonSerializerSettings
                {
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                    PreserveReferencesHandling = PreserveReferencesHandling.None,
                    ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor
                };

                try
                {
                    // A body holding the JSON literal null makes this return null for reference
                    // types rather than new T().
                    return JsonConvert.DeserializeObject<T>(s, settings);
                }
                catch (Exception ex)
                {
                    Logging.Log(ex, (int)SeverityLevel.ERROR, logger: null, methodName: nameof(GetResult));
                    return new();
                }
            }
            else
            {
                return new();
            }
        }

        #endregion

        #region API übergreifende Metghoden

        /// <summary>
        /// Remove comes before Add because HttpHeaders.Add appends values, and without it a second
        /// call would send two HId values. The Guid is written in its default hyphenated form.
        /// </summary>
        public void SetHotelId(Guid hotelId)
        {
            if (httpClient.DefaultRequestHeaders.Contains("HId"))
            {
                httpClient.DefaultRequestHeaders.Remove("HId");
            }

            httpClient.DefaultRequestHeaders.Add("HId", hotelId.ToString());
        }

        /// <summary>
        /// Uses the same replace pattern for UId, so switching users on a scoped instance
        /// overwrites the previous id.
        /// </summary>
        public void SetUserId(Guid userId)
        {
            if (httpClient.DefaultRequestHeaders.Contains("UId"))
            {
                httpClient.DefaultRequestHeaders.Remove("UId");
            }

            httpClient.DefaultRequestHeaders.Add("UId", userId.ToString());
        }

        /// <summary>
        /// Replaces DId; like the other headers, it is included in every request this HttpClient
        /// sends afterwards.
        /// </summary>
        public void SetDeviceId(Guid deviceId)
        {
            if (httpClient.DefaultRequestHeaders.Contains("DId"))
            {
                httpClient.DefaultRequestHeaders.Remove("DId");
            }

            httpClient.DefaultRequestHeaders.Add("DId", deviceId.ToString());
        }

        /// <summary>
        /// Replaces P with the permissions string as given. HttpHeaders.Add validates the value and
        /// throws FormatException, for example on embedded line breaks.
        /// </summary>
        public void SetPermissions(string permissions)
        {
            if (httpClient.DefaultRequestHeaders.Contains("P"))
            {
                httpClient.DefaultRequestHeaders.Remove("P");
            }

            httpClient.DefaultRequestHeaders.Add("P", permissions);
        }

        /// <summary>
        /// Sends the enum member name, so the header value is always "Blazor".
        /// </summary>
        public void SetRequestSource()
        {
            if (httpClient.DefaultRequestHeaders.Contains("RequestSource"))
            {
                httpClient.DefaultRequestHeaders.Remove("RequestSource");
            }

            httpClient.DefaultRequestHeaders.Add("RequestSource", RequestSource.Blazor.ToString());
        }

        /// <summary>
        /// HttpClient accepts a new Timeout only before its first request, so call this before any
        /// request method, or the setter throws InvalidOperationException. The value must be
        /// positive or Timeout.InfiniteTimeSpan.
        /// </summary>
        public void SetTimeOut(TimeSpan timeout)
        {
            httpClient.Timeout = timeout;
        }

        #endregion

    }
}
