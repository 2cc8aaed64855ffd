// STAND-IN, not the real services. One small program for the two servers that can't be had here:
// - a working replacement for the Vendus REST API under /ws/v1.1/, on the account, stores and
//   products of a JSON file (vendus-data.json), keeping stock changes in memory while it runs;
// - a stand-in for the Lorvevex server under /lorvevex/api/: sign-in and licence always refuse,
//   document numbers and entries are kept in memory.
// Written from the calls that VendusApiClient and LorvevexApiClient make; it listens on
// 127.0.0.1 only, on the port given on its command line: LorvevexStubs.exe <port> [data.json]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace Lorvevex.Stubs
{
    public class StubServer : IDisposable
    {
        /// <summary>The replacement serves at most this many records a page, whatever per_page asks.</summary>
        public const int MaxPerPage = 5;

        private const string LoginRefused = "Servidor de substituição: o início de sessão e a licença não estão disponíveis aqui.";

        private readonly HttpListener _listener = new HttpListener();
        private readonly JavaScriptSerializer _json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
        private readonly object _lock = new object();
        private readonly string _apiKey;
        private readonly Dictionary<string, object> _account;
        private readonly List<Dictionary<string, object>> _stores = new List<Dictionary<string, object>>();
        private readonly List<Product> _products = new List<Product>();
        private readonly Dictionary<string, int> _numberCounters = new Dictionary<string, int>();
        private readonly List<Dictionary<string, object>> _entradas = new List<Dictionary<string, object>>();

        private class Product
        {
            public int Id;
            public string Reference, Barcode, Title, Status;
            public decimal GrossPrice;
            public Dictionary<int, decimal> Stock = new Dictionary<int, decimal>();
        }

        public StubServer(int port, string dataPath)
        {
            var data = (Dictionary<string, object>)_json.DeserializeObject(File.ReadAllText(dataPath, Encoding.UTF8));
            _apiKey = (string)data["api_key"];
            _account = (Dictionary<string, object>)data["account"];
            foreach (Dictionary<string, object> s in (object[])data["stores"])
                _stores.Add(s);
            foreach (Dictionary<string, object> p in (object[])data["products"])
            {
                var product = new Product
                {
                    Id = Convert.ToInt32(p["id"], CultureInfo.InvariantCulture),
                    Reference = (string)p["reference"],
                    Barcode = (string)p["barcode"],
                    Title = (string)p["title"],
                    Status = (string)p["status"],
                    GrossPrice = Convert.ToDecimal(p["gross_price"], CultureInfo.InvariantCulture)
                };
                foreach (var kv in (Dictionary<string, object>)p["stock"])
                    product.Stock[int.Parse(kv.Key, CultureInfo.InvariantCulture)] = Convert.ToDecimal(kv.Value, CultureInfo.InvariantCulture);
                _products.Add(product);
            }
            _listener.Prefixes.Add(string.Format(CultureInfo.InvariantCulture, "http://127.0.0.1:{0}/", port));
        }

        public static void Main(string[] args)
        {
            int port = int.Parse(args[0], CultureInfo.InvariantCulture);
            string dataPath = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "vendus-data.json");
            using (var server = new StubServer(port, dataPath))
            {
                server.Start();
                Console.WriteLine("Vendus: http://127.0.0.1:{0}/ws/v1.1/  Lorvevex: http://127.0.0.1:{0}/lorvevex/api/", port);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Start()
        {
            _listener.Start();
            var thread = new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = _listener.GetContext(); }
                    catch (HttpListenerException) { return; }
                    catch (ObjectDisposedException) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
                }
            }) { IsBackground = true };
            thread.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Handle(HttpListenerContext ctx)
        {
            try
            {
                string path = ctx.Request.Url.AbsolutePath;
                string body;
                using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                lock (_lock)
                {
                    if (path.StartsWith("/ws/v1.1/", StringComparison.Ordinal))
                        Vendus(ctx, path.Substring("/ws/v1.1/".Length), body);
                    else if (path.StartsWith("/lorvevex/api/", StringComparison.Ordinal))
                        Lorvevex(ctx, path.Substring("/lorvevex/api/".Length), body);
                    else
                        Reply(ctx, 404, new Dictionary<string, object> { { "message", "Not found" } });
                }
            }
            catch (Exception ex)
            {
                try { Reply(ctx, 500, new Dictionary<string, object> { { "message", ex.Message } }); } catch { }
            }
        }

        private void Reply(HttpListenerContext ctx, int status, object payload)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(_json.Serialize(payload));
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.OutputStream.Close();
        }

        private void VendusError(HttpListenerContext ctx, int status, string code, string message)
        {
            Reply(ctx, status, new Dictionary<string, object>
            {
                { "errors", new[] { new Dictionary<string, object> { { "code", code }, { "message", message } } } }
            });
        }

        // ------------------------------------------------------------------ Vendus API

        private static Dictionary<string, string> ParseForm(string text)
        {
            var values = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (string pair in (text ?? string.Empty).TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = Uri.UnescapeDataString((eq < 0 ? pair : pair.Substring(0, eq)).Replace('+', ' '));
                values[key] = eq < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
            }
            return values;
        }

        /// <summary>The key comes as the Basic auth user name or as the api_key parameter.</summary>
        private string RequestKey(HttpListenerContext ctx, Dictionary<string, string> parameters)
        {
            string auth = ctx.Request.Headers["Authorization"];
            if (auth != null && auth.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                string decoded = Encoding.ASCII.GetString(Convert.FromBase64String(auth.Substring(6).Trim()));
                int colon = decoded.IndexOf(':');
                string user = colon < 0 ? decoded : decoded.Substring(0, colon);
                if (user.Length > 0) return user;
            }
            string key;
            return parameters.TryGetValue("api_key", out key) ? key : null;
        }

        private void Vendus(HttpListenerContext ctx, string route, string body)
        {
            var parameters = ParseForm(ctx.Request.Url.Query);
            if (ctx.Request.HttpMethod == "POST")
                foreach (var kv in ParseForm(body)) parameters[kv.Key] = kv.Value;

            if (RequestKey(ctx, parameters) != _apiKey)
            {
                VendusError(ctx, 401, "A001", "Invalid API key.");
                return;
            }

            string method = ctx.Request.HttpMethod;
            if (method == "GET" && route == "helpdesk/")
                Reply(ctx, 200, new Dictionary<string, object> { { "status", "ok" } });
            else if (method == "GET" && route == "account/")
                Reply(ctx, 200, _account);
            else if (method == "GET" && route == "stores/")
                Reply(ctx, 200, Page(_stores, parameters));
            else if (method == "GET" && route == "products/")
                Reply(ctx, 200, Page(SearchProducts(parameters).Select(ProductJson).ToList(), parameters));
            else if (method == "POST" && route == "products/stocks/")
                UpdateStock(ctx, parameters);
            else
                VendusError(ctx, 404, "A404", "Unknown resource: " + route);
        }

        private static List<T> Page<T>(List<T> items, Dictionary<string, string> parameters)
        {
            string text;
            int page = parameters.TryGetValue("page", out text) ? Math.Max(1, int.Parse(text, CultureInfo.InvariantCulture)) : 1;
            int perPage = parameters.TryGetValue("per_page", out text) ? int.Parse(text, CultureInfo.InvariantCulture) : MaxPerPage;
            perPage = Math.Max(1, Math.Min(perPage, MaxPerPage));
            return items.Skip((page - 1) * perPage).Take(perPage).ToList();
        }

        /// <summary>q matches reference, barcode or title, ignoring case.</summary>
        private IEnumerable<Product> SearchProducts(Dictionary<string, string> parameters)
        {
            string q;
            if (!parameters.TryGetValue("q", out q) || string.IsNullOrWhiteSpace(q))
                return _products;
            q = q.Trim();
            return _products.Where(p => new[] { p.Reference, p.Barcode, p.Title }
                .Any(f => f != null && f.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0));
        }

        private string StoreTitle(int storeId)
        {
            var store = _stores.FirstOrDefault(s => Convert.ToInt32(s["id"], CultureInfo.InvariantCulture) == storeId);
            return store == null ? null : (string)store["title"];
        }

        private Dictionary<string, object> ProductJson(Product p)
        {
            return new Dictionary<string, object>
            {
                { "id", p.Id },
                { "reference", p.Reference },
                { "barcode", p.Barcode },
                { "title", p.Title },
                { "gross_price", p.GrossPrice },
                { "status", p.Status },
                { "stock", p.Stock.Values.Sum() },
                { "stock_store", p.Stock.OrderBy(s => s.Key).Select(s => new Dictionary<string, object>
                    { { "store_id", s.Key }, { "store", StoreTitle(s.Key) }, { "qty", s.Value } }).ToArray() }
            };
        }

        private void UpdateStock(HttpListenerContext ctx, Dictionary<string, string> parameters)
        {
            string text;
            int productId = parameters.TryGetValue("product_id", out text) ? int.Parse(text, CultureInfo.InvariantCulture) : 0;
            int storeId = parameters.TryGetValue("store_id", out text) ? int.Parse(text, CultureInfo.InvariantCulture) : 0;
            decimal amount;
            Product product = _products.FirstOrDefault(p => p.Id == productId);
            if (product == null)
            {
                VendusError(ctx, 404, "P404", "Product not found.");
                return;
            }
            if (StoreTitle(storeId) == null)
            {
                VendusError(ctx, 404, "S404", "Store not found.");
                return;
            }
            if (!parameters.TryGetValue("type", out text) || text != "add"
                || !parameters.TryGetValue("amount", out text)
                || !decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out amount))
            {
                VendusError(ctx, 400, "P400", "Invalid stock movement.");
                return;
            }

            decimal current;
            product.Stock.TryGetValue(storeId, out current);
            product.Stock[storeId] = current + amount;
            Reply(ctx, 200, new Dictionary<string, object>
            {
                { "total", product.Stock.Values.Sum() },
                { "stores", product.Stock.OrderBy(s => s.Key).Select(s => new Dictionary<string, object>
                    { { "store_id", s.Key }, { "stock", s.Value } }).ToArray() }
            });
        }

        // ------------------------------------------------------------------ Lorvevex server

        private void Lorvevex(HttpListenerContext ctx, string route, string body)
        {
            string method = ctx.Request.HttpMethod;
            if (route == "auth/login" || route == "licenca/status")
            {
                // Sign-in and licences are not rebuilt here: they always refuse.
                Reply(ctx, 403, new Dictionary<string, object> { { "message", LoginRefused } });
                return;
            }
            if (route == "auth/logout")
            {
                Reply(ctx, 200, new Dictionary<string, object> { { "ok", true } });
                return;
            }

            string auth = ctx.Request.Headers["Authorization"];
            if (auth == null || !auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) || auth.Substring(7).Trim().Length == 0)
            {
                Reply(ctx, 401, new Dictionary<string, object> { { "message", "Sessão inválida ou expirada." } });
                return;
            }

            if (method == "POST" && route == "entradas/claim-numero")
            {
                var request = (Dictionary<string, object>)_json.DeserializeObject(body);
                int year = DateTime.Now.Year;
                string key = Convert.ToString(request["store_id"], CultureInfo.InvariantCulture) + "/" + year.ToString(CultureInfo.InvariantCulture);
                int number;
                _numberCounters.TryGetValue(key, out number);
                _numberCounters[key] = ++number;
                Reply(ctx, 200, new Dictionary<string, object>
                {
                    { "document_label", "Entrada" }, { "document_number", number }, { "document_year", year }
                });
            }
            else if (method == "POST" && route == "entradas")
            {
                var entrada = (Dictionary<string, object>)_json.DeserializeObject(body);
                string id = Convert.ToString(entrada["id"], CultureInfo.InvariantCulture);
                bool known = _entradas.Any(e => Convert.ToString(e["id"], CultureInfo.InvariantCulture) == id);
                if (!known) _entradas.Add(entrada);
                Reply(ctx, known ? 200 : 201, new Dictionary<string, object> { { "id", id }, { "created", !known } });
            }
            else if (method == "GET" && route == "entradas")
            {
                Reply(ctx, 200, new Dictionary<string, object> { { "entradas", _entradas.ToArray() } });
            }
            else
            {
                Reply(ctx, 404, new Dictionary<string, object> { { "message", "Recurso não encontrado." } });
            }
        }
    }
}
