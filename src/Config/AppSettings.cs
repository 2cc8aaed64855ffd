/*
 * Loads and saves per-user connection settings as JSON in the roaming application data folder,
 * with the API key encrypted through Windows DPAPI for the current user. Load reads the file and
 * decrypts the key. It falls back to an older plaintext key field and replaces blank or legacy
 * base URLs with the current defaults. Any failure during Load yields a default instance instead
 * of an exception. Save encrypts the key, maps the public properties onto the private
 * PersistedSettings shape, and creates the folder before writing; Protect and Unprotect must keep
 * sharing the same entropy and scope.
 */
using System;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;

namespace Lorvevex.Config
{
    public class AppSettings
    {
        public string ApiKey { get; set; }
        public string BaseUrl { get; set; }
        public string DocumentLabel { get; set; }
        public string LorvevexApiBaseUrl { get; set; }

        /// <summary>
        /// Resolved once per process from the current Windows user's roaming profile, which matches
        /// the CurrentUser scope used for encryption.
        /// </summary>
        private static readonly string FolderPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "Lorvevex");
        private static readonly string FilePath = Path.Combine(FolderPath, "config.json");
        /// <summary>
        /// Extra entropy passed to both Protect and Unprotect; changing it makes every previously
        /// saved key fail to decrypt, which Load then treats as an empty key.
        /// </summary>
        private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("Lorvevex.Vendus.ApiKey.v1");

        public const string DefaultBaseUrl = "https://www.vendus.co.mz/ws/v1.1/";

        /// <summary>Base antiga do Vendus, substituída pela base atual ao carregar as definições.</summary>
        private const string LegacyDefaultBaseUrl = "https://www.vendus.pt/ws/v1.1/";

        /// <summary>URL da API Lorvevex embutida no build quando o utilizador ainda não configurou outra.</summary>
        private const string BuiltInDefaultLorvevexApiBaseUrl = "https://licencas.example/lorvevex/api/";

        /// <summary>
        /// A saved value equal to this, ignoring case and surrounding spaces, is replaced by
        /// DefaultLorvevexApiBaseUrl on load.
        /// </summary>
        private const string LegacyDefaultLorvevexApiBaseUrl = "https://lorvevex-api.example/api/";

        /// <summary>
        /// URL da API Lorvevex: appSettings LorvevexApiBaseUrl, senão o valor embutido no executável.
        /// </summary>
        public static string DefaultLorvevexApiBaseUrl
        {
            get
            {
                // Evaluated on every access, so a change to the application config file takes
                // effect on the next read; a missing key and a configuration error both fall back
                // to the built-in value.
                try
                {
                    string fromConfig = ConfigurationManager.AppSettings["LorvevexApiBaseUrl"];
                    if (!string.IsNullOrWhiteSpace(fromConfig))
                        return fromConfig.Trim();
                }
                catch
                {
                    // Ignora falhas ao ler o config; usa o padrão embutido.
                }

                return BuiltInDefaultLorvevexApiBaseUrl;
            }
        }

        public static AppSettings Load()
        {
            try
            {
                if (File.Exists(FilePath))
                {
                    string json = File.ReadAllText(FilePath);
                    var serializer = new JavaScriptSerializer();
                    // Properties absent from the JSON stay null, which the defaults below handle.
                    var persisted = serializer.Deserialize<PersistedSettings>(json);
                    if (persisted != null)
                    {
                        // Unprotect returns an empty string for a missing, malformed or
                        // undecryptable value, so ApiKey is never null at this point.
                        var settings = new AppSettings
                        {
                            BaseUrl = persisted.BaseUrl,
                            ApiKey = Unprotect(persisted.ApiKeyProtected),
                            DocumentLabel = string.IsNullOrWhiteSpace(persisted.DocumentLabel)
                                ? "Entrada"
                                : persisted.DocumentLabel,
                            LorvevexApiBaseUrl = string.IsNullOrWhiteSpace(persisted.LorvevexApiBaseUrl)
                                ? DefaultLorvevexApiBaseUrl
                                : persisted.LorvevexApiBaseUrl
                        };

                        // Compatibilidade com configs antigos guardados em texto simples sem proteção.
                        if (string.IsNullOrEmpty(settings.ApiKey) && !string.IsNullOrWhiteSpace(persisted.ApiKey))
                        {
                            // Reached only when decryption produced nothing; this plaintext value
                            // stays on disk until the next Save, which writes only the encrypted
                            // field.
                            settings.ApiKey = persisted.ApiKey;
                        }

                        // Base guardada antes da atualização (vendus.pt) → usa o Vendus definido no build.
                        if (string.IsNullOrWhiteSpace(settings.BaseUrl)
                            || string.Equals(settings.BaseUrl.Trim(), LegacyDefaultBaseUrl, StringComparison.OrdinalIgnoreCase))
                        {
                            // A stored base equal to the legacy constant apart from case or
                            // surrounding spaces is replaced; any other custom base is kept as
                            // saved, without trimming.
                            settings.BaseUrl = DefaultBaseUrl;
                        }

                        // URL antiga do Lorvevex (ou vazia) → usa o valor definido no build.
                        if (string.IsNullOrWhiteSpace(settings.LorvevexApiBaseUrl)
                            || string.Equals(settings.LorvevexApiBaseUrl.Trim(), LegacyDefaultLorvevexApiBaseUrl, StringComparison.OrdinalIgnoreCase))
                        {
                            // Blanks were already defaulted by the initializer, so this step
                            // matters mainly for the legacy value.
                            settings.LorvevexApiBaseUrl = DefaultLorvevexApiBaseUrl;
                        }

                        return settings;
                    }
                }
            }
            catch
            {
                // Silencia erro e usa o padrão.
            }

            // Returned when the file is absent, deserializes to null, or any step above throws.
            return new AppSettings
            {
                ApiKey = string.Empty,
                BaseUrl = DefaultBaseUrl,
                DocumentLabel = "Entrada",
                LorvevexApiBaseUrl = DefaultLorvevexApiBaseUrl
            };
        }

        /// <summary>
        /// Unlike Load, errors propagate: Protect wraps encryption failures in
        /// InvalidOperationException, and IO errors from creating the folder or writing the file
        /// reach the caller.
        /// </summary>
        public void Save()
        {
            var persisted = new PersistedSettings
            {
                ApiKeyProtected = Protect(ApiKey),
                BaseUrl = BaseUrl,
                DocumentLabel = DocumentLabel,
                LorvevexApiBaseUrl = LorvevexApiBaseUrl
            };

            // Does nothing when the folder already exists; needed on the first save.
            Directory.CreateDirectory(FolderPath);
            var serializer = new JavaScriptSerializer();
            // Overwrites the whole file, leaving the plaintext ApiKey property null, so a legacy
            // plaintext key disappears from disk after the first save.
            File.WriteAllText(FilePath, serializer.Serialize(persisted));
        }

        /// <summary>
        /// Whitespace-only keys count as absent.
        /// </summary>
        public bool HasApiKey => !string.IsNullOrWhiteSpace(ApiKey);

        private static string Protect(string value)
        {
            // An empty key is stored as null, which Unprotect maps back to an empty string.
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(value);
                // CurrentUser scope means only the same Windows user account can decrypt the
                // value.
                byte[] encrypted = ProtectedData.Protect(bytes, Entropy, DataProtectionScope.CurrentUser);
                return Convert.ToBase64String(encrypted);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Não foi possível encriptar a API Key para a guardar em segurança.", ex);
            }
        }

        private static string Unprotect(string protectedValue)
        {
            if (string.IsNullOrWhiteSpace(protectedValue))
            {
                return string.Empty;
            }

            try
            {
                byte[] encrypted = Convert.FromBase64String(protectedValue);
                byte[] bytes = ProtectedData.Unprotect(encrypted, Entropy, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(bytes);
            }
            catch
            {
                // Invalid Base64 and decryption failures are both reported as an empty key rather
                // than an error.
                return string.Empty;
            }
        }

        /// <summary>
        /// Shape of the JSON file; ApiKey holds the older plaintext key and is read on load but
        /// never given a value on save.
        /// </summary>
        private class PersistedSettings
        {
            public string ApiKey { get; set; }
            public string ApiKeyProtected { get; set; }
            public string BaseUrl { get; set; }
            public string DocumentLabel { get; set; }
            public string LorvevexApiBaseUrl { get; set; }
        }
    }
}
