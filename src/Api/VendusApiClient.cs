/*
 * Wraps the Vendus REST API to read the account, stores and products and to adjust stock. The GET
 * and POST helpers each build a new HttpClient with Basic authentication and also add the API key
 * to the request parameters. They hand the response to ProcessResponseAsync, which turns
 * JSON-embedded errors and failure statuses into VendusApiException. List endpoints go through
 * GetAllPagesAsync, which keeps requesting pages until a short, empty or repeated page, the page
 * cap or a tolerated 404 ends the loop. Public methods then map the parsed dictionaries onto the
 * DTO types through their FromDict factories.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Lorvevex.Config;

namespace Lorvevex.Api
{
    /// <summary>
    /// Raised for transport failures, embedded API errors and failure statuses; transport failures
    /// keep the original exception as InnerException.
    /// </summary>
    public class VendusApiException : Exception
    {
        public VendusApiException(string message) : base(message) { }
        public VendusApiException(string message, Exception inner) : base(message, inner) { }
    }

    // Minimal Vendus REST API client: HTTP Basic Auth with the API Key as the
    // username and an empty password, JSON responses.
    public class VendusApiClient
    {
        /// <summary>
        /// The page size asked of the server. GetAllPagesAsync detects the last page from the size
        /// of the first page actually returned, not from this value.
        /// </summary>
        private const int RequestedPageSize = 1000;
        /// <summary>
        /// Caps a listing at 50 requests, which at 1000 records per page bounds it to 50,000
        /// records.
        /// </summary>
        private const int MaxPages = 50;

        /// <summary>
        /// Never null after construction. An empty key means no api_key parameter is added, and the
        /// Basic credential encodes just ":".
        /// </summary>
        private readonly string _apiKey;
        private readonly string _baseUrl;

        /// <summary>
        /// A blank base URL falls back to the default Vendus address from settings, and a trailing
        /// "/" is ensured so paths like "products/" can be appended directly.
        /// </summary>
        public VendusApiClient(string apiKey, string baseUrl)
        {
            _apiKey = apiKey ?? string.Empty;
            _baseUrl = string.IsNullOrWhiteSpace(baseUrl) ? AppSettings.DefaultBaseUrl : baseUrl;
            if (!_baseUrl.EndsWith("/")) _baseUrl = _baseUrl + "/";
        }

        private HttpClient CreateClient()
        {
            var client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(30);
            string auth = Convert.ToBase64String(Encoding.ASCII.GetBytes(_apiKey + ":"));
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", auth);
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            return client;
        }

        /// <summary>
        /// Parameters with null or empty values are dropped, and keys and values are
        /// percent-escaped, e.g. q = "a b" becomes "q=a%20b". If nothing remains, the result is an
        /// empty string rather than a lone "?".
        /// </summary>
        private static string BuildQuery(Dictionary<string, string> parameters)
        {
            if (parameters == null || parameters.Count == 0) return string.Empty;
            var parts = new List<string>();
            foreach (var kv in parameters)
            {
                if (string.IsNullOrEmpty(kv.Value)) continue;
                parts.Add(Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value));
            }
            if (parts.Count == 0) return string.Empty;
            return "?" + string.Join("&", parts);
        }

        private async Task<string> GetAsync(string path, Dictionary<string, string> parameters, bool treatNotFoundAsEmpty = false)
        {
            // Copies the caller's dictionary so that adding api_key never changes it. The key
            // travels in the query string in addition to the Basic header.
            var allParams = parameters == null ? new Dictionary<string, string>() : new Dictionary<string, string>(parameters);
            if (!string.IsNullOrEmpty(_apiKey))
                allParams["api_key"] = _apiKey;

            using (var client = CreateClient())
            {
                string url = _baseUrl + path + BuildQuery(allParams);
                HttpResponseMessage response;
                try
                {
                    response = await client.GetAsync(url).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    throw new VendusApiException("Não foi possível ligar ao servidor Vendus. Verifique a ligação à internet.", ex);
                }
                // A null return happens only when treatNotFoundAsEmpty is set and the server
                // answered 404.
                return await ProcessResponseAsync(response, treatNotFoundAsEmpty).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Sends the parameters as a form-encoded body. The api_key is placed both in that body and
        /// in the URL query, while the other parameters go only in the body.
        /// </summary>
        private async Task<string> PostAsync(string path, Dictionary<string, string> parameters)
        {
            var allParams = parameters == null ? new Dictionary<string, string>() : new Dictionary<string, string>(parameters);
            if (!string.IsNullOrEmpty(_apiKey))
                allParams["api_key"] = _apiKey;

            using (var client = CreateClient())
            {
                using (var content = new FormUrlEncodedContent(allParams))
                {
                    string url = _baseUrl + path + (string.IsNullOrEmpty(_apiKey) ? string.Empty : "?api_key=" + Uri.EscapeDataString(_apiKey));
                    HttpResponseMessage response;
                    try
                    {
                        response = await client.PostAsync(url, content).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        throw new VendusApiException("Não foi possível ligar ao servidor Vendus. Verifique a ligação à internet.", ex);
                    }
                    return await ProcessResponseAsync(response, false).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// The body is parsed before the status check because Vendus can report errors in JSON
        /// under a success status, and such a reply still throws. Parse failures leave apiError
        /// null.
        /// </summary>
        private async Task<string> ProcessResponseAsync(HttpResponseMessage response, bool treatNotFoundAsEmpty)
        {
            string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            // Vendus reports some errors (e.g. invalid API key) inside the JSON.
            string apiError = null;
            try
            {
                var parsed = Json.ParseObject(body);
                apiError = Json.GetErrorMessage(parsed);
            }
            catch
            {
                // Not JSON or empty body; handled below.
            }

            if (response.IsSuccessStatusCode)
            {
                if (!string.IsNullOrWhiteSpace(apiError))
                {
                    throw new VendusApiException(apiError);
                }
                return body;
            }

            // Checked before the embedded error, so with treatNotFoundAsEmpty a 404 returns null
            // even when its body carries an error message.
            if (response.StatusCode == HttpStatusCode.NotFound && treatNotFoundAsEmpty)
            {
                return null;
            }

            if (!string.IsNullOrWhiteSpace(apiError))
            {
                throw new VendusApiException(apiError);
            }

            throw new VendusApiException(
                DescribeStatus((int)response.StatusCode) + DescribeBody(body));
        }

        /// <summary>
        /// Appends a short excerpt of the body only when it looks like plain text; JSON and HTML
        /// bodies add nothing.
        /// </summary>
        private static string DescribeBody(string body)
        {
            if (string.IsNullOrWhiteSpace(body))
                return string.Empty;

            string trimmed = body.Trim();

            // Don't dump raw HTML / JSON error blobs into the user's message.
            if (trimmed.StartsWith("{") || trimmed.StartsWith("["))
                return string.Empty;
            if (trimmed.StartsWith("<"))
                return string.Empty;

            // Example: a 250-character text body is cut to its first 200 characters plus "...",
            // placed in its own paragraph after the status text.
            if (trimmed.Length > 200)
                trimmed = trimmed.Substring(0, 200) + "...";

            return Environment.NewLine + Environment.NewLine + "Resposta do servidor: " + trimmed;
        }

        /// <summary>
        /// An instance method because the 401/403 and 404 texts include the configured base URL, so
        /// the user can check it, as those messages ask.
        /// </summary>
        private string DescribeStatus(int status)
        {
            switch (status)
            {
                case 401:
                case 403:
                    return string.Format(CultureInfo.InvariantCulture,
                        "API Key inválida ou sem permissões ({0}). Confirme também que o URL base corresponde ao país da conta: {1}", status, _baseUrl);
                case 404:
                    return string.Format(CultureInfo.InvariantCulture,
                        "Recurso não encontrado (404) em {0}. Verifique o URL base configurado.", _baseUrl);
                case 429:
                    return "Demasiados pedidos seguidos (429). Aguarde um momento e tente novamente.";
                default:
                    return string.Format(CultureInfo.InvariantCulture, "O servidor Vendus devolveu o erro {0}.", status);
            }
        }

        /// <summary>
        /// Collects every record of a listing. Example: with 1000 requested, page 1 returns 1000
        /// (pageSize = 1000) and page 2 returns 340; since 340 &lt; 1000 the loop stops with 1340
        /// records. A null page (tolerated 404) or an empty page also stops it.
        /// </summary>
        private async Task<List<Dictionary<string, object>>> GetAllPagesAsync(string path, Dictionary<string, string> parameters, bool treatNotFoundAsEmpty = false)
        {
            var all = new List<Dictionary<string, object>>();
            int pageSize = -1;
            string previousFirstId = null;

            for (int page = 1; page <= MaxPages; page++)
            {
                // The caller's parameters are copied per page, so per_page and page never leak
                // into the caller's dictionary.
                var pageParams = parameters == null ? new Dictionary<string, string>() : new Dictionary<string, string>(parameters);
                pageParams["per_page"] = RequestedPageSize.ToString(CultureInfo.InvariantCulture);
                pageParams["page"] = page.ToString(CultureInfo.InvariantCulture);

                string json = await GetAsync(path, pageParams, treatNotFoundAsEmpty).ConfigureAwait(false);
                if (json == null)
                    break;

                var pageItems = Json.ParseList(json);
                if (pageItems.Count == 0)
                    break;

                // If a page repeats the same first record as the previous one,
                // the API is ignoring pagination and returning everything at
                // once. Stop instead of looping.
                string firstId = Json.GetS(pageItems[0], "id", null);
                // Example: if the server ignores paging and returns the same 25 records each time,
                // page 1 sets pageSize to 25. Page 2 repeats the first id, so it is dropped and
                // the loop ends with 25 records. Records without an id disable this check.
                if (previousFirstId != null && firstId != null && firstId == previousFirstId)
                    break;
                previousFirstId = firstId;

                all.AddRange(pageItems);

                // The first page's count becomes the reference size, so a server-side cap below
                // the requested 1000 still lets a later, smaller page be recognised as the last.
                if (pageSize < 0)
                    pageSize = pageItems.Count;

                if (pageItems.Count < pageSize)
                    break;
            }

            return all;
        }

        /// <summary>
        /// Returns true when the body parses to a non-null value. Authentication or connection
        /// problems surface as VendusApiException rather than false.
        /// </summary>
        public async Task<bool> TestConnectionAsync()
        {
            // Uses the helpdesk endpoint as a lightweight authenticated call
            string json = await GetAsync("helpdesk/", null).ConfigureAwait(false);
            var obj = Json.Parse(json);
            return obj != null;
        }

        public async Task<VendusAccount> GetAccountAsync()
        {
            string json = await GetAsync("account/", null).ConfigureAwait(false);
            var dict = Json.ParseObject(json);
            return dict == null ? null : VendusAccount.FromDict(dict);
        }

        public async Task<List<VendusStore>> GetStoresAsync()
        {
            // A 404 on stores/ is tolerated and yields an empty list.
            var raw = await GetAllPagesAsync("stores/", null, true).ConfigureAwait(false);
            var list = new List<VendusStore>();
            foreach (var item in raw)
            {
                list.Add(VendusStore.FromDict(item));
            }
            return list;
        }

        public async Task<List<VendusProduct>> GetProductsAsync(string query)
        {
            var parameters = new Dictionary<string, string>();
            // The "q" filter is sent only for a non-blank query; otherwise every product is
            // listed, up to the page cap.
            if (!string.IsNullOrWhiteSpace(query))
            {
                parameters["q"] = query;
            }
            var raw = await GetAllPagesAsync("products/", parameters, true).ConfigureAwait(false);
            var list = new List<VendusProduct>();
            foreach (var item in raw)
            {
                list.Add(VendusProduct.FromDict(item));
            }
            return list;
        }

        /// <summary>
        /// The amount is formatted with the invariant culture, e.g. 2.5m becomes "2.5" whatever the
        /// machine's decimal separator. "obs" is omitted when blank, and "type" is sent as given. A
        /// null parse result gives a null result.
        /// </summary>
        public async Task<VendusStockUpdateResult> UpdateStockAsync(int productId, int storeId, decimal amount, string type, string obs)
        {
            var parameters = new Dictionary<string, string>
            {
                { "product_id", productId.ToString(CultureInfo.InvariantCulture) },
                { "store_id", storeId.ToString(CultureInfo.InvariantCulture) },
                { "amount", amount.ToString(CultureInfo.InvariantCulture) },
                { "type", type }
            };
            if (!string.IsNullOrWhiteSpace(obs))
            {
                parameters["obs"] = obs;
            }

            string json = await PostAsync("products/stocks/", parameters).ConfigureAwait(false);
            var dict = Json.ParseObject(json);
            return dict == null ? null : VendusStockUpdateResult.FromDict(dict);
        }
    }
}
