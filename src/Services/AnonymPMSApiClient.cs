/*
 * Wraps a named HttpClient from the factory in generic create, read, update and delete calls that
 * return typed objects. Every public method first builds a relative URI with GenerateUri, which
 * appends path segments and then query parameters through AddParameter, and then sends the
 * request; all but DeleteAsync pass the response to GetResult. Request bodies are written by
 * System.Net.Http.Json, while responses are read back with Newtonsoft.Json. A failure status code
 * or a body that fails to deserialize yields a new T instead of an exception, so an empty list or
 * a default object covers both failure and no data.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using PMS.Blazor.Services.Http.Shared.Interfaces;
using PMS.Shared.Core.Enums;
using PMS.Shared.Core.Helpers;
using PMS.Shared.Core.Shared.Interfaces;
using System.Net.Http.Json;
using System.Text.Json;

namespace PMS.Blazor.Services.Http.Core.Services
{
    public class AnonymPMSApiClient : IAnonymPMSApiClient
    {
        private readonly HttpClient httpClient;
        private readonly IMemoryCache memoryCache;
        private readonly bool useCache;

        public AnonymPMSApiClient(IHttpClientFactory clientFactory, IMemoryCache memoryCache)
        {
            // The base address and handlers come from the factory's configuration for this name,
            // and HttpClient resolves the relative URIs built below against that base address.
            httpClient = clientFactory.CreateClient("PMS.ServerAPI.Anonym");
            this.memoryCache = memoryCache;
        }


        #region Generisch

        /// <summary>
        /// Always sends loadReferences, because the non-nullable bool arrives in GenerateUri as a
        /// non-null bool?. Example: controller "rooms", skip 20, take 10 gives
        /// "rooms?loadReferences=False&amp;skip=20&amp;take=10".
        /// </summary>
        public async Task<List<T>> GetAsync<T>(string controller, string endpoint = null, int? skip = null, int? take = null, bool loadReferences = false, string? cultureCode = null) where T : new()
        {
            string uri = GenerateUri(controller: controller, endpoint: endpoint, entityId: null, cultureCode: cultureCode, loadReferences: loadReferences, skip: skip, take: take);

            var response = await httpClient.GetAsync(uri);

            return await GetResult<List<T>>(uri, response);
        }

        /// <summary>
        /// Uses the same URI rules as the list overload but adds no loadReferences, skip or take,
        /// and deserializes the body as a single T; with only a controller the URI is the bare
        /// controller name.
        /// </summary>
        public async Task<T> GetAsync<T>(string controller, string endpoint = null, string? cultureCode = null) where T : new()
        {
            string uri = GenerateUri(controller: controller, endpoint: endpoint, entityId: null, cultureCode: cultureCode, loadReferences: null, skip: null, take: null);

            var response = await httpClient.GetAsync(uri);

            return await GetResult<T>(uri, response);
        }

        /// <summary>
        /// Builds the same URI as the single-object GetAsync but reads the body as List&lt;T&gt;,
        /// so failure returns an empty list.
        /// </summary>
        public async Task<List<T>> GetForAsync<T>(string controller, string endpoint = null, string cultureCode = null) where T : new()
        {
            string uri = GenerateUri(controller: controller, endpoint: endpoint, entityId: null, cultureCode: cultureCode, loadReferences: null, skip: null, take: null);

            var response = await httpClient.GetAsync(uri);

            return await GetResult<List<T>>(uri, response);
        }

        /// <summary>
        /// loadReferences defaults to true and is always sent, and entityId goes into the path
        /// through its string form. For example, id 5 on controller "rooms" gives
        /// "rooms/5?loadReferences=True".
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
        /// A null token is replaced by a default CancellationToken, which can never be cancelled,
        /// so the cast below always succeeds. The body is serialized with the System.Net.Http.Json
        /// default options, which use web defaults such as camel-cased names.
        /// </summary>
        public async Task<T> PostAsync<T>(object entityDTO, string controller, string endpoint = null, string? cultureCode = null, CancellationToken? cancellationToken = null) where T : new()
        {
            string uri = GenerateUri(controller: controller, endpoint: endpoint, entityId: null, cultureCode: cultureCode, loadReferences: null, skip: null, take: null);

            cancellationToken = cancellationToken ?? new CancellationToken();

            var response = await httpClient.PostAsJsonAsync(uri, entityDTO, cancellationToken: (CancellationToken)cancellationToken);

            return await GetResult<T>(uri, response);
        }

        /// <summary>
        /// Sends the same request as PostAsync but expects a JSON array back and returns
        /// List&lt;T&gt;, which is empty on failure.
        /// </summary>
        public async Task<List<T>> PostForAsync<T>(object entityDTO, string controller, string endpoint = null, string? cultureCode = null, CancellationToken? cancellationToken = null) where T : new()
        {
            string uri = GenerateUri(controller: controller, endpoint: endpoint, entityId: null, cultureCode: cultureCode, loadReferences: null, skip: null, take: null);

            cancellationToken = cancellationToken ?? new CancellationToken();

            var response = await httpClient.PostAsJsonAsync(uri, entityDTO, cancellationToken: (CancellationToken)cancellationToken);

            return await GetResult<List<T>>(uri, response);
        }

        /// <summary>
        /// Sends a PUT to the controller/endpoint path with no id segment and reads the reply as a
        /// list. Unlike the POST methods, it takes no cancellation token.
        /// </summary>
        public async Task<List<T>> PutForAsync<T>(object entityDTO, string controller, string endpoint = null, string? cultureCode = null) where T : new()
        {
            string uri = GenerateUri(controller: controller, endpoint: endpoint, entityId: null, cultureCode: cultureCode, loadReferences: null, skip: null, take: null);

            var response = await httpClient.PutAsJsonAsync(uri, entityDTO);

            return await GetResult<List<T>>(uri, response);
        }

        /// <summary>
        /// The id is appended to the path, so entityId 7 with controller "rooms" gives "rooms/7".
        /// </summary>
        public async Task<T> PutAsync<T>(object entityId, object entityDTO, string controller, string endpoint = null, string? cultureCode = null) where T : new()
        {
            string uri = GenerateUri(controller: controller, endpoint: endpoint, entityId: entityId, cultureCode: cultureCode, loadReferences: null, skip: null, take: null);

            var response = await httpClient.PutAsJsonAsync(uri, entityDTO);

            return await GetResult<T>(uri, response);
        }

        /// <summary>
        /// The status code is not examined and nothing is read from the response, so a non-success
        /// reply completes normally; only exceptions raised while sending reach the caller.
        /// </summary>
        public async Task DeleteAsync(object entityId, string controller, string endpoint = null)
        {
            string uri = GenerateUri(controller: controller, endpoint: endpoint, entityId: entityId, cultureCode: null, loadReferences: null, skip: null, take: null);

            await httpClient.DeleteAsync(uri);
        }

        /// <summary>
        /// The compiler picks this overload when a bool is passed third, and it adds loadReferences
        /// to the query, so true gives "?loadReferences=True".
        /// </summary>
        public async Task<T> PostAsync<T>(object entityDTO, string controller, bool loadReference, string endpoint = null, string? cultureCode = null, CancellationToken? cancellationToken = null) where T : new()
        {
            string uri = GenerateUri(controller: controller, endpoint: endpoint, entityId: null, cultureCode: cultureCode, loadReferences: loadReference, skip: null, take: null);

            cancellationToken = cancellationToken ?? new CancellationToken();

            var response = await httpClient.PostAsJsonAsync(uri, entityDTO, cancellationToken: (CancellationToken)cancellationToken);

            return await GetResult<T>(uri, response);
        }

        #endregion

        #region Private Methoden

        /// <summary>
        /// Builds the path first, then adds query parameters in the fixed order cultureCode,
        /// loadReferences, skip, take. A null controller becomes empty, so endpoint "x" alone
        /// yields "/x". Example: controller "rooms", endpoint "free", entityId 5 and cultureCode
        /// "de" give "rooms/free/5?cultureCode=de". Values are appended as given, with no URL
        /// encoding.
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
                // bool?.ToString() yields the capitalized "True" or "False".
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
        /// The separator is chosen by looking for an existing '?', which also catches a query
        /// already inside controller or endpoint. For example, endpoint "search?q=a" plus
        /// cultureCode "de" gives "…/search?q=a&amp;cultureCode=de".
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
        /// Non-success statuses skip reading the body and return new T(). Deserialization errors go
        /// to the shared Logging helper at ERROR severity and also yield new T(), which is why
        /// every public method requires T : new().
        /// </summary>
        private async Task<T> GetResult<T>(string uri, HttpResponseMessage response) where T : new()
        {
            if (response.IsSuccessStatusCode)
            {
                string? s = await response.Content.ReadAsStringAsync();

                var settings = new JsonSerializerSettings
                {
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                    PreserveReferencesHandling = PreserveReferencesHandling.None
                };

                try
                {
                    // If the body is the JSON literal null, this returns null for reference types
                    // instead of new T().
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
    }
}
