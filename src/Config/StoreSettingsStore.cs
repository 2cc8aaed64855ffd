using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using Lorvevex.Stock;

namespace Lorvevex.Config
{
    /// <summary>
    /// Guarda as definições de documento de cada loja (logo, contactos, numeração local) em JSON,
    /// na mesma pasta do config.json, e os logótipos numa subpasta "logos".
    /// </summary>
    public static class StoreSettingsStore
    {
        private static readonly string FolderPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Lorvevex");
        private static readonly string FilePath = Path.Combine(FolderPath, "store_settings.json");
        private static readonly string LogosFolder = Path.Combine(FolderPath, "logos");

        /// <summary>
        /// Any read or parse error gives an empty list, as a missing file does.
        /// </summary>
        public static List<StoreDocumentSettings> LoadAll()
        {
            try
            {
                if (File.Exists(FilePath))
                {
                    var ser = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                    return ser.Deserialize<List<StoreDocumentSettings>>(File.ReadAllText(FilePath)) ?? new List<StoreDocumentSettings>();
                }
            }
            catch { }
            return new List<StoreDocumentSettings>();
        }

        private static void WriteAll(List<StoreDocumentSettings> all)
        {
            Directory.CreateDirectory(FolderPath);
            var ser = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
            File.WriteAllText(FilePath, ser.Serialize(all));
        }

        /// <summary>
        /// Nothing is written here: a store only counts as configured on this machine once its
        /// record is saved, which is what ImportConfigFrom relies on.
        /// </summary>
        public static StoreDocumentSettings GetOrCreate(int storeId, string storeName)
        {
            return LoadAll().FirstOrDefault(s => s.StoreId == storeId)
                ?? new StoreDocumentSettings { StoreId = storeId, StoreName = storeName };
        }

        /// <summary>Replaces the record with the same StoreId, or adds it.</summary>
        public static void Save(StoreDocumentSettings settings)
        {
            var all = LoadAll();
            all.RemoveAll(s => s.StoreId == settings.StoreId);
            all.Add(settings);
            WriteAll(all);
        }

        /// <summary>
        /// Copies the image into the logos folder as "loja_&lt;id&gt;" with its own extension,
        /// replacing that store's previous copy, and returns the stored file name.
        /// </summary>
        public static string ImportLogo(int storeId, string sourcePath)
        {
            Directory.CreateDirectory(LogosFolder);
            string fileName = string.Format(CultureInfo.InvariantCulture, "loja_{0}{1}", storeId, Path.GetExtension(sourcePath).ToLowerInvariant());
            File.Copy(sourcePath, Path.Combine(LogosFolder, fileName), true);
            return fileName;
        }

        /// <summary>
        /// Null for a blank name or a missing file; the file stays free to be replaced while the
        /// logo is shown.
        /// </summary>
        public static Image LoadLogoFile(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName)) return null;
            return Assets.LoadFile(Path.Combine(LogosFolder, fileName));
        }

        public static Image LoadLogo(int storeId)
        {
            StoreDocumentSettings settings = LoadAll().FirstOrDefault(s => s.StoreId == storeId);
            return settings == null ? null : LoadLogoFile(settings.LogoFileName);
        }

        /// <summary>
        /// Local numbering, used when the server cannot give one: 1, 2, 3… per store and year,
        /// saved at once. The label is the "Texto no documento" setting.
        /// </summary>
        public static int ClaimNextDocumentNumber(int storeId, string storeName, int year, out string documentLabel)
        {
            StoreDocumentSettings settings = GetOrCreate(storeId, storeName);
            string key = year.ToString(CultureInfo.InvariantCulture);
            int current;
            settings.YearCounters.TryGetValue(key, out current);
            settings.YearCounters[key] = current + 1;
            Save(settings);

            documentLabel = AppSettings.Load().DocumentLabel;
            return current + 1;
        }

        /// <summary>
        /// Every store with its logo as base64, in the same encrypted .vsb format as the history.
        /// </summary>
        public static void ExportConfigTo(string path)
        {
            var package = new StoreSettingsPackage { Lojas = LoadAll() };
            foreach (StoreDocumentSettings s in package.Lojas)
            {
                string logoPath = string.IsNullOrWhiteSpace(s.LogoFileName) ? null : Path.Combine(LogosFolder, s.LogoFileName);
                if (logoPath != null && File.Exists(logoPath))
                    package.LogosBase64[s.LogoFileName] = Convert.ToBase64String(File.ReadAllBytes(logoPath));
            }
            var ser = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
            File.WriteAllBytes(path, StockBatchCrypto.Encrypt(ser.Serialize(package)));
        }

        /// <summary>Null when the file is not a store configuration export.</summary>
        public static StoreSettingsPackage TryReadForeignConfigFile(string path)
        {
            try
            {
                string json = StockBatchCrypto.TryDecrypt(File.ReadAllBytes(path));
                if (json == null) return null;
                var ser = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                // A history export decrypts too, but its list does not read as a package and throws.
                return ser.Deserialize<StoreSettingsPackage>(json);
            }
            catch { return null; }
        }

        /// <summary>
        /// Adds only the stores not configured here yet, each with its logo, and returns how many
        /// were added. Stores already saved on this machine are left as they are.
        /// </summary>
        public static int ImportConfigFrom(StoreSettingsPackage package)
        {
            if (package == null || package.Lojas == null) return 0;
            var all = LoadAll();
            var ids = new HashSet<int>(all.Select(s => s.StoreId));
            int added = 0;
            foreach (StoreDocumentSettings s in package.Lojas)
            {
                if (s == null || ids.Contains(s.StoreId)) continue;
                string base64;
                if (!string.IsNullOrWhiteSpace(s.LogoFileName) && package.LogosBase64 != null
                    && package.LogosBase64.TryGetValue(s.LogoFileName, out base64))
                {
                    Directory.CreateDirectory(LogosFolder);
                    s.LogoFileName = Path.GetFileName(s.LogoFileName);
                    File.WriteAllBytes(Path.Combine(LogosFolder, s.LogoFileName), Convert.FromBase64String(base64));
                }
                all.Add(s);
                ids.Add(s.StoreId);
                added++;
            }
            if (added > 0) WriteAll(all);
            return added;
        }
    }
}
