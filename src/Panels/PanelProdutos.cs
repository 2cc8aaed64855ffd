/*
 * Searches Vendus products on demand, keeps the last server result in memory, and narrows it on
 * the client by status, stock and store without sending new requests. OnActivated shows the
 * warning panel when no client is available and fetches the store list for the store filter.
 * Pressing Enter in the search box or clicking refresh calls LoadAsync, which replaces
 * _allProducts and then lets ApplyFilters rebuild the grid. The grid can hold one row per store
 * stock entry, while the PDF export gets one row per filtered product. Each store or product fetch
 * raises BusyChanged before and after it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Lorvevex.Api;
using Lorvevex.Controls;
using Lorvevex.Printing;

namespace Lorvevex.Panels
{
    /// <summary>
    /// Consulta de produtos do Vendus por referência / código de barras / descrição,
    /// com filtros no cliente por estado, stock e loja.
    /// </summary>
    public partial class PanelProdutos : UserControl
    {
        /// <summary>
        /// Called on every activation and load instead of being read once, so a client that becomes
        /// available later is picked up; a null result shows pnlWarning.
        /// </summary>
        private readonly Func<VendusApiClient> _clientProvider;
        /// <summary>
        /// Set only after a successful product fetch; until then combo changes do not call
        /// ApplyFilters.
        /// </summary>
        private bool _loadedOnce;
        /// <summary>
        /// Stops LoadAsync from starting a second fetch, for example Enter pressed while a refresh
        /// is still running.
        /// </summary>
        private bool _loading;
        /// <summary>
        /// Set only on success, so a failed store fetch is tried again on the next activation.
        /// </summary>
        private bool _storesLoaded;
        /// <summary>
        /// Raw result of the last search. _visibleProducts is that list after filtering and feeds
        /// the PDF and the export button; _visibleRows holds the grid rows derived from it.
        /// </summary>
        private List<VendusProduct> _allProducts = new List<VendusProduct>();
        private List<VendusProduct> _visibleProducts = new List<VendusProduct>();
        private List<ProdutoLinha> _visibleRows = new List<ProdutoLinha>();
        private List<VendusStore> _stores = new List<VendusStore>();

        /// <summary>
        /// Must equal the first cboLoja item, because ApplyFilters compares against it ordinally to
        /// turn the store filter off.
        /// </summary>
        private const string TodasLojasLabel = "Todas";

        /// <summary>
        /// The placeholder is real text in the box, so every read of the search must compare
        /// against it first, as LoadAsync and the export do.
        /// </summary>
        private const string PlaceholderText = "Referência, código de barras ou descrição";
        private const string StatusAll = "Todos";
        private const string StatusActive = "Activos";
        private const string StatusInactive = "Inactivos";
        private const string StockAll = "Todos";
        private const string StockWith = "Com stock";
        private const string StockWithout = "Sem stock";

        public event Action<bool> BusyChanged;

        public PanelProdutos(Func<VendusApiClient> clientProvider)
        {
            InitializeComponent();
            _clientProvider = clientProvider;

            // Setting SelectedIndex here already raises Filter_Changed, which does nothing because
            // _loadedOnce is still false.
            cboStatus.Items.AddRange(new object[] { StatusAll, StatusActive, StatusInactive });
            cboStatus.SelectedIndex = 0;
            cboStock.Items.AddRange(new object[] { StockAll, StockWith, StockWithout });
            cboStock.SelectedIndex = 0;
            SetPlaceholder();
            SetupGrid();
        }

        public async void OnActivated()
        {
            var client = _clientProvider();
            // Checked again on every activation, so the warning hides once a client exists.
            pnlWarning.Visible = client == null;
            if (client != null && !_storesLoaded)
            {
                await LoadStoresAsync(client);
                // Runs even when the store fetch failed; the combo then offers only the all-stores
                // entry.
                PopulateLojaFilter();
            }
        }

        /// <summary>Obtém a lista de estabelecimentos Vendus (GET /stores) para o filtro por loja.</summary>
        private async Task LoadStoresAsync(VendusApiClient client)
        {
            SetBusy(true);
            try
            {
                _stores = await client.GetStoresAsync();
                _storesLoaded = true;
            }
            catch (VendusApiException)
            {
                // An empty list leaves the store filter with just the all-stores entry.
                _stores = new List<VendusStore>();
            }
            finally
            {
                SetBusy(false);
            }
        }

        /// <summary>Preenche o ComboBox de loja com os estabelecimentos (ordenados por nome).</summary>
        private void PopulateLojaFilter()
        {
            var previous = cboLoja.SelectedItem as string;
            // Detached so that clearing and refilling the items does not filter once per change;
            // filtering runs at most once at the end.
            cboLoja.SelectedIndexChanged -= Filter_Changed;
            cboLoja.Items.Clear();
            cboLoja.Items.Add(TodasLojasLabel);
            foreach (VendusStore store in _stores.OrderBy(s => s.Title, StringComparer.OrdinalIgnoreCase))
                cboLoja.Items.Add(store.Title);
            // Restores the earlier choice by title; if that store is no longer listed, IndexOf
            // gives -1 and the selection falls back to index 0, the all-stores entry.
            int prevIndex = !string.IsNullOrEmpty(previous) ? cboLoja.Items.IndexOf(previous) : -1;
            cboLoja.SelectedIndex = prevIndex >= 0 ? prevIndex : 0;
            cboLoja.SelectedIndexChanged += Filter_Changed;
            if (_loadedOnce) ApplyFilters();
        }

        private void SetPlaceholder()
        {
            txtSearch.Text = PlaceholderText;
            txtSearch.ForeColor = Theme.MidGray;
        }

        private void txtSearch_Enter(object sender, EventArgs e)
        {
            if (txtSearch.Text == PlaceholderText)
            {
                txtSearch.Text = "";
                txtSearch.ForeColor = Theme.Ink;
            }
        }

        private void txtSearch_Leave(object sender, EventArgs e)
        {
            // Whitespace-only input turns back into the placeholder, so the next search is sent as
            // an empty string.
            if (string.IsNullOrWhiteSpace(txtSearch.Text)) SetPlaceholder();
        }

        private async void txtSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                // Keeps the Return key from reaching the text box; the key only triggers the
                // search.
                e.SuppressKeyPress = true;
                await LoadAsync();
            }
        }

        private void SetupGrid()
        {
            // Column order must match the value order passed to Rows.Add in ApplyFilters; the
            // names are the keys used below for widths and alignment.
            dgvProdutos.Columns.Clear();
            dgvProdutos.Columns.Add("Referencia", "Referência");
            dgvProdutos.Columns.Add("Codigo", "Código de barras");
            dgvProdutos.Columns.Add("Descricao", "Descrição");
            dgvProdutos.Columns.Add("Preco", "Preço");
            dgvProdutos.Columns.Add("Stock", "Stock");
            dgvProdutos.Columns.Add("Loja", "Loja");
            dgvProdutos.Columns.Add("Estado", "Estado");

            dgvProdutos.Columns["Referencia"].Width = 130;
            dgvProdutos.Columns["Codigo"].Width = 130;
            dgvProdutos.Columns["Descricao"].Width = 320;
            dgvProdutos.Columns["Preco"].Width = 110;
            dgvProdutos.Columns["Stock"].Width = 80;
            dgvProdutos.Columns["Loja"].Width = 160;
            dgvProdutos.Columns["Estado"].Width = 90;

            dgvProdutos.Columns["Preco"].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            dgvProdutos.Columns["Stock"].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
        }

        private async void btnActualizar_Click(object sender, EventArgs e)
        {
            await LoadAsync();
        }

        /// <summary>A pesquisa do servidor é feita no Enter; estado, stock e loja são filtros no cliente.</summary>
        private void Filter_Changed(object sender, EventArgs e)
        {
            if (_loadedOnce) ApplyFilters();
        }

        private async Task LoadAsync()
        {
            var client = _clientProvider();
            if (client == null)
            {
                pnlWarning.Visible = true;
                return;
            }
            // Checked after the client test, so a missing client always shows the warning, even
            // while a fetch is running.
            if (_loading) return;

            // The placeholder counts as an empty search; the PDF then labels it as all products.
            string search = txtSearch.Text == PlaceholderText ? "" : txtSearch.Text.Trim();

            _loading = true;
            SetBusy(true);
            btnActualizar.Enabled = false;
            btnExportarPdf.Enabled = false;
            // Cleared before the await so old rows are not shown during the fetch; export stays
            // off until ApplyFilters re-enables it.
            dgvProdutos.Rows.Clear();
            try
            {
                _allProducts = await client.GetProductsAsync(search);
                // Set before ApplyFilters so later combo changes refilter this result.
                _loadedOnce = true;
                ApplyFilters();
            }
            catch (VendusApiException ex)
            {
                // After an error the grid stays empty and export stays disabled, because
                // ApplyFilters is not reached.
                _allProducts = new List<VendusProduct>();
                _visibleProducts = new List<VendusProduct>();
                MessageBox.Show(this, ex.Message, "Produtos", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                _loading = false;
                // Only refresh is re-enabled here; export depends on ApplyFilters finding
                // products.
                btnActualizar.Enabled = true;
                SetBusy(false);
            }
        }

        private void SetBusy(bool busy)
        {
            BusyChanged?.Invoke(busy);
        }

        /// <summary>
        /// Aplica os filtros de Estado, Stock e Loja sobre os produtos já obtidos (no cliente, sem novo
        /// pedido ao servidor) e repovoa os resultados. O Stock e a Loja ficam na mesma linha (0..n
        /// por produto, em função das lojas onde o produto tem stock). O botão Exportar PDF fica
        /// activo sempre que há pelo menos um produto visível.
        /// </summary>
        private void ApplyFilters()
        {
            string status = cboStatus.SelectedItem as string;
            string stock = cboStock.SelectedItem as string;
            string loja = cboLoja.SelectedItem as string;
            // A null selection or the all-stores label turns the store filter off.
            bool filterByLoja = !string.IsNullOrEmpty(loja) && !string.Equals(loja, TodasLojasLabel, StringComparison.Ordinal);

            _visibleProducts = _allProducts.Where(p =>
            {
                if (status == StatusActive && !p.IsActive) return false;
                if (status == StatusInactive && p.IsActive) return false;
                // Stock filters test the product total, not per-store quantities: a product with 5
                // units in total passes Com stock, and BuildRows still lists its stores that hold
                // 0.
                if (stock == StockWith && p.Stock <= 0) return false;
                if (stock == StockWithout && p.Stock > 0) return false;
                if (filterByLoja)
                {
                    // With a store chosen, a product stays only if it has a non-null entry whose
                    // name matches case-insensitively, so products without StockByStore are
                    // dropped.
                    if (p.StockByStore == null || !p.StockByStore.Any(s => s != null &&
                            string.Equals(s.StoreName, loja, StringComparison.OrdinalIgnoreCase)))
                        return false;
                }
                return true;
            }).ToList();

            _visibleRows = BuildRows(_visibleProducts, loja, filterByLoja);

            dgvProdutos.Rows.Clear();
            foreach (ProdutoLinha row in _visibleRows)
            {
                var p = row.Product;
                // Prices use N2 in invariant culture (1234.5 gives 1,234.50) and stock uses 0.##
                // (3.50 gives 3.5, 2 gives 2).
                int ri = dgvProdutos.Rows.Add(
                    p.Reference,
                    p.Barcode,
                    p.Title,
                    p.GrossPrice.ToString("N2", CultureInfo.InvariantCulture),
                    row.Stock.ToString("0.##", CultureInfo.InvariantCulture),
                    row.Loja,
                    p.IsActive ? "Activo" : "Inactivo");
                // The product goes in the row Tag so the double-click handler can reach it without
                // mapping the row back to _visibleRows.
                dgvProdutos.Rows[ri].Tag = p;
            }

            // Based on products, not rows; a product that passes the store filter always yields at
            // least one row.
            btnExportarPdf.Enabled = _visibleProducts.Count > 0;
        }

        /// <summary>
        /// Constrói a lista de linhas do grid a partir da lista de produtos: se o produto tem
        /// StockByStore (>= 1 item), cria UMA linha por item, combinando cada quantidade com a
        /// respectiva loja; caso contrário mantém UMA linha por produto com o stock total e loja vazia.
        /// </summary>
        private static List<ProdutoLinha> BuildRows(List<VendusProduct> products, string loja, bool filterByLoja)
        {
            var rows = new List<ProdutoLinha>();
            foreach (var p in products)
            {
                // Example: entries Porto 3, Lisboa 0 and null give two rows; with Lisboa selected
                // only the Lisboa row with 0 remains.
                if (p.StockByStore != null && p.StockByStore.Count > 0)
                {
                    foreach (var s in p.StockByStore)
                    {
                        if (s == null) continue;
                        // A blank store name is shown as Loja plus the id, and that label is also
                        // what the store filter compares against here.
                        string lojaNome = string.IsNullOrEmpty(s.StoreName) ? ("Loja " + s.StoreId) : s.StoreName;
                        if (filterByLoja && !string.Equals(lojaNome, loja, StringComparison.OrdinalIgnoreCase))
                            continue;
                        rows.Add(new ProdutoLinha { Product = p, Loja = lojaNome, Stock = s.Quantity });
                    }
                    // Skips the total-stock row so a product with per-store entries is not listed
                    // a second time.
                    continue;
                }

                // With a store filter on, a product without entries adds no row.
                if (!filterByLoja)
                {
                    rows.Add(new ProdutoLinha { Product = p, Loja = string.Empty, Stock = p.Stock });
                }
            }
            return rows;
        }

        private void btnExportarPdf_Click(object sender, EventArgs e)
        {
            // Guard for a call made while nothing is visible; the button is already disabled then.
            if (_visibleProducts.Count == 0) return;

            var columns = new List<PdfColumn>
            {
                new PdfColumn("Referência", 1.2f, StringAlignment.Near),
                new PdfColumn("Código de barras", 1.2f, StringAlignment.Near),
                new PdfColumn("Descrição", 3f, StringAlignment.Near),
                new PdfColumn("Preço", 1f, StringAlignment.Far),
                new PdfColumn("Stock", 0.7f, StringAlignment.Far),
                new PdfColumn("Estado", 0.9f, StringAlignment.Near)
            };
            // Unlike the grid, there is one row per product with the total stock and no store
            // column.
            var rows = _visibleProducts.Select(p => new[]
            {
                p.Reference,
                p.Barcode,
                p.Title,
                p.GrossPrice.ToString("N2", CultureInfo.InvariantCulture),
                p.Stock.ToString("0.##", CultureInfo.InvariantCulture),
                p.IsActive ? "Activo" : "Inactivo"
            }).ToList();

            string search = txtSearch.Text == PlaceholderText ? "" : txtSearch.Text.Trim();
            var filters = new List<string>
            {
                string.IsNullOrEmpty(search) ? "Todos os produtos" : $"Pesquisa: {search}",
                $"Estado: {cboStatus.SelectedItem}    Stock: {cboStock.SelectedItem}"
            };
            decimal totalStock = _visibleProducts.Sum(p => p.Stock);
            // Stock times gross price, summed: 3 units at 2.50 plus 2 at 10.00 gives 27.50.
            decimal totalValue = _visibleProducts.Sum(p => p.Stock * p.GrossPrice);
            var summary = new List<string>
            {
                string.Format(CultureInfo.InvariantCulture, "Produtos: {0}", _visibleProducts.Count),
                string.Format(CultureInfo.InvariantCulture, "Stock total: {0:N2}", totalStock),
                string.Format(CultureInfo.InvariantCulture, "Valor a preço de venda: {0:N2}", totalValue)
            };
            // Date part comes from the local clock in yyyyMMdd form.
            string suggested = $"Lista_Produtos_{DateTime.Now:yyyyMMdd}.pdf";

            PdfExporter.Export(FindForm(), suggested, "Lista de Produtos", filters, columns, rows, summary, null, null, false);
        }

        private void dgvProdutos_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // A row index of -1 is the column header, which is ignored.
            if (e.RowIndex < 0 || e.RowIndex >= dgvProdutos.Rows.Count) return;
            // Skips rows whose Tag holds no product.
            if (!(dgvProdutos.Rows[e.RowIndex].Tag is VendusProduct p)) return;
            // The modal is owned by the containing form and disposed once ShowDialog returns.
            using (var modal = new ModalHistoricoProduto(p))
                modal.ShowDialog(FindForm());
        }

        /// <summary>Linha do grid de produtos: um produto combinado com a loja (ou nenhuma) e o stock.</summary>
        private class ProdutoLinha
        {
            /// <summary>
            /// The same product object is shared by each row built from its store entries.
            /// </summary>
            public VendusProduct Product;
            public string Loja;
            public decimal Stock;
        }
    }
}
