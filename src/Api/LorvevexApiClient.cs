/*
 * Talks to the Lorvevex server over JSON. LoginAsync creates a token-less instance to obtain a
 * token and licence, and instances built with that token send it as a Bearer header on the
 * licence-status, document-number, stock-entry and logout calls. Each call builds a fresh
 * HttpClient through CreateClient with its own timeout and turns transport exceptions into
 * LorvevexApiException via ConnectionError. It then passes the response to ProcessResponseAsync,
 * which returns the body only on a success status and otherwise throws with the server's message
 * or a status description. Response bodies are read with the Json helper and mapped onto the DTO
 * classes, with fallback values for missing fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using Lorvevex;
using Lorvevex.Config;
using Lorvevex.Stock;

namespace Lorvevex.Api
{
    // Cliente HTTP da API Lorvevex (servidor central que controla a licenca e sincroniza stock).
    public class LorvevexApiClient
    {
        /// <summary>
        /// Always ends with "/" after NormalizeBaseUrl, so endpoint paths such as "auth/login" are
        /// appended directly without a separator.
        /// </summary>
        private readonly string _baseUrl;
        /// <summary>
        /// May be null or empty, as for the instance LoginAsync creates; CreateClient then sends no
        /// Authorization header.
        /// </summary>
        private readonly string _token;

        /// <summary>
        /// With no base address given, the configured Lorvevex address from the saved settings is
        /// used.
        /// </summary>
        public LorvevexApiClient(string token) : this(token, null) { }

        /// <summary>
        /// The base address is resolved in two fallback steps. A blank argument takes the saved
        /// settings' address, and NormalizeBaseUrl replaces a value that is still blank with the
        /// built-in default. Settings are loaded only when the argument is blank.
        /// </summary>
        public LorvevexApiClient(string token, string baseUrl)
        {
            _token = token;
            _baseUrl = NormalizeBaseUrl(string.IsNullOrWhiteSpace(baseUrl)
                ? AppSettings.Load().LorvevexApiBaseUrl
                : baseUrl);
        }

        /// <summary>
        /// Example: a configured "…/api" becomes "…/api/", while "…/api/" is left as is, since the
        /// slash is added only when missing.
        /// </summary>
        private static string NormalizeBaseUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                url = AppSettings.DefaultLorvevexApiBaseUrl;
            if (!url.EndsWith("/"))
                url += "/";
            return url;
        }

        /// <summary>
        /// Each request gets its own client, disposed by the caller's using block. The timeout
        /// differs per endpoint: 10 s logout, 15 s licence status and number claim, 20 s login, 30
        /// s entry upload, 60 s entry download.
        /// </summary>
        private HttpClient CreateClient(int timeoutSeconds)
        {
            var http = new HttpClient();
            http.Timeout = TimeSpan.FromSeconds(timeoutSeconds);
            http.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            if (!string.IsNullOrEmpty(_token))
            {
                http.DefaultRequestHeaders.Authorization =
                    new AuthenticationHeaderValue("Bearer", _token);
            }
            return http;
        }

        /// <summary>
        /// Raising MaxJsonLength to int.MaxValue lifts the serializer's default length limit, so a
        /// batch with many lines still serializes instead of failing.
        /// </summary>
        private static StringContent JsonBody(object payload)
        {
            var serializer = new JavaScriptSerializer();
            serializer.MaxJsonLength = int.MaxValue;
            return new StringContent(serializer.Serialize(payload), Encoding.UTF8, "application/json");
        }

        // Aceita so respostas de sucesso; caso contrario extrai a mensagem do JSON e lanca LorvevexApiException.
        private static async Task<string> ProcessResponseAsync(HttpResponseMessage response)
        {
            // The body is read before the status check because both branches need it: it is
            // returned as-is on success and parsed for a message on failure.
            var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
            {
                return body;
            }

            // Stays null when the body isn't JSON or carries no usable message, which routes to
            // the status-based text below.
            string apiMessage = null;
            try
            {
                var errorRoot = Json.ParseObject(body);
                apiMessage = ExtractMessage(errorRoot);
            }
            catch
            {
                // resposta nao-JSON (ex.: HTML de erro do servidor); usa mensagem generica.
            }

            if (!string.IsNullOrWhiteSpace(apiMessage))
            {
                throw new LorvevexApiException(apiMessage);
            }

            // Example: a 429 with an HTML body yields the 'Demasiados pedidos' text, and a 500
            // yields 'O servidor devolveu o erro 500.'
            throw new LorvevexApiException(DescribeStatus((int)response.StatusCode));
        }

        /// <summary>
        /// A validation error wins over the top-level "message": the first entry of "errors" whose
        /// value is a non-empty array supplies its first element. Entries that aren't arrays, or
        /// are empty, are skipped. If none qualifies, the plain message is returned, which may be
        /// null.
        /// </summary>
        private static string ExtractMessage(Dictionary<string, object> d)
        {
            if (d == null) return null;
            string message = Json.GetS(d, "message");
            var errors = Json.GetObj(d, "errors");
            if (errors != null && errors.Count > 0)
            {
                // pega a primeira mensagem de validacao (ex.: { "errors": { "username": [ "Credenciais invalidas." ] } })
                foreach (var kv in errors)
                {
                    if (kv.Value is object[] arr && arr.Length > 0)
                        return Convert.ToString(arr[0], CultureInfo.InvariantCulture);
                }
            }
            return message;
        }

        /// <summary>
        /// Only 401, 403, 404, 422 and 429 have dedicated texts; any other code is formatted into a
        /// generic message with the number.
        /// </summary>
        private static string DescribeStatus(int status)
        {
            switch (status)
            {
                case 401: return "Sessão inválida ou expirada. Inicie sessão novamente.";
                case 403: return "Acesso negado pelo servidor.";
                case 404: return "Recurso não encontrado no servidor.";
                case 422: return "Dados inválidos enviados ao servidor.";
                case 429: return "Demasiados pedidos seguidos. Aguarde um momento e tente novamente.";
                default: return string.Format(CultureInfo.InvariantCulture, "O servidor devolveu o erro {0}.", status);
            }
        }

        /// <summary>
        /// Keeps the original transport exception (for example a timeout or refused connection) as
        /// InnerException, while the user sees a single connectivity message.
        /// </summary>
        private static LorvevexApiException ConnectionError(Exception ex)
        {
            return new LorvevexApiException("Não foi possível ligar ao servidor Lorvevex. Verifique a ligação à internet.", ex);
        }

        // ------------------------------------------------------------------ auth

        public static async Task<LorvevexLoginResult> LoginAsync(string baseUrl, string username, string password, string deviceName)
        {
            // Static because no token exists yet: a token-less instance is built only to resolve
            // the base address and create an unauthenticated client.
            var client = new LorvevexApiClient(null, baseUrl);
            // Null credentials are sent as empty strings, and a blank device name falls back to
            // this machine's name.
            var body = new Dictionary<string, object>
            {
                { "username", username ?? string.Empty },
                { "password", password ?? string.Empty },
                { "device_name", string.IsNullOrWhiteSpace(deviceName) ? Environment.MachineName : deviceName }
            };

            HttpResponseMessage response;
            using (var http = client.CreateClient(20))
            using (var content = JsonBody(body))
            {
                // Only the sending is guarded here. An error status is not an exception at this
                // point and is handled by ProcessResponseAsync below.
                try
                {
                    response = await http.PostAsync(client._baseUrl + "auth/login", content).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    throw ConnectionError(ex);
                }
            }

            var root = Json.ParseObject(await ProcessResponseAsync(response).ConfigureAwait(false));
            // A success body that doesn't yield a JSON object is treated as an unexpected reply
            // rather than producing an empty result.
            if (root == null)
            {
                throw new LorvevexApiException("Resposta inesperada do servidor.");
            }

            // When "licenca" is absent, ParseLicenca returns null, so callers must allow Licenca
            // to be null even after a successful login.
            var userObj = Json.GetObj(root, "user");
            var tenantObj = Json.GetObj(root, "cliente");
            var licencaObj = Json.GetObj(root, "licenca");

            return new LorvevexLoginResult
            {
                Token = Json.GetS(root, "token"),
                UserId = Json.GetInt(userObj, "id"),
                UserName = Json.GetS(userObj, "name", string.Empty),
                Username = Json.GetS(userObj, "username", string.Empty),
                TenantId = Json.GetInt(tenantObj, "id"),
                TenantNome = Json.GetS(tenantObj, "nome", string.Empty),
                Licenca = ParseLicenca(licencaObj)
            };
        }

        /// <summary>
        /// Shared by login and the licence-status call. It returns null for a missing object,
        /// passes "DEMO" as the label fallback and normalizes a blank "expires_at" to null.
        /// </summary>
        private static LicencaInfo ParseLicenca(Dictionary<string, object> d)
        {
            if (d == null) return null;
            string expiresAt = Json.GetS(d, "expires_at");
            object diasObj;
            int? dias = null;
            // dias_restantes is accepted as a number or a numeric string by re-parsing its
            // invariant text. 12 or "12" give 12, while 12.5 (text "12.5") or null leave
            // DiasRestantes null.
            if (d.TryGetValue("dias_restantes", out diasObj) && diasObj != null &&
                int.TryParse(Convert.ToString(diasObj, CultureInfo.InvariantCulture),
                    NumberStyles.Integer, CultureInfo.InvariantCulture, out int parsed))
            {
                dias = parsed;
            }

            // Both flags go through a string form, with "false" as the fallback, so a missing flag
            // ends up false.
            return new LicencaInfo
            {
                Label = Json.GetS(d, "label", "DEMO"),
                ExpiresAt = string.IsNullOrWhiteSpace(expiresAt) ? null : expiresAt,
                DiasRestantes = dias,
                Ok = Convert.ToBoolean(Json.GetS(d, "ok", "false"), CultureInfo.InvariantCulture),
                Expirada = Convert.ToBoolean(Json.GetS(d, "expirada", "false"), CultureInfo.InvariantCulture)
            };
        }

        /// <summary>
        /// Needs an instance created with a token. The body goes through ParseLicenca, so a null
        /// parse result gives a null LicencaInfo.
        /// </summary>
        public async Task<LicencaInfo> GetLicencaStatusAsync()
        {
            HttpResponseMessage response;
            using (var http = CreateClient(15))
            {
                try
                {
                    response = await http.GetAsync(_baseUrl + "licenca/status").ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    throw ConnectionError(ex);
                }
            }
            var root = Json.ParseObject(await ProcessResponseAsync(response).ConfigureAwait(false));
            return ParseLicenca(root);
        }

        // ------------------------------------------------------------------ entradas

        public async Task<ClaimNumeroResult> ClaimNumeroAsync(int storeId, string storeName)
        {
            // Sends the store id and name (a null name as empty) so the server assigns a document
            // number; this method only reports what comes back.
            var body = new Dictionary<string, object>
            {
                { "store_id", storeId },
                { "store_name", storeName ?? string.Empty }
            };

            HttpResponseMessage response;
            using (var http = CreateClient(15))
            using (var content = JsonBody(body))
            {
                try
                {
                    response = await http.PostAsync(_baseUrl + "entradas/claim-numero", content).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    throw ConnectionError(ex);
                }
            }

            var root = Json.ParseObject(await ProcessResponseAsync(response).ConfigureAwait(false));
            // Missing fields fall back to the label "Entrada" and the current local year, so a
            // reply without "document_year" is dated by this machine's clock.
            return new ClaimNumeroResult
            {
                DocumentLabel = Json.GetS(root, "document_label", "Entrada"),
                DocumentNumber = Json.GetInt(root, "document_number"),
                DocumentYear = Json.GetInt(root, "document_year", DateTime.Now.Year)
            };
        }

        /// <summary>
        /// Uploads a whole batch in one request. Each StockBatchLine is flattened into a dictionary
        /// with snake_case keys, and null values are serialized as JSON null.
        /// </summary>
        public async Task PostEntradaAsync(StockBatch batch)
        {
            var lines = new List<object>();
            foreach (var line in batch.Lines)
            {
                lines.Add(new Dictionary<string, object>
                {
                    { "row_number", line.RowNumber },
                    { "reference", line.Reference },
                    { "barcode", line.Barcode },
                    { "raw_title", line.RawTitle },
                    { "obs_from_sheet", line.ObsFromSheet },
                    { "product_title", line.ProductTitle },
                    { "quantity", line.Quantity },
                    { "cost", line.Cost },
                    { "success", line.Success },
                    { "result_message", line.ResultMessage },
                    { "new_stock", line.NewStock }
                });
            }

            // Uses the same keys GetEntradasAsync reads back. CreatedAt uses the "o" round-trip
            // format, which keeps fractional seconds and any time-zone information the value
            // carries.
            var payload = new Dictionary<string, object>
            {
                { "id", batch.Id },
                { "store_id", batch.StoreId },
                { "store_name", batch.StoreName },
                { "source_file_name", batch.SourceFileName },
                { "operation_label", batch.OperationLabel },
                { "operation_type", batch.OperationType },
                { "document_label", batch.DocumentLabel },
                { "document_number", batch.DocumentNumber },
                { "document_year", batch.DocumentYear },
                { "print_count", batch.PrintCount },
                { "created_at", batch.CreatedAt.ToString("o", CultureInfo.InvariantCulture) },
                { "lines", lines }
            };

            HttpResponseMessage response;
            using (var http = CreateClient(30))
            using (var content = JsonBody(payload))
            {
                try
                {
                    response = await http.PostAsync(_baseUrl + "entradas", content).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    throw ConnectionError(ex);
                }
            }

            // Awaited only for its exception behaviour; a success body is discarded.
            await ProcessResponseAsync(response).ConfigureAwait(false);
        }

        /// <summary>
        /// Downloads every stored entry with a 60 s timeout. A missing or non-list "entradas"
        /// yields an empty list. Items or lines that aren't JSON objects are skipped rather than
        /// failing the whole download.
        /// </summary>
        public async Task<List<StockBatch>> GetEntradasAsync()
        {
            HttpResponseMessage response;
            using (var http = CreateClient(60))
            {
                try
                {
                    response = await http.GetAsync(_baseUrl + "entradas").ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    throw ConnectionError(ex);
                }
            }

            var root = Json.ParseObject(await ProcessResponseAsync(response).ConfigureAwait(false));
            var result = new List<StockBatch>();
            if (root == null || !root.ContainsKey("entradas"))
                return result;

            var arr = root["entradas"] as System.Collections.IEnumerable;
            if (arr == null)
                return result;

            foreach (var item in arr)
            {
                if (!(item is Dictionary<string, object> d))
                    continue;

                // A missing "id" gets a fresh 32-character GUID without hyphens. Guid.NewGuid runs
                // for every item, because the fallback argument is evaluated before the call. A
                // missing "created_at" takes the current local time.
                var batch = new StockBatch
                {
                    Id = Json.GetS(d, "id", Guid.NewGuid().ToString("N")),
                    StoreId = Json.GetInt(d, "store_id"),
                    StoreName = Json.GetS(d, "store_name", string.Empty),
                    SourceFileName = Json.GetS(d, "source_file_name"),
                    OperationLabel = Json.GetS(d, "operation_label", "Entrada de Stock"),
                    OperationType = Json.GetS(d, "operation_type", "add"),
                    DocumentLabel = Json.GetS(d, "document_label"),
                    DocumentNumber = Json.GetInt(d, "document_number"),
                    DocumentYear = Json.GetInt(d, "document_year", DateTime.Now.Year),
                    PrintCount = Json.GetInt(d, "print_count"),
                    CreatedAt = Json.GetDate(d, "created_at") ?? DateTime.Now
                };

                object linesObj;
                // A missing or non-list "lines" leaves the batch with no lines; otherwise each
                // object entry is appended to batch.Lines.
                var linesArr = d.TryGetValue("lines", out linesObj) ? linesObj as System.Collections.IEnumerable : null;
                if (linesArr != null)
                {
                    foreach (var l in linesArr)
                    {
                        if (!(l is Dictionary<string, object> ld))
                            continue;

                        // Cost and NewStock are read only when the key is present with a non-null
                        // value; otherwise they are set to null, so an absent value stays distinct
                        // from zero.
                        batch.Lines.Add(new StockBatchLine
                        {
                            RowNumber = Json.GetInt(ld, "row_number"),
                            Reference = Json.GetS(ld, "reference"),
                            Barcode = Json.GetS(ld, "barcode"),
                            RawTitle = Json.GetS(ld, "raw_title"),
                            ObsFromSheet = Json.GetS(ld, "obs_from_sheet"),
                            ProductTitle = Json.GetS(ld, "product_title"),
                            Quantity = Json.GetDec(ld, "quantity"),
                            Cost = ld.ContainsKey("cost") && ld["cost"] != null ? Json.GetDec(ld, "cost") : (decimal?)null,
                            Success = Convert.ToBoolean(Json.GetS(ld, "success", "false"), CultureInfo.InvariantCulture),
                            ResultMessage = Json.GetS(ld, "result_message"),
                            NewStock = ld.ContainsKey("new_stock") && ld["new_stock"] != null ? Json.GetDec(ld, "new_stock") : (decimal?)null
                        });
                    }
                }

                result.Add(batch);
            }

            return result;
        }

        /// <summary>
        /// The response status is never checked either, so a rejected logout also completes
        /// silently. The request posts an empty plain-text body.
        /// </summary>
        public async Task LogoutAsync()
        {
            try
            {
                using (var http = CreateClient(10))
                {
                    await http.PostAsync(_baseUrl + "auth/logout", new StringContent(string.Empty)).ConfigureAwait(false);
                }
            }
            catch
            {
                // best effort — nao bloqueia o logout local.
            }
        }
    }
}
