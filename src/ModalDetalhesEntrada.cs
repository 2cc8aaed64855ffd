/*
 * Shows one stock batch in a resizable modal dialog: a subtitle naming the document, store,
 * creation time and source file, and a read-only grid with one row per batch line. The constructor
 * builds the controls, defines the grid columns and then fills them from the batch. Preview and
 * Print both get their content from BuildCapsuleExportData, so they render the same rows, totals,
 * file name and store footer. Each handler disposes the loaded logo afterwards. A print that the
 * exporter reports as done raises the batch's print count in memory and asks StockBatchStore to
 * record it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Lorvevex.Config;
using Lorvevex.Controls;
using Lorvevex.Printing;
using Lorvevex.Stock;

namespace Lorvevex
{
    public class ModalDetalhesEntrada : Form
    {
        /// <summary>
        /// Kept so the button handlers can rebuild the export data and update the print count after
        /// the constructor has run.
        /// </summary>
        private readonly StockBatch _batch;

        private System.ComponentModel.IContainer components;
        private Panel pnlHeader;
        private Label lblSubtitulo;
        private Panel pnlGridGap;
        private BorderPanel pnlGridBorder;
        private DataGridView dgvLinhas;
        private Panel pnlEmpty;
        private Label lblEmpty;
        private Panel pnlBottomBar;
        private Panel pnlBottomActions;
        private FlatButton btnCancelar;
        private FlatButton btnPrevisualizar;
        private FlatButton btnImprimir;

        public ModalDetalhesEntrada(StockBatch batch)
        {
            // Must run first, because SetupGrid and Populate use dgvLinhas, lblSubtitulo and the
            // panels, which only exist once this call has created them.
            InitializeComponent();
            _batch = batch;
            ApplyFavicon();
            SetupGrid();
            Populate(batch);
        }

        private void ApplyFavicon()
        {
            // Any failure to load the icon is swallowed, so the dialog still opens with the
            // default icon.
            try
            {
                string iconPath = Assets.PathOf("app.ico");
                if (File.Exists(iconPath)) Icon = new Icon(iconPath);
            }
            catch { }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // Runs here because the title-bar colouring needs the native window handle, and it is
            // applied again whenever the handle is recreated.
            Native.DwmTitleBar.Apply(this, Theme.Blue, Color.White);
        }

        private void SetupGrid()
        {
            // Column names act as keys for the width and alignment settings below, and Populate
            // passes cell values in this same order.
            dgvLinhas.Columns.Clear();
            dgvLinhas.Columns.Add("Codigo", "Código");
            dgvLinhas.Columns.Add("Descricao", "Descrição");
            dgvLinhas.Columns.Add("Quantidade", "Quantidade");
            dgvLinhas.Columns.Add("Pvp", "PVP");
            dgvLinhas.Columns.Add("Estado", "Estado");

            dgvLinhas.Columns["Codigo"].Width = 120;
            dgvLinhas.Columns["Descricao"].Width = 280;
            dgvLinhas.Columns["Quantidade"].Width = 100;
            dgvLinhas.Columns["Pvp"].Width = 100;
            dgvLinhas.Columns["Estado"].Width = 280;

            dgvLinhas.Columns["Quantidade"].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            dgvLinhas.Columns["Pvp"].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
        }

        private void Populate(StockBatch batch)
        {
            // A positive DocumentNumber with a blank DocumentLabel gives "Entrada 12/" followed by
            // DocumentYear. A number of zero or below falls back to OperationLabel.
            string opLabel = batch.DocumentNumber > 0
                ? string.Format(CultureInfo.InvariantCulture, "{0} {1}/{2}",
                    string.IsNullOrWhiteSpace(batch.DocumentLabel) ? "Entrada" : batch.DocumentLabel,
                    batch.DocumentNumber, batch.DocumentYear)
                : batch.OperationLabel;

            Text = "Detalhes da Entrada";

            // The invariant culture with an explicit pattern keeps the date as dd/MM/yyyy HH:mm
            // whatever the machine's regional settings are.
            lblSubtitulo.Text = string.Format(CultureInfo.InvariantCulture, "{0}  •  {1}  •  {2:dd/MM/yyyy HH:mm}  •  {3}",
                opLabel,
                batch.StoreName,
                batch.CreatedAt,
                batch.SourceFileName);

            dgvLinhas.Rows.Clear();
            foreach (var line in batch.Lines)
            {
                // The code falls back to the barcode when the reference is null or empty. The
                // "0.##" format shows 3.50 as "3.5" and 2 as "2", and a missing cost shows a dash.
                int row = dgvLinhas.Rows.Add(
                    string.IsNullOrEmpty(line.Reference) ? line.Barcode : line.Reference,
                    line.DisplayTitle,
                    line.Quantity.ToString("0.##", CultureInfo.InvariantCulture),
                    line.Cost.HasValue ? line.Cost.Value.ToString("0.##", CultureInfo.InvariantCulture) : "—",
                    line.Success
                        ? (line.NewStock.HasValue ? "OK — novo stock: " + line.NewStock.Value.ToString("0.##", CultureInfo.InvariantCulture) : "OK")
                        : "Falhou: " + line.ResultMessage);
                // Failed lines are drawn in Theme.Danger so they stand out from successful ones.
                dgvLinhas.Rows[row].DefaultCellStyle.ForeColor = line.Success ? Theme.Ink : Theme.Danger;
            }

            // Empty batch: show the placeholder instead of an empty grid.
            pnlEmpty.Visible = batch.Lines.Count == 0;
            // Both panels are Fill-docked in the same area, so exactly one of them is shown.
            pnlGridBorder.Visible = batch.Lines.Count > 0;
        }

        /// <summary>Rows/totals/filename for the Cápsula export. Shared by the
        /// preview and the print button so both always show the same document.
        /// - Rows come from batch.Lines, and only the SUCCEEDED ones are printed.
        /// - Total PVP sums line.Cost over line.Quantity.
        /// - Footer mentions how many lines failed when there are any.</summary>
        private CapsuleExportData BuildCapsuleExportData()
        {
            // The column order here must match the order of the values in each row array built
            // below, and Far alignment right-aligns the numeric columns.
            var cols = new List<PdfColumn>
            {
                new PdfColumn("Código", 1.1f, StringAlignment.Near), new PdfColumn("Descrição", 2.6f, StringAlignment.Near),
                new PdfColumn("Quantidade", 0.9f, StringAlignment.Far), new PdfColumn("PVP", 0.9f, StringAlignment.Far),
                new PdfColumn("Total PVP", 1f, StringAlignment.Far)
            };
            var printable = _batch.Lines.Where(l => l.Success).ToList();
            var rows = printable.Select(l => new[] {
                string.IsNullOrEmpty(l.Reference) ? l.Barcode : l.Reference, l.DisplayTitle,
                l.Quantity.ToString("0.##", CultureInfo.InvariantCulture),
                l.Cost.HasValue ? l.Cost.Value.ToString("0.##", CultureInfo.InvariantCulture) : "—",
                l.Cost.HasValue ? (l.Cost.Value * l.Quantity).ToString("0.##", CultureInfo.InvariantCulture) : "—"
            }).ToList();
            // Only successful lines that have a cost count toward the total. For example, 2 × 3.5
            // plus 1 × 4 gives 11, and a line with no cost adds nothing.
            decimal total = printable.Where(l => l.Cost.HasValue).Sum(l => l.Cost.Value * l.Quantity);

            var totals = new List<string>
            {
                string.Format(CultureInfo.InvariantCulture, "Artigos: {0}", printable.Count),
                string.Format(CultureInfo.InvariantCulture, "Total PVP: {0}", total.ToString("0.##", CultureInfo.InvariantCulture))
            };
            // The count comes from _batch.FailureCount rather than from Lines, and it picks the
            // singular wording when exactly one line failed.
            if (_batch.FailureCount > 0)
                totals.Add(string.Format(CultureInfo.InvariantCulture,
                    _batch.FailureCount == 1 ? "{0} linha falhou (não incluída acima)" : "{0} linhas falharam (não incluídas acima)",
                    _batch.FailureCount));

            // For example, OperationLabel "Entrada loja" gives "Entrada_loja_" followed by the
            // timestamp and ".pdf". The name uses OperationLabel even when the batch has a
            // document number.
            string nomeFicheiro = string.Format(CultureInfo.InvariantCulture,
                "{0}_{1:yyyyMMdd_HHmm}.pdf", SanitizeFileName(_batch.OperationLabel), _batch.CreatedAt);
            string docNumText = _batch.DocumentNumber > 0
                ? string.Format(CultureInfo.InvariantCulture, "{0} {1}/{2}",
                    string.IsNullOrWhiteSpace(_batch.DocumentLabel) ? "Entrada" : _batch.DocumentLabel,
                    _batch.DocumentNumber, _batch.DocumentYear)
                : null;
            // Each export call gets its own copy of the stored logo; the callers
            // dispose it after the export.
            Image storeLogo = null;
            // Any failure to load the logo leaves it null, and the export goes ahead without one.
            try { storeLogo = StoreSettingsStore.LoadLogo(_batch.StoreId); } catch { storeLogo = null; }

            // Rodapé data — address/contact/NIF come from the current settings
            // of the batch's store.
            string storeNIF = null, storeContact = null, storeAddress = null;
            try
            {
                // The first settings entry matching the batch's store is used. If there is no
                // match, or an exception is thrown, the address, contact and fiscal ID stay null.
                var storeSettings = StoreSettingsStore.LoadAll().FirstOrDefault(s => s.StoreId == _batch.StoreId);
                if (storeSettings != null)
                {
                    storeAddress = storeSettings.Address;
                    storeContact = storeSettings.Contact;
                    storeNIF = storeSettings.FiscalId;
                }
            }
            catch { }

            return new CapsuleExportData { Columns = cols, Rows = rows, Totals = totals, FileName = nomeFicheiro, DocumentNumberText = docNumText, StoreLogo = storeLogo, StoreAddress = storeAddress, StoreContact = storeContact, StoreFiscalId = storeNIF };
        }

        /// <summary>
        /// Carries everything BuildCapsuleExportData produces, so the preview and print calls
        /// receive identical arguments.
        /// </summary>
        private class CapsuleExportData
        {
            public List<PdfColumn> Columns;
            public List<string[]> Rows;
            public List<string> Totals;
            public string FileName;
            public string DocumentNumberText;
            public Image StoreLogo;
            public string StoreAddress, StoreContact, StoreFiscalId;
        }

        private void btnCancelar_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnImprimir_Click(object sender, EventArgs e)
        {
            var d = BuildCapsuleExportData();
            bool baixado;
            try
            {
                // The logo is disposed in the finally block even when the export throws. A print
                // only counts when the exporter returns true.
                baixado = PdfExporter.ExportEntradaCapsule(this, d.FileName, _batch.StoreName, d.StoreAddress, d.StoreContact, d.StoreFiscalId, _batch.CreatedAt, d.DocumentNumberText, _batch.PrintCount > 0, _batch.SourceFileName, _batch.CreatedAt, "MTN", 1.00m, d.Columns, d.Rows, d.Totals, d.StoreLogo);
            }
            finally { if (d.StoreLogo != null) d.StoreLogo.Dispose(); }
            if (baixado)
            {
                // The local increment lets a second print from the same dialog pass PrintCount > 0
                // without reloading the batch. Errors while saving are ignored, which leaves only
                // the in-memory count changed.
                _batch.PrintCount++;                  // updated locally (print-count hint)
                try { StockBatchStore.MarkPrinted(_batch.Id); } catch { }
            }
        }

        private void btnPrevisualizar_Click(object sender, EventArgs e)
        {
            var d = BuildCapsuleExportData();
            // Unlike printing, a preview leaves the print count and the stored batch unchanged.
            try { PdfExporter.PreviewEntradaCapsule(this, _batch.StoreName, d.StoreAddress, d.StoreContact, d.StoreFiscalId, _batch.CreatedAt, d.DocumentNumberText, _batch.PrintCount > 0, _batch.SourceFileName, _batch.CreatedAt, "MTN", 1.00m, d.Columns, d.Rows, d.Totals, d.StoreLogo); }
            finally { if (d.StoreLogo != null) d.StoreLogo.Dispose(); }
        }

        private static string SanitizeFileName(string name)
        {
            // A null or empty name becomes "Capsula". Otherwise each invalid file-name character
            // and each space becomes an underscore, so "A/B c" becomes "A_B_c".
            if (string.IsNullOrEmpty(name)) return "Capsula";
            foreach (char c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
            return name.Replace(" ", "_");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Controls are added to the form in reverse docking order. pnlHeader, added last, docks
        /// first at the top, then pnlGridGap below it and pnlBottomBar at the bottom, and the two
        /// Fill panels take the remaining space. The buttons sit at fixed positions inside the
        /// 430-pixel strip docked on the right.
        /// </summary>
        private void InitializeComponent()
        {
            pnlHeader = new Panel();
            lblSubtitulo = new Label();
            pnlGridGap = new Panel();
            pnlGridBorder = new BorderPanel();
            dgvLinhas = new DataGridView();
            pnlEmpty = new Panel();
            lblEmpty = new Label();
            pnlBottomBar = new Panel();
            pnlBottomActions = new Panel();
            btnCancelar = new FlatButton();
            btnPrevisualizar = new FlatButton();
            btnImprimir = new FlatButton();
            pnlHeader.SuspendLayout();
            pnlGridBorder.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)dgvLinhas).BeginInit();
            pnlEmpty.SuspendLayout();
            pnlBottomBar.SuspendLayout();
            pnlBottomActions.SuspendLayout();
            SuspendLayout();

            // pnlHeader
            pnlHeader.BackColor = Color.White;
            pnlHeader.Dock = DockStyle.Top;
            pnlHeader.Height = 50;
            pnlHeader.Controls.Add(lblSubtitulo);

            // lblSubtitulo
            lblSubtitulo.AutoSize = false;
            lblSubtitulo.Dock = DockStyle.Fill;
            lblSubtitulo.Padding = new Padding(24, 0, 24, 0);
            lblSubtitulo.TextAlign = ContentAlignment.MiddleLeft;
            lblSubtitulo.Font = Theme.FontSemibold;
            lblSubtitulo.ForeColor = Theme.Ink;

            // pnlGridGap
            pnlGridGap.Dock = DockStyle.Top;
            pnlGridGap.Height = 16;

            // pnlGridBorder
            pnlGridBorder.Dock = DockStyle.Fill;
            pnlGridBorder.BorderColor = Theme.MidGray;
            pnlGridBorder.Padding = new Padding(1);
            pnlGridBorder.Controls.Add(dgvLinhas);

            // dgvLinhas
            dgvLinhas.Dock = DockStyle.Fill;
            dgvLinhas.AllowUserToAddRows = false;
            dgvLinhas.AllowUserToDeleteRows = false;
            dgvLinhas.ReadOnly = true;
            dgvLinhas.RowHeadersVisible = false;
            dgvLinhas.BackgroundColor = Color.White;
            dgvLinhas.BorderStyle = BorderStyle.None;
            dgvLinhas.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dgvLinhas.MultiSelect = false;
            dgvLinhas.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
            dgvLinhas.ScrollBars = ScrollBars.Both;
            dgvLinhas.ColumnHeadersDefaultCellStyle.Font = Theme.FontSemibold;
            dgvLinhas.ColumnHeadersDefaultCellStyle.BackColor = Theme.LightGray;
            dgvLinhas.DefaultCellStyle.Font = Theme.FontRegular;
            dgvLinhas.RowTemplate.Height = 30;

            // pnlEmpty
            pnlEmpty.Dock = DockStyle.Fill;
            pnlEmpty.Visible = false;
            pnlEmpty.Controls.Add(lblEmpty);

            // lblEmpty
            lblEmpty.AutoSize = false;
            lblEmpty.Dock = DockStyle.Fill;
            lblEmpty.TextAlign = ContentAlignment.MiddleCenter;
            lblEmpty.Font = Theme.FontRegular;
            lblEmpty.ForeColor = Theme.MidGray;
            lblEmpty.Text = "Esta entrada não tem linhas.";

            // pnlBottomBar
            pnlBottomBar.BackColor = Color.White;
            pnlBottomBar.Dock = DockStyle.Bottom;
            pnlBottomBar.Height = 64;
            pnlBottomBar.Padding = new Padding(24, 10, 24, 10);
            pnlBottomBar.Controls.Add(pnlBottomActions);

            // pnlBottomActions
            pnlBottomActions.Dock = DockStyle.Right;
            pnlBottomActions.Width = 430;
            pnlBottomActions.Controls.Add(btnCancelar);
            pnlBottomActions.Controls.Add(btnPrevisualizar);
            pnlBottomActions.Controls.Add(btnImprimir);

            // btnCancelar
            btnCancelar.FlatAppearance.BorderColor = Theme.MidGray;
            btnCancelar.FlatAppearance.BorderSize = 1;
            btnCancelar.BackColor = Color.White;
            btnCancelar.ForeColor = Theme.Slate;
            btnCancelar.Font = Theme.FontBold;
            btnCancelar.FlatAppearance.MouseOverBackColor = Theme.LightGray;
            btnCancelar.CornerRadius = 4;
            btnCancelar.Size = new Size(120, 32);
            btnCancelar.Location = new Point(0, 0);
            btnCancelar.Text = "Cancelar";
            btnCancelar.Cursor = Cursors.Hand;
            btnCancelar.TabStop = false;
            btnCancelar.Click += btnCancelar_Click;

            // btnPrevisualizar
            btnPrevisualizar.FlatAppearance.BorderColor = Theme.MidGray;
            btnPrevisualizar.FlatAppearance.BorderSize = 1;
            btnPrevisualizar.BackColor = Color.White;
            btnPrevisualizar.ForeColor = Theme.Slate;
            btnPrevisualizar.Font = Theme.FontBold;
            btnPrevisualizar.FlatAppearance.MouseOverBackColor = Theme.LightGray;
            btnPrevisualizar.CornerRadius = 4;
            btnPrevisualizar.Size = new Size(150, 32);
            btnPrevisualizar.Location = new Point(130, 0);
            btnPrevisualizar.Text = "Pré-visualizar";
            btnPrevisualizar.Cursor = Cursors.Hand;
            btnPrevisualizar.TabStop = false;
            btnPrevisualizar.Click += btnPrevisualizar_Click;

            // btnImprimir
            btnImprimir.BackColor = Theme.Blue;
            btnImprimir.ForeColor = Color.White;
            btnImprimir.Font = Theme.FontBold;
            btnImprimir.FlatAppearance.MouseOverBackColor = Theme.BlueDark;
            btnImprimir.CornerRadius = 4;
            btnImprimir.Size = new Size(140, 32);
            btnImprimir.Location = new Point(290, 0);
            btnImprimir.Text = "Imprimir";
            btnImprimir.Cursor = Cursors.Hand;
            btnImprimir.TabStop = false;
            btnImprimir.Click += btnImprimir_Click;

            // ModalDetalhesEntrada
            Controls.Add(pnlEmpty);
            Controls.Add(pnlGridBorder);
            Controls.Add(pnlBottomBar);
            Controls.Add(pnlGridGap);
            Controls.Add(pnlHeader);
            BackColor = Theme.LightGray;
            ClientSize = new Size(940, 520);
            MinimumSize = new Size(940, 520);
            FormBorderStyle = FormBorderStyle.Sizable;
            MaximizeBox = true;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Name = "ModalDetalhesEntrada";
            Text = "Detalhes da Entrada";

            pnlHeader.ResumeLayout(false);
            pnlGridBorder.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)dgvLinhas).EndInit();
            pnlEmpty.ResumeLayout(false);
            pnlBottomBar.ResumeLayout(false);
            pnlBottomActions.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
