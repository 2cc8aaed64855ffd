/*
 * Shows a read-only history of stock entries for one product. The constructor builds the layout,
 * sets the window icon, defines the grid columns and then fills the grid, in that order, because
 * rows are added by position into the five columns SetupGrid creates. Populate scans every saved
 * stock batch and keeps successful lines that match the product. The matches are sorted newest
 * first and formatted with the invariant culture. When nothing matches, the empty-state panel is
 * shown instead of the grid.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Lorvevex.Api;
using Lorvevex.Stock;

namespace Lorvevex
{
    public partial class ModalHistoricoProduto : Form
    {
        public ModalHistoricoProduto(VendusProduct product)
        {
            InitializeComponent();
            
            ApplyFavicon();
            SetupGrid();
            Populate(product);
        }

        /// <summary>
        /// If the icon file is missing, the default icon stays, and any exception while loading it
        /// is swallowed so the form still opens.
        /// </summary>
        private void ApplyFavicon()
        {
            try
            {
                string icoPath = Assets.PathOf("app.ico");
                if (File.Exists(icoPath)) this.Icon = new Icon(icoPath);
            }
            catch { }
        }

        /// <summary>
        /// The title bar colours are applied here rather than in the constructor, so that the
        /// native window handle already exists.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            Native.DwmTitleBar.Apply(this, Theme.Blue, Color.White);
        }

        private void SetupGrid()
        {
            dgvHistorico.Columns.Clear();
            dgvHistorico.Columns.Add("Data", "Data/Hora");
            dgvHistorico.Columns.Add("Documento", "Documento");
            dgvHistorico.Columns.Add("Loja", "Loja");
            dgvHistorico.Columns.Add("Quantidade", "Quantidade");
            dgvHistorico.Columns.Add("Pvp", "PVP");

            dgvHistorico.Columns["Data"].Width = 140;
            dgvHistorico.Columns["Documento"].Width = 160;
            dgvHistorico.Columns["Loja"].Width = 180;
            dgvHistorico.Columns["Quantidade"].Width = 110;
            dgvHistorico.Columns["Pvp"].Width = 110;

            dgvHistorico.Columns["Quantidade"].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            dgvHistorico.Columns["Pvp"].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
        }

        private void Populate(VendusProduct product)
        {
            this.Text = "Histórico de Entradas";
            // The subtitle falls back to the barcode when the reference is null or empty.
            string code = string.IsNullOrEmpty(product.Reference) ? product.Barcode : product.Reference;
            lblSubtitulo.Text = string.Format(CultureInfo.InvariantCulture, "{0}  •  {1}", product.Title, code);

            var entries = new List<EntradaHistorico>();

            var batches = StockBatchStore.LoadAll();
            foreach (var b in batches)
            {
                foreach (var line in b.Lines)
                {
                    if (!line.Success) continue;
                    
                    // References are compared ignoring case, so a product reference "ab-1" matches
                    // a line with "AB-1". The barcode is checked only when the reference did not
                    // match, which includes the case where the product has no reference.
                    bool byReference = !string.IsNullOrEmpty(product.Reference) && string.Equals(line.Reference, product.Reference, StringComparison.OrdinalIgnoreCase);
                    bool byBarcode = !byReference && !string.IsNullOrEmpty(product.Barcode) && string.Equals(line.Barcode, product.Barcode, StringComparison.OrdinalIgnoreCase);
                    bool match = byReference || byBarcode;

                    if (match)
                    {
                        // A batch with number 12, year 25 and a blank label gives "Entrada 12/25".
                        // A number of zero or less uses the operation label instead.
                        entries.Add(new EntradaHistorico
                        {
                            Data = b.CreatedAt,
                            Documento = b.DocumentNumber > 0 ? string.Format(CultureInfo.InvariantCulture, "{0} {1}/{2}", string.IsNullOrWhiteSpace(b.DocumentLabel) ? "Entrada" : b.DocumentLabel, b.DocumentNumber, b.DocumentYear) : b.OperationLabel,
                            Loja = b.StoreName,
                            Quantidade = line.Quantity,
                            Pvp = line.Cost
                        });
                    }
                }
            }

            // Sort descending
            entries = entries.OrderByDescending(x => x.Data).ToList();

            // Clearing the rows first means a second call does not duplicate them.
            dgvHistorico.Rows.Clear();
            foreach (var e in entries)
            {
                // The cell order must follow the SetupGrid column order. "0.##" drops trailing
                // zeros, so 3.50 shows as "3.5" and 4.00 as "4".
                dgvHistorico.Rows.Add(
                    e.Data.ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture),
                    e.Documento,
                    e.Loja,
                    e.Quantidade.ToString("0.##", CultureInfo.InvariantCulture),
                    e.Pvp.HasValue ? e.Pvp.Value.ToString("0.##", CultureInfo.InvariantCulture) : "—"
                );
            }

            // Both panels fill the same area, so exactly one of them is visible.
            pnlEmpty.Visible = entries.Count == 0;
            pnlGridBorder.Visible = entries.Count > 0;
        }

        private void btnCancelar_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Holds one matched line so entries can be sorted by date before they are formatted. Pvp
        /// stays null when the line has no cost and is then shown as a dash.
        /// </summary>
        private class EntradaHistorico
        {
            public DateTime Data;
            public string Documento;
            public string Loja;
            public decimal Quantidade;
            public decimal? Pvp;
        }
    }
}
