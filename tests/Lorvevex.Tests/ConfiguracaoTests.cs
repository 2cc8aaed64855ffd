/*
 * Drives MainForm's settings panel as a user would and checks what it leaves on disk. The API tab
 * tests the connection and stores the key; the store tab covers each store's contact, logo and
 * document label. The .vsb files export and import store settings and the stock history, and the
 * panel also syncs, backs up and restores entries with the Lorvevex server. The helpers reach
 * controls through private fields and find rows by store name. Several tests open a second
 * MainForm to show that saved state survives a restart.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Lorvevex.Config;
using Lorvevex.Controls;
using Lorvevex.Panels;
using Lorvevex.Stock;
using Xunit;

namespace Lorvevex.Tests
{
    public class ConfiguracaoTests
    {
        /// <summary>
        /// Shows the form first, then clicks btnConfiguracao, takes the settings panel from the
        /// private field _panelConfiguracao and opens the named tab.
        /// </summary>
        private static PanelConfiguracao Open(MainForm main, string tab)
        {
            main.Show();
            Ui.Click(main, "btnConfiguracao");
            var panel = Ui.Field<PanelConfiguracao>(main, "_panelConfiguracao");
            Ui.Click(panel, tab);
            return panel;
        }

        /// <summary>
        /// Finds the one row in pnlEmpresaList that has a label equal to the store name; Single
        /// fails if no row, or two rows, carry it.
        /// </summary>
        private static Panel Row(PanelConfiguracao panel, string store)
        {
            return Ui.Field<Panel>(panel, "pnlEmpresaList").Controls.Cast<Panel>()
                .Single(r => r.Controls.OfType<Label>().Any(l => l.Text == store));
        }

        /// <summary>
        /// Each FieldPanel's first child is its TextBox. In control order, as the assertions use
        /// them, these are contact, address and fiscal id.
        /// </summary>
        private static List<TextBox> Fields(Panel row)
        {
            return row.Controls.OfType<FieldPanel>().Select(f => (TextBox)f.Controls[0]).ToList();
        }

        private static Button Button(Control row, string text)
        {
            return row.Controls.OfType<Button>().Single(b => b.Text == text);
        }

        [Fact]
        public void Api_tab_tests_the_connection_and_saves_the_protected_key()
        {
            Ui.Reset(withKey: false);
            Ui.SignIn();
            using (var main = new MainForm())
            {
                PanelConfiguracao panel = Open(main, "btnTabApi");
                var result = Ui.Field<Label>(panel, "lblResult");
                var key = Ui.Field<TextBox>(panel, "txtApiKey");
                Ui.Field<TextBox>(panel, "txtBaseUrl").Text = Ui.VendusUrl;

                key.Text = "wrong-key";
                Ui.Click(panel, "btnTestar");
                // The condition needs the button enabled again and the label past its in-progress
                // text, so the assertion reads the finished result.
                Ui.Pump(() => Ui.Field<Button>(panel, "btnTestar").Enabled && result.Text != "A testar ligação...");
                Assert.Contains("Invalid API key", result.Text);

                Assert.True(key.UseSystemPasswordChar);
                Ui.Click(panel, "btnMostrar");
                Assert.False(key.UseSystemPasswordChar);
                Assert.Equal("Ocultar", Ui.Field<Button>(panel, "btnMostrar").Text);

                key.Text = Ui.ApiKey;
                Ui.Click(panel, "btnGuardar");
                var status = Ui.Field<Label>(main, "lblConnectionStatus");
                // Saving also reconnects, so the main form's status must read Online before the
                // result and company details are checked.
                Ui.Pump(() => status.Text == "Online" && Ui.Field<Button>(panel, "btnTestar").Enabled);
                Assert.Equal("Ligação estabelecida com sucesso.", result.Text);
                Assert.Equal("Empresa: Loja Modelo, Lda    NIF/NUIT: 400123456    Cidade: Maputo", Ui.Field<Label>(panel, "lblCompanyInfo").Text);
            }

            // After the form is disposed, the settings reload with the key, yet config.json holds
            // no copy of its plain text, so the key is stored in some other form.
            Assert.Equal(Ui.ApiKey, AppSettings.Load().ApiKey);
            Assert.DoesNotContain(Ui.ApiKey, File.ReadAllText(Path.Combine(Ui.ConfigHome, "Lorvevex", "config.json")));
        }

        [Fact]
        public void Loja_tab_saves_logo_contact_and_label_and_shows_them_again_after_a_restart()
        {
            Ui.Reset();
            Ui.SignIn();
            string logo = Ui.Logo("logo.png");
            using (var main = new MainForm())
            {
                PanelConfiguracao panel = Open(main, "btnTabEmpresa");
                // Three rows, one for each store the saved key returns, must be built before any
                // row is looked up.
                Ui.Pump(() => Ui.Field<Panel>(panel, "pnlEmpresaList").Controls.Count == 3);
                Assert.False(Ui.Field<Label>(panel, "lblEmpresaEmpty").Visible);
                Panel row = Row(panel, "Loja Baixa");
                // Unsaved fields show the store's details from Vendus.
                Assert.Equal(new[] { "+258 84 300 4000", "Rua da Mesquita, 45, Maputo", "400123457" }, Fields(row).Select(t => t.Text));

                // Ui.Answer is given the logo before the click that opens the chooser, and the
                // chosen image must then show in the row's PictureBox.
                Ui.Answer(Ui.File(logo));
                Button(row, "Escolher Logótipo").PerformClick();
                Assert.NotNull(row.Controls.OfType<PictureBox>().Single().Image);

                List<TextBox> fields = Fields(row);
                fields[0].Text = "+258 82 999 0000";
                fields[1].Text = "Praça da Independência 1";
                // Clearing the fiscal id checks that an emptied field is saved as empty and is not
                // replaced by the store's value shown earlier.
                fields[2].Text = "";
                Button(row, "Guardar").PerformClick();
                Assert.Equal("Guardado.", row.Controls.OfType<Label>().Last().Text);

                Ui.Field<TextBox>(panel, "txtDocLabel").Text = "Guia de Entrada";
                Ui.Click(panel, "btnDocGuardar");
            }

            Assert.Equal("Guia de Entrada", AppSettings.Load().DocumentLabel);
            // Only Loja Baixa, id 12, was saved, so LoadAll holds exactly one record.
            StoreDocumentSettings saved = StoreSettingsStore.LoadAll().Single();
            Assert.Equal(12, saved.StoreId);
            Assert.Equal("", saved.FiscalId);

            // A restart without a key lists the stores saved on this machine.
            var settings = AppSettings.Load();
            settings.ApiKey = "";
            settings.Save();
            using (var main = new MainForm())
            {
                PanelConfiguracao panel = Open(main, "btnTabEmpresa");
                // With no key the warning shows, and the row comes from the saved settings,
                // including the empty fiscal id and the logo.
                Assert.True(Ui.Field<Label>(panel, "lblEmpresaWarning").Visible);
                Panel row = Row(panel, "Loja Baixa");
                Assert.Equal(new[] { "+258 82 999 0000", "Praça da Independência 1", "" }, Fields(row).Select(t => t.Text));
                Assert.NotNull(row.Controls.OfType<PictureBox>().Single().Image);
            }
        }

        [Fact]
        public void Loja_tab_with_a_wrong_key_shows_no_stores_found_in_front_of_the_empty_list()
        {
            Ui.Reset();
            var settings = AppSettings.Load();
            settings.ApiKey = "wrong-key";
            settings.Save();
            using (var main = new MainForm())
            {
                PanelConfiguracao panel = Open(main, "btnTabEmpresa");
                var empty = Ui.Field<Label>(panel, "lblEmpresaEmpty");
                Ui.Pump(() => empty.Visible && Ui.Field<Button>(panel, "btnEmpresaActualizar").Enabled);
                Assert.Empty(Ui.Field<Panel>(panel, "pnlEmpresaList").Controls);
                // GetChildAtPoint returns the topmost child at a point. Hitting the empty label 10
                // pixels inside its corner proves that the label lies in front of the list and is
                // not hidden under it.
                Assert.Same(empty, Ui.Field<Panel>(panel, "pnlEmpresa").GetChildAtPoint(new System.Drawing.Point(empty.Left + 10, empty.Top + 10)));
            }
        }

        [Fact]
        public void Loja_configuration_exported_to_vsb_imports_with_its_logos_into_an_empty_folder()
        {
            Ui.Reset(withKey: false);
            string file = Path.Combine(Ui.WorkDir, "lojas.vsb");
            // ImportLogo takes the image for store 11 and returns the file name the settings keep;
            // store 13 has an address but no logo.
            StoreSettingsStore.Save(new StoreDocumentSettings { StoreId = 11, StoreName = "Loja Principal", Contact = "111", LogoFileName = StoreSettingsStore.ImportLogo(11, Ui.Logo("a.png")) });
            StoreSettingsStore.Save(new StoreDocumentSettings { StoreId = 13, StoreName = "Armazém Matola", Address = "EN4" });
            using (var main = new MainForm())
            {
                PanelConfiguracao panel = Open(main, "btnTabEmpresa");
                Ui.Answer(Ui.File(file));
                Ui.Click(panel, "btnEmpresaExportar");
                Assert.Equal("Configuração exportada: lojas.vsb", Ui.Field<Label>(panel, "lblEmpresaSyncStatus").Text);
            }

            // Removing the logos folder and the settings file leaves only what the .vsb carries.
            // Store 13 is then saved again with a different local address.
            Directory.Delete(Path.Combine(Ui.ConfigHome, "Lorvevex", "logos"), true);
            File.Delete(Path.Combine(Ui.ConfigHome, "Lorvevex", "store_settings.json"));
            StoreSettingsStore.Save(new StoreDocumentSettings { StoreId = 13, StoreName = "Armazém Matola", Address = "local" });
            string notAConfig = Path.Combine(Ui.WorkDir, "texto.vsb");
            File.WriteAllText(notAConfig, "isto não é uma configuração");
            using (var main = new MainForm())
            {
                PanelConfiguracao panel = Open(main, "btnTabEmpresa");
                var status = Ui.Field<Label>(panel, "lblEmpresaSyncStatus");
                Ui.Answer(Ui.File(notAConfig));
                Ui.Click(panel, "btnEmpresaImportar");
                // A file that isn't an exported configuration is refused with Ficheiro inválido.
                Assert.StartsWith("Ficheiro inválido", status.Text);

                Ui.Answer(Ui.File(file));
                Ui.Click(panel, "btnEmpresaImportar");
                // The import adds store 11 and keeps store 13, which gives two rows. Only 11
                // counts as new, and its logo comes back from the file.
                Ui.Pump(() => Ui.Field<Panel>(panel, "pnlEmpresaList").Controls.Count == 2);
                Assert.Equal("Importação concluída — 1 loja(s) nova(s) adicionada(s).", status.Text);
                Assert.NotNull(Row(panel, "Loja Principal").Controls.OfType<PictureBox>().Single().Image);
            }
            // The store already configured here keeps its own details.
            Assert.Equal("local", StoreSettingsStore.LoadAll().Single(s => s.StoreId == 13).Address);
            Assert.Equal("111", StoreSettingsStore.LoadAll().Single(s => s.StoreId == 11).Contact);
        }

        [Fact]
        public void Migracao_exports_the_history_and_imports_only_new_entries()
        {
            Ui.Reset(withKey: false);
            string file = Path.Combine(Ui.WorkDir, "historico.vsb");
            // Two entries for different stores are exported. The history file is then deleted and
            // only a is added back, so b is the one new entry the import should find.
            StockBatch a = Batches.Make(11, "Loja Principal", 1, Batches.Line("AH-52", 1, 450));
            StockBatch b = Batches.Make(12, "Loja Baixa", 2, Batches.Line("OL-01", 1, 180));
            StockBatchStore.Add(a);
            StockBatchStore.Add(b);
            using (var main = new MainForm())
            {
                PanelConfiguracao panel = Open(main, "btnTabMigracao");
                var status = Ui.Field<Label>(panel, "lblHistStatus");
                Ui.Answer(Ui.File(file));
                Ui.Click(panel, "btnHistExportar");
                Assert.Equal("Histórico exportado: historico.vsb", status.Text);

                string store = Path.Combine(Ui.ConfigHome, "Lorvevex", "stock_batches.dat");
                File.Delete(store);
                StockBatchStore.Add(a);
                Ui.Answer(Ui.File(file));
                Ui.Click(panel, "btnHistImportar");
                Assert.Equal("Importação concluída — 1 entrada(s) nova(s) adicionada(s).", status.Text);
                // Comparing the sorted Ids shows that a was not added twice and that b was added.
                Assert.Equal(new[] { a.Id, b.Id }.OrderBy(x => x), StockBatchStore.LoadAll().Select(x => x.Id).OrderBy(x => x));

                // A stored history that can't be read (here cut short) is an error, and is kept as it is.
                byte[] damaged = File.ReadAllBytes(store).Take(101).ToArray();
                // The byte-for-byte comparison below proves the failed import wrote nothing over
                // the local file.
                File.WriteAllBytes(store, damaged);
                Ui.Answer(Ui.File(file));
                Ui.Click(panel, "btnHistImportar");
                Assert.Equal("Erro ao importar: O histórico local não pôde ser lido.", status.Text);
                Assert.Equal(damaged, File.ReadAllBytes(store));
            }
        }

        [Fact]
        public void Migracao_sends_the_history_backs_up_the_server_and_restores_without_duplicates()
        {
            Ui.Reset(withKey: false);
            Ui.SignIn();
            string backup = Path.Combine(Ui.WorkDir, "backup.vsb");
            StockBatch a = Batches.Make(11, "Loja Principal", 1, Batches.Line("AH-52", 1, 450));
            StockBatch b = Batches.Make(12, "Loja Baixa", 2, Batches.Line("OL-01", 1, 180));
            StockBatchStore.Add(a);
            StockBatchStore.Add(b);
            using (var main = new MainForm())
            {
                PanelConfiguracao panel = Open(main, "btnTabMigracao");
                var status = Ui.Field<Label>(panel, "lblSyncStatus");
                Ui.Click(panel, "btnActualizarDados");
                Ui.Pump(() => Ui.Field<Button>(panel, "btnActualizarDados").Enabled);
                Assert.Equal("2 entrada(s) sincronizada(s) com o servidor.", status.Text);

                Ui.Answer(Ui.File(backup));
                Ui.Click(panel, "btnBackupCriar");
                Ui.Pump(() => Ui.Field<Button>(panel, "btnBackupCriar").Enabled && status.Text.StartsWith("Backup criado"));
                // The backup is read back with TryReadForeignFile. The server may hold more than
                // the two entries sent, so the expected message uses the count read rather than a
                // fixed 2.
                List<StockBatch> saved = StockBatchStore.TryReadForeignFile(backup);
                Assert.Contains(saved, x => x.Id == a.Id && x.Lines.Single().Reference == "AH-52");
                Assert.Contains(saved, x => x.Id == b.Id);
                Assert.Equal($"Backup criado: {saved.Count} entrada(s) (backup.vsb).", status.Text);

                // The restore takes the backup file and then a Yes to its confirmation question.
                Ui.Answer(Ui.File(backup), Ui.Press("Yes"));
                Ui.Click(panel, "btnBackupRestaurar");
                Ui.Pump(() => Ui.Field<Button>(panel, "btnBackupRestaurar").Enabled && status.Text.StartsWith("Backup restaurado"));
                Assert.Equal($"Backup restaurado — {saved.Count} entrada(s) confirmadas no servidor.", status.Text);
            }
            var onServer = new Lorvevex.Api.LorvevexApiClient("test-token", Ui.LorvevexUrl).GetEntradasAsync().Result;
            // Restoring entries the server already holds must not duplicate them, so every Id on
            // the server must appear once.
            Assert.Equal(onServer.Count, onServer.Select(x => x.Id).Distinct().Count());
        }
    }
}
