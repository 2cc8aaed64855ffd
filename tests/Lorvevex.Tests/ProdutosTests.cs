/*
 * Exercises the Produtos section of MainForm. Open switches to the products panel and expects its
 * store combo to reach four entries; Search types into txtSearch, clears the grid and raises the
 * Enter key handler, so each test reads rows from one finished search. The tests cover one row per
 * store stock with the store, status and stock filters, a PDF export of the filters and visible
 * products, and the per-product entry history opened by double-click.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Lorvevex.Panels;
using Lorvevex.Stock;
using Xunit;

namespace Lorvevex.Tests
{
    public class ProdutosTests
    {
        private static PanelProdutos Open(MainForm main)
        {
            main.Show();
            Ui.Click(main, "btnProdutos");
            var panel = Ui.Field<PanelProdutos>(main, "_panelProdutos");
            var lojas = Ui.Field<ComboBox>(panel, "cboLoja");
            // Four entries are Todas plus the three stores the filter tests below select from.
            Ui.Pump(() => lojas.Items.Count == 4);
            return panel;
        }

        private static DataGridView Search(PanelProdutos panel, string text)
        {
            var grid = Ui.Field<DataGridView>(panel, "dgvProdutos");
            Ui.Field<TextBox>(panel, "txtSearch").Text = text;
            // Clearing first means rows read afterwards cannot be left over from an earlier
            // search.
            grid.Rows.Clear();
            Ui.Raise(panel, "txtSearch_KeyDown", new KeyEventArgs(Keys.Return));
            // A finished search is recognised by _loading being false and btnActualizar enabled
            // again, not by a row count.
            Ui.Pump(() => !Ui.Field<bool>(panel, "_loading") && Ui.Field<Button>(panel, "btnActualizar").Enabled);
            return grid;
        }

        [Fact]
        public void Enter_searches_and_the_filters_narrow_the_rows_per_store()
        {
            Ui.Reset();
            Ui.SignIn();
            using (var main = new MainForm())
            {
                PanelProdutos panel = Open(main);
                DataGridView grid = Search(panel, "arroz");
                // AH-52 has stock in two stores, AH-10 in one: one row per store stock.
                Assert.Equal(3, grid.Rows.Count);
                Assert.All(grid.Rows.Cast<DataGridViewRow>(), r => Assert.StartsWith("AH-", (string)r.Cells["Referencia"].Value));

                // The store filter narrows the current rows without a new search: of AH-52 and
                // AH-10 only AH-10 has a row for Armazém Matola.
                Ui.Field<ComboBox>(panel, "cboLoja").SelectedItem = "Armazém Matola";
                Assert.Equal(new[] { "AH-10" }, grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["Referencia"].Value));

                // Resetting the store to Todas before the empty search lets the status filter see
                // every store's rows; Inactivos leaves FJ-05 and CF-20, in that order.
                Ui.Field<ComboBox>(panel, "cboLoja").SelectedItem = "Todas";
                grid = Search(panel, "");
                Ui.Field<ComboBox>(panel, "cboStatus").SelectedItem = "Inactivos";
                Assert.Equal(new[] { "FJ-05", "CF-20" }, grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["Referencia"].Value));

                Ui.Field<ComboBox>(panel, "cboStatus").SelectedItem = "Todos";
                Ui.Field<ComboBox>(panel, "cboStock").SelectedItem = "Sem stock";
                // FJ-05 (0 in its one store) and SL-01 (no store stock: one row, empty store).
                Assert.Equal(new[] { "FJ-05", "SL-01" }, grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["Referencia"].Value));
                Assert.Equal("", grid.Rows[1].Cells["Loja"].Value);
            }
        }

        [Fact]
        public void Exportar_PDF_writes_the_filters_the_visible_products_and_the_totals()
        {
            Ui.Reset();
            Ui.SignIn();
            string path = Path.Combine(Ui.WorkDir, "produtos.pdf");
            using (var main = new MainForm())
            {
                PanelProdutos panel = Open(main);
                // The arroz search yields three store rows for two products, which is why the PDF
                // below counts "Produtos: 2" rather than 3.
                Search(panel, "arroz");
                Ui.Answer(Ui.File(path));
                Ui.Click(panel, "btnExportarPdf");
                Assert.True(Ui.Answered);
            }

            // The PDF is read after the form is disposed; its header repeats the search text and
            // the status filter, and Sabão, outside the search, must not appear.
            string text = Ui.PdfText(path);
            Assert.Contains("Lista de Produtos", text);
            Assert.Contains("Pesquisa: arroz", text);
            Assert.Contains("Estado: Todos", text);
            Assert.Contains("Arroz Helena 5kg", text);
            Assert.Contains("Arroz Helena 10kg", text);
            Assert.DoesNotContain("Sabão", text);
            Assert.Contains("Produtos: 2", text);
            Assert.Contains("Página 1 de 1", text);
        }

        [Fact]
        public void Double_click_shows_the_products_successful_entries()
        {
            Ui.Reset();
            Ui.SignIn();
            // AH-52 shares the first batch with OL-01; the second batch holds a lowercase ah-52
            // line built with success false.
            StockBatchStore.Add(Batches.Make(11, "Loja Principal", 4, Batches.Line("AH-52", 6, 450), Batches.Line("OL-01", 2, 180)));
            StockBatchStore.Add(Batches.Make(12, "Loja Baixa", 5, Batches.Line("ah-52", 3, 450, success: false)));
            using (var main = new MainForm())
            {
                PanelProdutos panel = Open(main);
                DataGridView grid = Search(panel, "AH-52");
                string[][] shown = null;
                string title = null;
                // The modal is handled as it opens: its title and every cell as a string are
                // captured, then it is closed so the double-click handler can return.
                Ui.Answer(Ui.On("ModalHistoricoProduto", modal =>
                {
                    title = modal.Text;
                    shown = Ui.Field<DataGridView>(modal, "dgvHistorico").Rows.Cast<DataGridViewRow>()
                        .Select(r => r.Cells.Cast<DataGridViewCell>().Select(c => (string)c.Value).ToArray()).ToArray();
                    modal.Close();
                }));
                // Column 0 of row 0 is the first search result, AH-52.
                Ui.Raise(panel, "dgvProdutos_CellDoubleClick", new DataGridViewCellEventArgs(0, 0));

                Assert.Equal("Histórico de Entradas", title);
                // Only the successful Loja Principal entry is listed; the failed ah-52 line and
                // the OL-01 line of the same batch are left out. The first column is skipped, and
                // the rest reads document, store, 6 and 450 as built above.
                Assert.Single(shown);
                Assert.Equal(new[] { "Entrada 4/" + System.DateTime.Now.Year, "Loja Principal", "6", "450" }, shown[0].Skip(1));
            }
        }
    }
}
