using System.Collections.Generic;

namespace Lorvevex.Config
{
    /// <summary>
    /// Definições locais de documento por loja (logo, contactos e numeração de entradas).
    /// Guardados apenas neste posto de trabalho, separados por store_id.
    /// </summary>
    public class StoreDocumentSettings
    {
        public int StoreId { get; set; }
        public string StoreName { get; set; }
        public string LogoFileName { get; set; }
        public string Contact { get; set; }
        public string Address { get; set; }
        public string FiscalId { get; set; }
        /// <summary>
        /// Keyed by the year as a string; this workstation keeps its own entry counters for each
        /// year.
        /// </summary>
        public Dictionary<string, int> YearCounters { get; set; }

        public StoreDocumentSettings()
        {
            YearCounters = new Dictionary<string, int>();
        }
    }

    public class StoreSettingsPackage
    {
        public List<StoreDocumentSettings> Lojas { get; set; }
        /// <summary>
        /// Logo images carried as base64 text inside the package, keyed by a string name.
        /// </summary>
        public Dictionary<string, string> LogosBase64 { get; set; }

        public StoreSettingsPackage()
        {
            Lojas = new List<StoreDocumentSettings>();
            LogosBase64 = new Dictionary<string, string>();
        }
    }
}
