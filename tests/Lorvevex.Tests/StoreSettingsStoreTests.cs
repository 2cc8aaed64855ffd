/*
 * Tests StoreSettingsStore's per-store document settings: numbers claimed per store and year under
 * the label saved in AppSettings, stores counted as configured only once imported, how duplicate
 * import entries are handled, and unreadable or foreign files giving nothing.
 */
using System.IO;
using System.Linq;
using Lorvevex.Config;
using Lorvevex.Stock;
using Xunit;

namespace Lorvevex.Tests
{
    public class StoreSettingsStoreTests
    {
        [Fact]
        public void Local_numbers_count_per_store_and_year_under_the_saved_label()
        {
            Ui.Reset();
            var settings = AppSettings.Load();
            settings.DocumentLabel = "Guia";
            settings.Save();
            string label;
            // Numbers run separately per store and per year: store 11 gets 1 then 2 for 2026,
            // store 12 starts at 1, 2027 starts at 1, and store 11 in 2026 resumes at 3.
            Assert.Equal(1, StoreSettingsStore.ClaimNextDocumentNumber(11, "Loja Principal", 2026, out label));
            // The label returned is the DocumentLabel saved just above.
            Assert.Equal("Guia", label);
            Assert.Equal(2, StoreSettingsStore.ClaimNextDocumentNumber(11, "Loja Principal", 2026, out label));
            Assert.Equal(1, StoreSettingsStore.ClaimNextDocumentNumber(12, "Loja Baixa", 2026, out label));
            Assert.Equal(1, StoreSettingsStore.ClaimNextDocumentNumber(11, "Loja Principal", 2027, out label));
            Assert.Equal(3, StoreSettingsStore.ClaimNextDocumentNumber(11, "Loja Principal", 2026, out label));
        }

        [Fact]
        public void A_store_only_looked_at_is_not_configured_so_an_import_adds_it()
        {
            Ui.Reset();
            // GetOrCreate alone does not make the store part of LoadAll.
            StoreSettingsStore.GetOrCreate(11, "Loja Principal");
            Assert.Empty(StoreSettingsStore.LoadAll());

            var package = new StoreSettingsPackage();
            package.Lojas.Add(new StoreDocumentSettings { StoreId = 11, StoreName = "Loja Principal", Contact = "1" });
            package.Lojas.Add(new StoreDocumentSettings { StoreId = 11, StoreName = "Loja Principal", Contact = "2" });
            // Both package entries share StoreId 11: one is added, a second import adds none, and
            // the first entry's Contact "1" is kept, found by id whatever name is passed.
            Assert.Equal(1, StoreSettingsStore.ImportConfigFrom(package));
            Assert.Equal(0, StoreSettingsStore.ImportConfigFrom(package));
            Assert.Equal("1", StoreSettingsStore.GetOrCreate(11, "x").Contact);
        }

        [Fact]
        public void Unreadable_files_give_no_settings_and_a_history_export_is_no_configuration()
        {
            Ui.Reset();
            Directory.CreateDirectory(Path.Combine(Ui.ConfigHome, "Lorvevex"));
            // Malformed JSON in store_settings.json gives an empty list and no logo, with no
            // exception.
            File.WriteAllText(Path.Combine(Ui.ConfigHome, "Lorvevex", "store_settings.json"), "{ not json");
            Assert.Empty(StoreSettingsStore.LoadAll());
            Assert.Null(StoreSettingsStore.LoadLogo(11));
            Assert.Null(StoreSettingsStore.LoadLogoFile("missing.png"));

            string history = Path.Combine(Ui.WorkDir, "historico.vsb");
            StockBatchStore.ExportListTo(history, new System.Collections.Generic.List<StockBatch> { Batches.Make(11, "Loja Principal", 1) });
            // A history file written by StockBatchStore.ExportListTo is not taken as foreign
            // settings, and a missing file also gives null.
            Assert.Null(StoreSettingsStore.TryReadForeignConfigFile(history));
            Assert.Null(StoreSettingsStore.TryReadForeignConfigFile(Path.Combine(Ui.WorkDir, "none.vsb")));
        }
    }
}
