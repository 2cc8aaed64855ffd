/*
 * Drives the stock panel's entry import and entry details from end to end. A CSV or XLSX file is
 * chosen in ModalImportarEntrada and previewed row by row. Once confirmed, it is applied to
 * product stock per store, numbered by the server or locally, saved, sent and shown in the
 * history. A saved entry is opened with a double click and printed to PDF. Modal steps are given
 * to Ui.Answer in the order the dialogs appear. Results are checked through stock read back with
 * VendusApiClient, through StockBatchStore and through the PDF text.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Lorvevex.Api;
using Lorvevex.Config;
using Lorvevex.Panels;
using Lorvevex.Stock;
using Xunit;

namespace Lorvevex.Tests
{
    public class EntradaTests
    {
        /// <summary>
        /// Opening is complete only once cboLojaFiltro holds four items, and the tests rely on that
        /// before they click.
        /// </summary>
        private static PanelStock Open(MainForm main)
        {
            main.Show();
            var panel = Ui.Field<PanelStock>(main, "_panelStock");
            var lojas = Ui.Field<ComboBox>(panel, "cboLojaFiltro");
            Ui.Pump(() => lojas.Items.Count == 4);
            return panel;
        }

        /// <summary>
        /// A search can return several products, so the exact reference is picked. A product with
        /// no line for the store counts as 0 through SingleOrDefault.
        /// </summary>
        private static decimal StockOf(string reference, int storeId)
        {
            var client = new VendusApiClient(Ui.ApiKey, Ui.VendusUrl);
            VendusProduct product = client.GetProductsAsync(reference).Result.Single(p => p.Reference == reference);
            return product.StockByStore.Where(s => s.StoreId == storeId).Select(s => s.Quantity).SingleOrDefault();
        }

        /// <summary>Importar Entrada as a user runs it: store, file, preview, Importar, summary.</summary>
        private static string[] Import(PanelStock panel, string store, string file)
        {
            string[] statuses = null;
            // This starts true, so the check below fails if the preview step never ran.
            bool choiceOpenWhileSending = true;
            // The steps run in order. First, choose the store by title and open the file chooser,
            // then answer it with file. Once Importar is enabled, read each preview row as
            // reference and status, confirm, and note whether the file button is still enabled.
            // Finally, press OK on the summary.
            Ui.Answer(
                Ui.On("ModalImportarEntrada", modal =>
                {
                    Ui.Field<ComboBox>(modal, "cboLoja").SelectedItem = Ui.Field<ComboBox>(modal, "cboLoja").Items
                        .Cast<VendusStore>().Single(s => s.Title == store);
                    Ui.Click(modal, "btnEscolherFicheiro");
                }),
                Ui.File(file),
                Ui.On("ModalImportarEntrada", modal =>
                {
                    statuses = Ui.Field<DataGridView>(modal, "dgvPreview").Rows.Cast<DataGridViewRow>()
                        .Select(r => r.Cells["Referencia"].Value + ": " + r.Cells["Estado"].Value).ToArray();
                    Ui.Click(modal, "btnConfirmarImportacao");
                    choiceOpenWhileSending = Ui.Field<Button>(modal, "btnEscolherFicheiro").Enabled;
                }, ready: modal => Ui.Field<Button>(modal, "btnConfirmarImportacao").Enabled),
                Ui.Press("OK"));
            Ui.Click(panel, "btnImportar");
            Assert.True(Ui.Answered);
            // While the rows are being sent, no other file can be chosen to replace them.
            Assert.False(choiceOpenWhileSending);
            return statuses;
        }

        /// <summary>Once the preview is ready: note each row's reference, quantity and status, then Cancelar.</summary>
        private static Ui.Step PreviewThenCancel(Action<string[]> seen)
        {
            // Rows are read only once btnConfirmarImportacao is enabled, the same signal Import
            // uses for a finished preview.
            return Ui.On("ModalImportarEntrada", modal =>
            {
                seen(Ui.Field<DataGridView>(modal, "dgvPreview").Rows.Cast<DataGridViewRow>()
                    .Select(r => r.Cells["Referencia"].Value + " " + r.Cells["Quantidade"].Value + ": " + r.Cells["Estado"].Value).ToArray());
                Ui.Click(modal, "btnCancelar");
            }, ready: modal => Ui.Field<Button>(modal, "btnConfirmarImportacao").Enabled);
        }

        [Fact]
        public void Importar_updates_Vendus_numbers_saves_and_sends_the_entry()
        {
            Ui.Reset();
            Ui.SignIn();
            string csv = Path.Combine(Ui.WorkDir, "entrada.csv");
            // The rows cover a matching store, no store, an unknown reference, zero, a non-number,
            // another store, a barcode only and neither. The value 2,5 uses a decimal comma.
            File.WriteAllText(csv, "Referencia;EAN;Quantidade;Loja;Obs\r\n" +
                "AH-52;;5;Loja Baixa;caixa 1\r\nOL-01;;2,5;;\r\nXX-99;;1;;\r\nSB-03;;0;;\r\nLT-12;;abc;;\r\n" +
                "AC-10;;3;Loja Principal;\r\n;5601234000080;4;;\r\n;;4;;\r\n", new UTF8Encoding(false));
            // Stock in store 12, Loja Baixa, is read before importing, so each rise is checked
            // against its own baseline. MS-02 is the product the barcode row must reach.
            decimal ah52 = StockOf("AH-52", 12), ol01 = StockOf("OL-01", 12), ms02 = StockOf("MS-02", 12);

            using (var main = new MainForm())
            {
                PanelStock panel = Open(main);
                string[] preview = Import(panel, "Loja Baixa", csv);

                // The row for another store is left out; each other row shows why it can or can't go.
                Assert.Equal(new[]
                {
                    "AH-52: Pronto a importar", "OL-01: Pronto a importar", "XX-99: Produto não encontrado",
                    "SB-03: Quantidade tem de ser maior que zero", "LT-12: Quantidade inválida",
                    "5601234000080: Pronto a importar", ": Sem referência nem código de barras"
                }, preview);
                // Three rows succeed (AH-52, OL-01 and the barcode) and four fail; the AC-10 row
                // is not counted at all.
                Assert.Equal("Importação concluída: 3 com sucesso, 4 com falha.", Ui.Messages.Single());

                Assert.Equal(ah52 + 5, StockOf("AH-52", 12));
                Assert.Equal(ol01 + 2.5m, StockOf("OL-01", 12));
                Assert.Equal(ms02 + 4, StockOf("MS-02", 12));

                StockBatch saved = StockBatchStore.LoadAll().Single();
                Assert.Equal("Entrada", saved.DocumentLabel);
                Assert.True(saved.DocumentNumber > 0);
                Assert.Equal(12, saved.StoreId);
                // All seven previewed rows are saved, failures included, and the server's copy has
                // the same seven lines.
                Assert.Equal(7, saved.Lines.Count);
                var fromServer = new LorvevexApiClient("test-token", Ui.LorvevexUrl).GetEntradasAsync().Result;
                Assert.Contains(fromServer, b => b.Id == saved.Id && b.Lines.Count == 7);

                var grid = Ui.Field<DataGridView>(panel, "dgvHistorico");
                // The history grid ends with the new entry selected, and that row's Tag holds the
                // batch Id.
                Assert.Equal(saved.Id, grid.SelectedRows.Cast<DataGridViewRow>().Single().Tag);
            }
        }

        [Fact]
        public void Without_the_server_the_entries_get_local_numbers_under_the_saved_label()
        {
            Ui.Reset();
            var settings = AppSettings.Load();
            settings.DocumentLabel = "Guia";
            settings.Save();
            // No session: the server refuses the number, and the local counter gives it.
            string csv = Path.Combine(Ui.WorkDir, "local.csv");
            // Each import adds 1 of SB-03 to Loja Principal, and the two entries must be numbered
            // 1 and 2 under the label Guia rather than the default Entrada.
            File.WriteAllText(csv, "Referencia;Quantidade\r\nSB-03;1\r\n", new UTF8Encoding(false));
            using (var main = new MainForm())
            {
                PanelStock panel = Open(main);
                Import(panel, "Loja Principal", csv);
                Import(panel, "Loja Principal", csv);
            }

            // Every message shown, one per import, carries the sync warning.
            Assert.All(Ui.Messages, m => Assert.Contains("Aviso: não foi possível sincronizar", m));
            var numbers = StockBatchStore.LoadAll().OrderBy(b => b.DocumentNumber).Select(b => b.DocumentLabel + " " + b.DocumentNumber);
            Assert.Equal(new[] { "Guia 1", "Guia 2" }, numbers);
        }

        [Fact]
        public void The_sample_file_is_written_and_reads_back_as_a_ready_row()
        {
            Ui.Reset();
            Ui.SignIn();
            string sample = Path.Combine(Ui.WorkDir, "exemplo_entrada.csv");
            string[] preview = null;
            using (var main = new MainForm())
            {
                PanelStock panel = Open(main);
                // The sample link saves exemplo_entrada.csv through the save dialog. The same file
                // is then chosen for Loja Principal, previewed and cancelled.
                Ui.Answer(
                    Ui.On("ModalImportarEntrada", modal => Ui.Raise(modal, "linkBaixarExemplo_LinkClicked", new LinkLabelLinkClickedEventArgs(null))),
                    Ui.File(sample),
                    Ui.On("ModalImportarEntrada", modal =>
                    {
                        Ui.Field<ComboBox>(modal, "cboLoja").SelectedItem = Ui.Field<ComboBox>(modal, "cboLoja").Items
                            .Cast<VendusStore>().Single(s => s.Title == "Loja Principal");
                        Ui.Click(modal, "btnEscolherFicheiro");
                    }),
                    Ui.File(sample),
                    PreviewThenCancel(rows => preview = rows));
                Ui.Click(panel, "btnImportar");
                Assert.True(Ui.Answered);
            }

            // The sample's single row names Loja Principal, which matches the chosen store, so it
            // previews as ready.
            Assert.Equal("Referencia;Quantidade;Loja\r\nAH-52;10;Loja Principal\r\n", File.ReadAllText(sample));
            Assert.Equal(new[] { "AH-52 10: Pronto a importar" }, preview);
        }

        [Fact]
        public void An_xlsx_file_previews_from_its_first_sheet()
        {
            Ui.Reset();
            Ui.SignIn();
            string xlsx = Path.Combine(Ui.WorkDir, "entrada.xlsx");
            const string ns = "xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"";
            // Builds a workbook that holds only shared strings and the first sheet. Cells typed s
            // index the shared strings, B2 holds a plain number with a decimal point, and row 3
            // holds its text inline, so all three cell forms must be read. The header spells
            // Referência with an accent.
            using (var zip = System.IO.Compression.ZipFile.Open(xlsx, System.IO.Compression.ZipArchiveMode.Create))
            {
                using (var w = new StreamWriter(zip.CreateEntry("xl/sharedStrings.xml").Open()))
                    w.Write("<sst " + ns + "><si><t>Referência</t></si><si><t>Quantidade</t></si><si><t>OL-01</t></si></sst>");
                using (var w = new StreamWriter(zip.CreateEntry("xl/worksheets/sheet1.xml").Open()))
                    w.Write("<worksheet " + ns + "><sheetData>" +
                        "<row r=\"1\"><c r=\"A1\" t=\"s\"><v>0</v></c><c r=\"B1\" t=\"s\"><v>1</v></c></row>" +
                        "<row r=\"2\"><c r=\"A2\" t=\"s\"><v>2</v></c><c r=\"B2\"><v>3.5</v></c></row>" +
                        "<row r=\"3\"><c r=\"A3\" t=\"inlineStr\"><is><t>FM-25</t></is></c><c r=\"B3\"><v>2</v></c></row>" +
                        "</sheetData></worksheet>");
            }
            string[] preview = null;
            using (var main = new MainForm())
            {
                PanelStock panel = Open(main);
                // No store is chosen before picking the file, and the preview still marks both
                // rows ready.
                Ui.Answer(
                    Ui.On("ModalImportarEntrada", modal => Ui.Click(modal, "btnEscolherFicheiro")),
                    Ui.File(xlsx),
                    PreviewThenCancel(rows => preview = rows));
                Ui.Click(panel, "btnImportar");
                Assert.True(Ui.Answered);
            }
            Assert.Equal(new[] { "OL-01 3.5: Pronto a importar", "FM-25 2: Pronto a importar" }, preview);
        }

        [Fact]
        public void Detalhes_prints_the_capsule_with_logo_and_footer_and_marks_the_second_copy()
        {
            Ui.Reset();
            Ui.SignIn();
            string logo = Ui.Logo("logo.png");
            // The store's saved address, contact, fiscal id and logo must all appear in the
            // printed PDF.
            StoreSettingsStore.Save(new StoreDocumentSettings
            {
                StoreId = 11, StoreName = "Loja Principal", LogoFileName = StoreSettingsStore.ImportLogo(11, logo),
                Address = "Av. Julius Nyerere 200", Contact = "+258 84 100 2000", FiscalId = "400123456"
            });
            // AH-52 (4 at 2.5) and OL-01 (2 at 180) succeed and XX-99 fails. The PDF should
            // therefore count 2 articles, total 4 × 2.5 + 2 × 180 = 370, and report one failed
            // line without listing it.
            StockBatch batch = Batches.Make(11, "Loja Principal", 7,
                Batches.Line("AH-52", 4, 2.5m), Batches.Line("OL-01", 2, 180), Batches.Line("XX-99", 1, null, success: false));
            StockBatchStore.Add(batch);

            string first = Path.Combine(Ui.WorkDir, "primeira.pdf"), second = Path.Combine(Ui.WorkDir, "segunda.pdf");
            // The system's PDF viewer is a script here that notes the file it is asked to open.
            string viewer = Path.Combine(Ui.WorkDir, "bin"), opened = Path.Combine(Ui.WorkDir, "opened.txt");
            Directory.CreateDirectory(viewer);
            File.WriteAllText(Path.Combine(viewer, "xdg-open"), "#!/bin/sh\necho \"$1\" > '" + opened + "'\n");
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(viewer, "xdg-open")).WaitForExit();
            // Putting the script's folder first on PATH makes xdg-open resolve to it, so the file
            // it writes names the PDF that the preview opened.
            Environment.SetEnvironmentVariable("PATH", viewer + ":" + Environment.GetEnvironmentVariable("PATH"));
            using (var main = new MainForm())
            {
                PanelStock panel = Open(main);
                // The steps print and save to first, print again and save to second, then preview
                // and close the details modal.
                Ui.Answer(
                    Ui.On("ModalDetalhesEntrada", modal => Ui.Click(modal, "btnImprimir")),
                    Ui.File(first),
                    Ui.On("ModalDetalhesEntrada", modal => Ui.Click(modal, "btnImprimir")),
                    Ui.File(second),
                    Ui.On("ModalDetalhesEntrada", modal => { Ui.Click(modal, "btnPrevisualizar"); modal.Close(); }));
                // Double-clicking the first history row opens ModalDetalhesEntrada for the only
                // saved entry.
                Ui.Raise(panel, "dgvHistorico_CellDoubleClick", new DataGridViewCellEventArgs(0, 0));
                Assert.True(Ui.Answered);
            }

            string text = Ui.PdfText(first);
            foreach (string expected in new[] { "Loja: Loja Principal", "Documento: Entrada 7/" + DateTime.Now.Year, "entrada7.csv",
                "Moeda: MTN", "Produto AH-52", "Produto OL-01", "Artigos: 2", "Total PVP: 370",
                "1 linha falhou", "Av. Julius Nyerere 200", "Contacto: +258 84 100 2000", "NUIT: 400123456" })
                Assert.Contains(expected, text);
            Assert.DoesNotContain("XX-99", text);
            Assert.DoesNotContain("2ª via", text);
            // Finding /Image in the raw PDF bytes shows that an image, such as the logo, was
            // embedded.
            Assert.Contains("/Image", Encoding.ASCII.GetString(File.ReadAllBytes(first)));

            Assert.Contains("2ª via", Ui.PdfText(second));
            // Two saves give a PrintCount of 2 and mark the second copy as 2ª via. The preview ran
            // before this check, so previewing does not add to the count.
            Assert.Equal(2, StockBatchStore.LoadAll().Single().PrintCount);

            // The preview opens through the PATH script, so its file name is read back from
            // opened.txt once that file exists.
            Ui.Pump(() => File.Exists(opened));
            string preview = File.ReadAllText(opened).Trim();
            // Coming after two prints, the preview also carries 2ª via.
            Assert.Contains("2ª via", Ui.PdfText(preview));
            Assert.Contains("Total PVP: 370", Ui.PdfText(preview));
        }

        [Fact]
        public void A_long_capsule_repeats_the_table_header_and_a_cancelled_save_is_no_print()
        {
            Ui.Reset();
            // Seventy lines of quantity 1 at a cost of 10 fill two pages and total 70 × 10 = 700.
            var lines = Enumerable.Range(1, 70).Select(i => Batches.Line("R-" + i, 1, 10)).ToArray();
            StockBatchStore.Add(Batches.Make(12, "Loja Baixa", 9, lines));
            string file = Path.Combine(Ui.WorkDir, "longa.pdf");
            using (var main = new MainForm())
            {
                main.Show();
                var panel = Ui.Field<PanelStock>(main, "_panelStock");
                // A cancelled save is not a print: the next one is still the first copy.
                Ui.Answer(
                    Ui.On("ModalDetalhesEntrada", modal => Ui.Click(modal, "btnImprimir")),
                    new Ui.Step { Ready = f => f.GetType().Name == "DialogForm", Act = f => f.Controls.OfType<Button>().Single(b => b.Text == "Cancel").PerformClick() },
                    Ui.On("ModalDetalhesEntrada", modal => Ui.Click(modal, "btnImprimir")),
                    Ui.File(file),
                    Ui.On("ModalDetalhesEntrada", modal => modal.Close()));
                // The steps answer the first save dialog, matched by its form type name
                // DialogForm, with Cancel, then print again to file and close. Double-clicking row
                // 0 opens the only entry.
                Ui.Raise(panel, "dgvHistorico_CellDoubleClick", new DataGridViewCellEventArgs(0, 0));
                Assert.True(Ui.Answered);
            }

            // The extracted text separates pages with form feeds, and blank pieces are dropped
            // before the pages are counted.
            string[] pages = Ui.PdfText(file).Split('\f').Where(p => p.Trim().Length > 0).ToArray();
            Assert.Equal(2, pages.Length);
            // Every page repeats the Código column header, and the total is checked on the last
            // page.
            Assert.All(pages, p => Assert.Contains("Código", p));
            Assert.Contains("Página 1 de 2", pages[0]);
            Assert.Contains("R-70", pages[1]);
            Assert.Contains("Página 2 de 2", pages[1]);
            Assert.Contains("Total PVP: 700", pages[1]);
            Assert.DoesNotContain("2ª via", pages[0]);
            // After one cancelled save and one real one, PrintCount is 1 and the first page
            // carries no 2ª via.
            Assert.Equal(1, StockBatchStore.LoadAll().Single().PrintCount);
        }
    }
}
