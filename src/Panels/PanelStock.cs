/*
 * Shows the history of stock entry batches read from StockBatchStore in a grid, filtered by store
 * and optionally by day. Stores come from the Vendus API through a client provider that may return
 * null; with no client a warning bar is shown and imports are refused. Store loading and the store
 * combo feed RefreshHistory, which rebuilds both _history and the grid rows so the two stay in
 * step. Row Tags hold batch ids, which link grid rows back to _history for the details dialog and
 * for selecting a newly imported batch.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

using Lorvevex.Api;
using Lorvevex.Controls;
using Lorvevex.Stock;

namespace Lorvevex.Panels
{
    public class PanelStock : UserControl
    {
        /// <summary>
        /// Called each time a client is needed, so a client configured or removed after
        /// construction is picked up.
        /// </summary>
        private readonly Func<VendusApiClient> _clientProvider;

        /// <summary>
        /// Both the first combo entry and the marker meaning no store filter.
        /// </summary>
        private const string TodasLojasLabel = "Todas";

        /// <summary>
        /// Set only after GetStoresAsync succeeds, so OnActivated retries loading after a failure.
        /// </summary>
        private bool _storesLoaded;
        private List<VendusStore> _stores = new List<VendusStore>();
        /// <summary>
        /// The filtered list behind the current grid rows, in the same order; double-click lookups
        /// search it.
        /// </summary>
        private List<StockBatch> _history = new List<StockBatch>();

        /// <summary>
        /// Raised true before and false after store loading; the import dialog's own busy events
        /// are forwarded through it too.
        /// </summary>
        public event Action<bool> BusyChanged;

        private IContainer components;
        private Panel pnlWarning;
        private Label lblWarning;
        private Panel pnlToolbar;
        private Label lblLojaCaption;
        private FlatComboBox cboLojaFiltro;
        private Label lblDataCaption;
        private FieldPanel pnlDataField;
        private DateTimePicker dtpData;
        private Panel pnlToolbarActions;
        private FlatButton btnActualizarHistorico;
        private FlatButton btnImportar;
        private Panel pnlGridGapHistorico;
        private BorderPanel pnlGridBorderHistorico;
        private DataGridView dgvHistorico;

        /// <summary>
        /// InitializeComponent must run first because it creates the grid and combo that SetupGrids
        /// and PopulateLojaFilter use; at this point no stores are known, so the combo holds only
        /// "Todas" and every stored batch is listed.
        /// </summary>
        public PanelStock(Func<VendusApiClient> clientProvider)
        {
            InitializeComponent();
            _clientProvider = clientProvider;
            SetupGrids();
            PopulateLojaFilter();
        }

        public async void OnActivated()
        {
            var client = _clientProvider();
            pnlWarning.Visible = client == null;
            // Stores are fetched only until one load succeeds; later activations just update the
            // warning.
            if (client != null && !_storesLoaded)
            {
                await LoadStoresAsync(client);
                PopulateLojaFilter();
            }
        }

        /// <summary>
        /// Only VendusApiException is caught; on it the store list becomes empty, which turns off
        /// the known-store filter in RefreshHistory. Other exceptions are not caught here.
        /// </summary>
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
                _stores = new List<VendusStore>();
            }
            finally
            {
                SetBusy(false);
            }
        }

        private void SetBusy(bool busy)
        {
            if (BusyChanged != null)
                BusyChanged(busy);
        }

        private void SetupGrids()
        {
            // Clearing first lets this run more than once; the column names given here are the
            // keys used below and in SelectHistoryBatch.
            dgvHistorico.Columns.Clear();
            dgvHistorico.Columns.Add("Data", "Data/Hora");
            dgvHistorico.Columns.Add("Documento", "Documento");
            dgvHistorico.Columns.Add("Loja", "Loja");
            dgvHistorico.Columns.Add("Operacao", "Operação");
            dgvHistorico.Columns.Add("Ficheiro", "Ficheiro");
            dgvHistorico.Columns.Add("Artigos", "Artigos");
            dgvHistorico.Columns.Add("Sucesso", "Sucesso");
            dgvHistorico.Columns.Add("Falhas", "Falhas");

            dgvHistorico.Columns["Data"].Width = 130;
            dgvHistorico.Columns["Documento"].Width = 150;
            dgvHistorico.Columns["Loja"].Width = 180;
            dgvHistorico.Columns["Operacao"].Width = 150;
            dgvHistorico.Columns["Ficheiro"].Width = 220;
            dgvHistorico.Columns["Artigos"].Width = 80;
            dgvHistorico.Columns["Sucesso"].Width = 80;
            dgvHistorico.Columns["Falhas"].Width = 80;

            dgvHistorico.Columns["Artigos"].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            dgvHistorico.Columns["Sucesso"].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            dgvHistorico.Columns["Falhas"].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
        }

        private static string DocumentoTexto(StockBatch b)
        {
            // With a positive document number the text is label, number and year, with "Entrada"
            // replacing a blank label: number 12 and year 7 give "Entrada 12/7". Otherwise the
            // operation label is shown.
            return b.DocumentNumber > 0
                ? string.Format(CultureInfo.InvariantCulture, "{0} {1}/{2}",
                    string.IsNullOrWhiteSpace(b.DocumentLabel) ? "Entrada" : b.DocumentLabel,
                    b.DocumentNumber, b.DocumentYear)
                : b.OperationLabel;
        }

        private void PopulateLojaFilter()
        {
            var current = cboLojaFiltro.SelectedItem as string;
            // Detach the handler while the items are rebuilt, so clearing and refilling the list
            // doesn't call RefreshHistory once per change; it is attached again after the
            // selection is restored, and the history is refreshed once at the end.
            cboLojaFiltro.SelectedIndexChanged -= cboLojaFiltro_SelectedIndexChanged;
            cboLojaFiltro.Items.Clear();
            cboLojaFiltro.Items.Add(TodasLojasLabel);
            // Stores are listed by title, ignoring case, after the fixed "Todas" entry.
            foreach (var s in _stores.OrderBy(s => s.Title, StringComparer.OrdinalIgnoreCase))
                cboLojaFiltro.Items.Add(s.Title);

            // Restores the previous store if its title is still listed; a missing title gives -1
            // from IndexOf and falls back to index 0, "Todas".
            int idx = !string.IsNullOrEmpty(current) ? cboLojaFiltro.Items.IndexOf(current) : -1;
            cboLojaFiltro.SelectedIndex = idx >= 0 ? idx : 0;
            cboLojaFiltro.SelectedIndexChanged += cboLojaFiltro_SelectedIndexChanged;
            RefreshHistory();
        }

        private void cboLojaFiltro_SelectedIndexChanged(object sender, EventArgs e)
        {
            RefreshHistory();
        }

        private void dtpData_ValueChanged(object sender, EventArgs e)
        {
            RefreshHistory();
        }

        private void dtpData_MouseUp(object sender, MouseEventArgs e)
        {
            RefreshHistory();
        }

        private void RefreshHistory()
        {
            // Each refresh reloads every batch from the store, so batches saved elsewhere appear
            // without restarting the panel.
            _history = StockBatchStore.LoadAll();

            // Batches whose StoreId is not among the loaded stores are hidden, but only when a
            // non-empty store list has been loaded.
            if (_storesLoaded && _stores.Count > 0)
            {
                var knownStoreIds = new HashSet<int>(_stores.Select(s => s.Id));
                _history = _history.Where(b => knownStoreIds.Contains(b.StoreId)).ToList();
            }

            var selectedLoja = cboLojaFiltro.SelectedItem as string;
            // The store filter matches by name, ignoring case, not by id.
            if (!string.IsNullOrEmpty(selectedLoja) && !string.Equals(selectedLoja, TodasLojasLabel, StringComparison.Ordinal))
                _history = _history.Where(b => string.Equals(b.StoreName, selectedLoja, StringComparison.OrdinalIgnoreCase)).ToList();

            // Only when the picker's checkbox is ticked; only the date part is compared, so any
            // time on that day matches.
            if (dtpData.Checked)
            {
                var selectedDate = dtpData.Value.Date;
                _history = _history.Where(b => b.CreatedAt.Date == selectedDate).ToList();
            }

            dgvHistorico.Rows.Clear();
            foreach (var b in _history)
            {
                int idx = dgvHistorico.Rows.Add(
                    b.CreatedAt.ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture),
                    DocumentoTexto(b),
                    b.StoreName,
                    b.OperationLabel,
                    b.SourceFileName,
                    b.Lines.Count.ToString(CultureInfo.InvariantCulture),
                    b.SuccessCount.ToString(CultureInfo.InvariantCulture),
                    b.FailureCount.ToString(CultureInfo.InvariantCulture));
                // The batch id stored here is what double-click and SelectHistoryBatch read back
                // as a string.
                dgvHistorico.Rows[idx].Tag = b.Id;
            }
        }

        private async void btnActualizarHistorico_Click(object sender, EventArgs e)
        {
            var client = _clientProvider();
            if (client != null)
            {
                // Disabled until the reload finishes so clicks cannot start overlapping store
                // loads.
                btnActualizarHistorico.Enabled = false;
                try
                {
                    await LoadStoresAsync(client);
                    PopulateLojaFilter();
                }
                finally
                {
                    btnActualizarHistorico.Enabled = true;
                }
            }
            // With no client this is the only step, so only the local history is reloaded.
            RefreshHistory();
        }

        private void dgvHistorico_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= dgvHistorico.Rows.Count)
                return;
            var id = dgvHistorico.Rows[e.RowIndex].Tag as string;
            // Searches _history rather than StockBatchStore, so only batches in the current
            // filtered view can be opened.
            var batch = _history.FirstOrDefault(b => b.Id == id);
            if (batch == null)
                return;

            using (var modal = new ModalDetalhesEntrada(batch))
                modal.ShowDialog(FindForm());
        }

        /// <summary>
        /// Selects the row with the given batch id and makes it current, which scrolls it into
        /// view; if filters exclude the batch, nothing changes.
        /// </summary>
        private void SelectHistoryBatch(string batchId)
        {
            foreach (DataGridViewRow row in dgvHistorico.Rows)
            {
                if (string.Equals(row.Tag as string, batchId, StringComparison.Ordinal))
                {
                    dgvHistorico.ClearSelection();
                    row.Selected = true;
                    dgvHistorico.CurrentCell = row.Cells["Data"];
                    return;
                }
            }
        }

        private void btnImportar_Click(object sender, EventArgs e)
        {
            if (_clientProvider() == null)
            {
                pnlWarning.Visible = true;
                return;
            }

            // The dialog gets the current store list, which is empty if stores have not been
            // loaded yet.
            using (var modal = new ModalImportarEntrada(_clientProvider, _stores))
            {
                modal.BusyChanged += SetBusy;
                var result = modal.ShowDialog(FindForm());
                // Unsubscribed once the dialog has closed, so the disposed dialog no longer
                // reaches this panel's handler.
                modal.BusyChanged -= SetBusy;

                if (result == DialogResult.OK && modal.CreatedBatch != null)
                {
                    // Reloads from the store and then highlights the new batch's row.
                    RefreshHistory();
                    SelectHistoryBatch(modal.CreatedBatch.Id);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Top-docked controls added later are laid out first, so the warning bar sits above the
        /// toolbar, then the gap, with the grid filling the rest.
        /// </summary>
        private void InitializeComponent()
        {
            pnlWarning = new Panel();
            lblWarning = new Label();
            pnlToolbar = new Panel();
            lblLojaCaption = new Label();
            cboLojaFiltro = new FlatComboBox();
            lblDataCaption = new Label();
            pnlDataField = new FieldPanel();
            dtpData = new DateTimePicker();
            pnlToolbarActions = new Panel();
            btnActualizarHistorico = new FlatButton();
            btnImportar = new FlatButton();
            pnlGridGapHistorico = new Panel();
            pnlGridBorderHistorico = new BorderPanel();
            dgvHistorico = new DataGridView();

            pnlWarning.SuspendLayout();
            pnlToolbar.SuspendLayout();
            pnlDataField.SuspendLayout();
            pnlToolbarActions.SuspendLayout();
            pnlGridBorderHistorico.SuspendLayout();
            ((ISupportInitialize)dgvHistorico).BeginInit();
            SuspendLayout();

            pnlWarning.BackColor = Color.FromArgb(255, 243, 205);
            pnlWarning.Dock = DockStyle.Top;
            pnlWarning.Height = 40;
            pnlWarning.Visible = false;
            pnlWarning.Controls.Add(lblWarning);
            lblWarning.AutoSize = true;
            lblWarning.Font = Theme.FontSemibold;
            lblWarning.ForeColor = Color.FromArgb(133, 100, 4);
            lblWarning.Location = new Point(12, 11);
            lblWarning.Text = "Configure a API Key do Vendus na secção Configuração antes de registar entradas.";

            pnlToolbar.Dock = DockStyle.Top;
            pnlToolbar.Height = 58;
            pnlToolbar.Controls.Add(pnlToolbarActions);
            pnlToolbar.Controls.Add(pnlDataField);
            pnlToolbar.Controls.Add(lblDataCaption);
            pnlToolbar.Controls.Add(cboLojaFiltro);
            pnlToolbar.Controls.Add(lblLojaCaption);

            lblLojaCaption.AutoSize = true;
            lblLojaCaption.Font = Theme.FontSmall;
            lblLojaCaption.ForeColor = Theme.Slate;
            lblLojaCaption.Location = new Point(0, 4);
            lblLojaCaption.Text = "Loja";

            cboLojaFiltro.DropDownStyle = ComboBoxStyle.DropDownList;
            cboLojaFiltro.Font = Theme.FontField;
            cboLojaFiltro.Size = new Size(200, 32);
            cboLojaFiltro.Location = new Point(0, 22);
            cboLojaFiltro.SelectedIndexChanged += new EventHandler(cboLojaFiltro_SelectedIndexChanged);

            lblDataCaption.AutoSize = true;
            lblDataCaption.Font = Theme.FontSmall;
            lblDataCaption.ForeColor = Theme.Slate;
            lblDataCaption.Location = new Point(216, 4);
            lblDataCaption.Text = "Data";

            pnlDataField.BorderColor = Theme.MidGray;
            pnlDataField.ClipChildBorder = true;
            pnlDataField.Size = new Size(160, 32);
            pnlDataField.Location = new Point(216, 22);
            pnlDataField.Controls.Add(dtpData);

            dtpData.Format = DateTimePickerFormat.Short;
            dtpData.ShowCheckBox = true;
            dtpData.Checked = false;
            dtpData.Font = Theme.FontField;
            dtpData.ValueChanged += new EventHandler(dtpData_ValueChanged);
            dtpData.MouseUp += new MouseEventHandler(dtpData_MouseUp);

            pnlToolbarActions.Dock = DockStyle.Right;
            pnlToolbarActions.Width = 300;
            pnlToolbarActions.Controls.Add(btnImportar);
            pnlToolbarActions.Controls.Add(btnActualizarHistorico);

            btnActualizarHistorico.FlatAppearance.BorderColor = Theme.MidGray;
            btnActualizarHistorico.FlatAppearance.BorderSize = 1;
            btnActualizarHistorico.BackColor = Color.White;
            btnActualizarHistorico.ForeColor = Theme.Slate;
            btnActualizarHistorico.Font = Theme.FontBold;
            btnActualizarHistorico.FlatAppearance.MouseOverBackColor = Theme.LightGray;
            btnActualizarHistorico.CornerRadius = 4;
            btnActualizarHistorico.Size = new Size(130, 32);
            btnActualizarHistorico.Location = new Point(0, 22);
            btnActualizarHistorico.Text = "Actualizar";
            btnActualizarHistorico.Glyph = ButtonGlyph.Refresh;
            btnActualizarHistorico.Cursor = Cursors.Hand;
            btnActualizarHistorico.TabStop = false;
            btnActualizarHistorico.Click += new EventHandler(btnActualizarHistorico_Click);

            btnImportar.BackColor = Theme.Blue;
            btnImportar.ForeColor = Color.White;
            btnImportar.Font = Theme.FontBold;
            btnImportar.FlatAppearance.MouseOverBackColor = Theme.BlueDark;
            btnImportar.CornerRadius = 4;
            btnImportar.Size = new Size(160, 32);
            btnImportar.Location = new Point(140, 22);
            btnImportar.Text = "Importar Entrada";
            btnImportar.Glyph = ButtonGlyph.Document;
            btnImportar.Cursor = Cursors.Hand;
            btnImportar.TabStop = false;
            btnImportar.Click += new EventHandler(btnImportar_Click);

            pnlGridGapHistorico.Dock = DockStyle.Top;
            pnlGridGapHistorico.Height = 16;

            pnlGridBorderHistorico.Dock = DockStyle.Fill;
            pnlGridBorderHistorico.BorderColor = Theme.MidGray;
            pnlGridBorderHistorico.Padding = new Padding(1);
            pnlGridBorderHistorico.Controls.Add(dgvHistorico);
            dgvHistorico.Dock = DockStyle.Fill;
            dgvHistorico.AllowUserToAddRows = false;
            dgvHistorico.AllowUserToDeleteRows = false;
            dgvHistorico.ReadOnly = true;
            dgvHistorico.RowHeadersVisible = false;
            dgvHistorico.BackgroundColor = Color.White;
            dgvHistorico.BorderStyle = BorderStyle.None;
            dgvHistorico.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dgvHistorico.MultiSelect = false;
            dgvHistorico.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
            dgvHistorico.ScrollBars = ScrollBars.Both;
            dgvHistorico.ColumnHeadersDefaultCellStyle.Font = Theme.FontSemibold;
            dgvHistorico.ColumnHeadersDefaultCellStyle.BackColor = Theme.LightGray;
            dgvHistorico.DefaultCellStyle.Font = Theme.FontRegular;
            dgvHistorico.RowTemplate.Height = 30;
            dgvHistorico.CellDoubleClick += new DataGridViewCellEventHandler(dgvHistorico_CellDoubleClick);

            Controls.Add(pnlGridBorderHistorico);
            Controls.Add(pnlGridGapHistorico);
            Controls.Add(pnlToolbar);
            Controls.Add(pnlWarning);

            BackColor = Color.Transparent;
            Name = "PanelStock";
            Size = new Size(1160, 680);

            pnlWarning.ResumeLayout(false);
            pnlWarning.PerformLayout();
            pnlDataField.ResumeLayout(false);
            pnlToolbarActions.ResumeLayout(false);
            pnlToolbar.ResumeLayout(false);
            pnlToolbar.PerformLayout();
            pnlGridBorderHistorico.ResumeLayout(false);
            ((ISupportInitialize)dgvHistorico).EndInit();
            ResumeLayout(false);
        }
    }
}
