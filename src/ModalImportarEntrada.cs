/*
 * Runs a two-step stock entry import. First, a chosen .xlsx or .csv file is read into rows keyed
 * by header name, matched against the Vendus product list by reference or barcode, and shown in a
 * preview grid. Confirming then sends each ready line as an "add" stock update to the store that
 * was selected when the preview was built. Next, a document number is claimed from the Lorvevex
 * server, or from a local counter if that fails, and the batch is saved locally and posted to the
 * server. _previewRows is the shared state: BuildPreviewRows creates it, ShowPreview draws it in
 * the same order, and confirmation updates it line by line.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Lorvevex.Api;
using Lorvevex.Config;
using Lorvevex.Importing;
using Lorvevex.Licensing;
using Lorvevex.Controls;
using Lorvevex.Native;
using Lorvevex.Stock;

namespace Lorvevex
{
    /// <summary>
    /// Modal dialog whose outcome the caller reads from DialogResult and CreatedBatch. CreatedBatch
    /// is set only after a confirmed import, and Cancel leaves it null.
    /// </summary>
    public class ModalImportarEntrada : Form
    {
        /// <summary>
        /// Called on each preview and on each confirmation. A null result means no API key is
        /// configured, and the action stops with a warning.
        /// </summary>
        private readonly Func<VendusApiClient> _clientProvider;
        private readonly List<VendusStore> _stores;

        private string _selectedFilePath;
        /// <summary>
        /// Null until a preview finishes, and reset to null whenever a new file is picked. Its
        /// order matches the grid rows one to one.
        /// </summary>
        private List<PreviewRow> _previewRows;
        /// <summary>
        /// The store captured when the preview was built. Confirmation uses it instead of the combo
        /// box, so changing cboLoja afterwards does not redirect the stock updates.
        /// </summary>
        private VendusStore _previewStore;

        /// <summary>
        /// Operation code sent with every stock update and stored on the batch.
        /// </summary>
        private const string OperationTypeCode = "add";
        private const string EntradaLabel = "Entrada de Stock";

        private IContainer components;
        private Panel pnlHeader;
        private Label lblLojaCaption;
        private FlatComboBox cboLoja;
        private FlatButton btnEscolherFicheiro;
        private Label lblFicheiroSelecionado;
        private OpenFileDialog openFileDialog;
        private SaveFileDialog saveExemploDialog;
        private Panel pnlGridGap;
        private BorderPanel pnlGridBorder;
        private DataGridView dgvPreview;
        private Panel pnlBottomBar;
        private Panel pnlBottomLeft;
        private LinkLabel linkBaixarExemplo;
        private Panel pnlBottomActions;
        private FlatButton btnCancelar;
        private FlatButton btnConfirmarImportacao;

        /// <summary>
        /// Raised with true when a preview load or an import starts, and with false when it ends.
        /// </summary>
        public event Action<bool> BusyChanged;
        public StockBatch CreatedBatch { get; private set; }

        /// <summary>
        /// A null store list is treated as empty, which leaves the combo box without a selection,
        /// so any preview stops with the "choose a store" warning.
        /// </summary>
        public ModalImportarEntrada(Func<VendusApiClient> clientProvider, List<VendusStore> stores)
        {
            InitializeComponent();

            _clientProvider = clientProvider;
            _stores = stores ?? new List<VendusStore>();

            SetupGrid();

            ApplyFavicon();

            foreach (VendusStore s in _stores)
            {
                cboLoja.Items.Add(s);
            }
            if (cboLoja.Items.Count > 0)
            {
                cboLoja.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Any failure to load the icon, such as a missing or malformed file, is swallowed.
        /// </summary>
        private void ApplyFavicon()
        {
            try
            {
                string iconPath = Assets.PathOf("app.ico");
                if (File.Exists(iconPath))
                {
                    Icon = new Icon(iconPath);
                }
            }
            catch
            {
                // Ícone inválido → mantém o padrão.
            }
        }

        /// <summary>
        /// Runs each time the native window handle is created, so the title bar colours are applied
        /// again if the handle is ever recreated.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            DwmTitleBar.Apply(this, Theme.Blue, Color.White);
        }

        /// <summary>
        /// Copies nothing and does nothing when no handler is attached.
        /// </summary>
        private void SetBusy(bool busy)
        {
            if (BusyChanged != null)
            {
                BusyChanged.Invoke(busy);
            }
        }

        /// <summary>
        /// Column names are used as keys later, for example "Estado" in UpdatePreviewRowStatus.
        /// ShowPreview passes its cell values positionally, so this column order must stay in step
        /// with it.
        /// </summary>
        private void SetupGrid()
        {
            dgvPreview.Columns.Clear();
            dgvPreview.Columns.Add("Linha", "#");
            dgvPreview.Columns.Add("Referencia", "Referência");
            dgvPreview.Columns.Add("Produto", "Produto");
            dgvPreview.Columns.Add("Quantidade", "Quantidade");
            dgvPreview.Columns.Add("Pvp", "PVP");
            dgvPreview.Columns.Add("Estado", "Estado");

            dgvPreview.Columns["Linha"].Width = 50;
            dgvPreview.Columns["Referencia"].Width = 130;
            dgvPreview.Columns["Produto"].Width = 280;
            dgvPreview.Columns["Quantidade"].Width = 100;
            dgvPreview.Columns["Pvp"].Width = 100;
            dgvPreview.Columns["Estado"].Width = 260;

            dgvPreview.Columns["Quantidade"].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            dgvPreview.Columns["Pvp"].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
        }

        // ----------------- Ficheiro de exemplo -----------------

        private void linkBaixarExemplo_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Cancelling the save dialog writes nothing. A write error becomes a warning instead
            // of an exception.
            if (saveExemploDialog.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }

            try
            {
                CsvWriter.WriteEntradaSample(saveExemploDialog.FileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    this,
                    "Não foi possível guardar o ficheiro de exemplo: " + ex.Message,
                    "Importar Entrada",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
        }

        // ----------------- Passo 1: escolher ficheiro -> preview -----------------

        private async void btnEscolherFicheiro_Click(object sender, EventArgs e)
        {
            // The old preview is discarded and Import is disabled before the new file is read. If
            // reading or matching fails, nothing from the previous file can still be imported.
            if (openFileDialog.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }

            _selectedFilePath = openFileDialog.FileName;
            lblFicheiroSelecionado.Text = Path.GetFileName(_selectedFilePath);
            lblFicheiroSelecionado.ForeColor = Theme.Ink;

            _previewRows = null;
            dgvPreview.Rows.Clear();
            btnConfirmarImportacao.Enabled = false;

            await RunPreviewAsync();
        }

        /// <summary>
        /// Every early return inside the try still passes through the finally block, which
        /// re-enables file choice and clears the busy state. Only the two reader exceptions and
        /// VendusApiException become warnings.
        /// </summary>
        private async Task RunPreviewAsync()
        {
            VendusApiClient client = _clientProvider();
            if (client == null)
            {
                MessageBox.Show(
                    this,
                    "Configure a API Key do Vendus na secção Configuração antes de registar entradas.",
                    "Importar Entrada",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }

            VendusStore store = cboLoja.SelectedItem as VendusStore;
            if (store == null)
            {
                MessageBox.Show(
                    this,
                    "Escolha a loja antes de importar.",
                    "Importar Entrada",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }

            btnEscolherFicheiro.Enabled = false;
            SetBusy(true);
            try
            {
                // Only a ".csv" extension, in any letter case, goes to the CSV reader. Every other
                // extension goes to the Excel reader.
                bool isCsv = string.Equals(Path.GetExtension(_selectedFilePath), ".csv", StringComparison.OrdinalIgnoreCase);

                List<Dictionary<string, string>> excelRows;
                try
                {
                    excelRows = isCsv
                        ? CsvReader.ReadFile(_selectedFilePath)
                        : ExcelReader.ReadFirstSheet(_selectedFilePath);
                }
                catch (ExcelReaderException ex)
                {
                    MessageBox.Show(this, ex.Message, "Importar Entrada", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                catch (CsvReaderException ex)
                {
                    MessageBox.Show(this, ex.Message, "Importar Entrada", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                if (excelRows.Count == 0)
                {
                    MessageBox.Show(this, "O ficheiro não tem linhas de dados a importar.", "Importar Entrada", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                List<VendusProduct> products;
                try
                {
                    // The full product list is fetched once per preview, and every file row is
                    // matched against that snapshot.
                    products = await client.GetProductsAsync(null);
                }
                catch (VendusApiException ex)
                {
                    MessageBox.Show(this, "Não foi possível obter a lista de produtos: " + ex.Message, "Importar Entrada", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // _previewStore is stored together with the rows, so the rows and the store they
                // were validated for always travel as a pair.
                _previewRows = BuildPreviewRows(excelRows, products, store);
                _previewStore = store;
                ShowPreview();
            }
            finally
            {
                btnEscolherFicheiro.Enabled = true;
                SetBusy(false);
            }
        }

        /// <summary>
        /// Candidate header spellings for each field. GetField tries them in array order and takes
        /// the first header present in the row.
        /// </summary>
        private static readonly string[] ReferenceHeaders = { "Referência", "Referencia", "Ref", "Ref.", "SKU" };
        private static readonly string[] BarcodeHeaders = { "Código de Barras", "Codigo de Barras", "Barcode", "EAN", "Cod. Barras", "Cód. Barras" };
        private static readonly string[] QuantityHeaders = { "Quantidade", "Qtd", "Qtd.", "Qty" };
        private static readonly string[] ObsHeaders = { "Observações", "Observacoes", "Observação", "Observacao", "Obs", "Nota", "Notas" };
        private static readonly string[] TitleHeaders = { "Título", "Titulo", "Descrição", "Descricao", "Produto", "Artigo" };
        private static readonly string[] LojaHeaders = { "Loja", "Lojas", "Store" };

        /// <summary>
        /// Keys are trimmed, and blank keys are skipped, so products with no reference or barcode
        /// never match. Each key keeps a list so that duplicates can be detected as ambiguous
        /// later.
        /// </summary>
        private static void AddToLookup(Dictionary<string, List<VendusProduct>> lookup, string key, VendusProduct product)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return;
            }

            key = key.Trim();
            List<VendusProduct> list;
            if (!lookup.TryGetValue(key, out list))
            {
                list = new List<VendusProduct>();
                lookup[key] = list;
            }
            list.Add(product);
        }

        /// <summary>
        /// Returns null when the row has none of the candidate headers. Callers coalesce that null
        /// to empty or treat it as missing. The lookup is exact unless the row dictionary was built
        /// with a different comparer.
        /// </summary>
        private static string GetField(Dictionary<string, string> row, string[] candidateHeaders)
        {
            foreach (string header in candidateHeaders)
            {
                string value;
                if (row.TryGetValue(header, out value))
                {
                    return value;
                }
            }
            return null;
        }

        /// <summary>
        /// Example: "3" and "1.5" parse on the first try. "2,5" fails first, then becomes "2.5" and
        /// parses as 2.5. "1,234.5" becomes "1.234.5", which fails, so the method returns false.
        /// Blank or null text returns false with a value of 0.
        /// </summary>
        private static bool TryParseQuantity(string text, out decimal value)
        {
            value = 0m;
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }

            text = text.Trim();
            // Without thousands separators, so that "2,5" reaches the retry and reads as 2.5.
            if (decimal.TryParse(text, NumberStyles.Number & ~NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value))
            {
                return true;
            }
            return decimal.TryParse(text.Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture, out value);
        }

        private List<PreviewRow> BuildPreviewRows(List<Dictionary<string, string>> excelRows, List<VendusProduct> products, VendusStore store)
        {
            // Both lookups ignore letter case, so a file reference "abc1" matches a product
            // reference "ABC1".
            var byReference = new Dictionary<string, List<VendusProduct>>(StringComparer.OrdinalIgnoreCase);
            var byBarcode = new Dictionary<string, List<VendusProduct>>(StringComparer.OrdinalIgnoreCase);
            foreach (VendusProduct product in products)
            {
                AddToLookup(byReference, product.Reference, product);
                AddToLookup(byBarcode, product.Barcode, product);
            }

            var rows = new List<PreviewRow>();
            for (int i = 0; i < excelRows.Count; i++)
            {
                Dictionary<string, string> excelRow = excelRows[i];

                // A row whose Loja value names a different store is dropped entirely and never
                // appears in the preview or the batch. A blank or missing Loja keeps the row for
                // any store.
                string loja = (GetField(excelRow, LojaHeaders) ?? string.Empty).Trim();
                if (loja.Length > 0 && !string.Equals(loja, store.Title, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                string reference = (GetField(excelRow, ReferenceHeaders) ?? string.Empty).Trim();
                string barcode = (GetField(excelRow, BarcodeHeaders) ?? string.Empty).Trim();
                string qtyText = GetField(excelRow, QuantityHeaders);
                string obsNotes = GetField(excelRow, ObsHeaders);
                string rawTitle = GetField(excelRow, TitleHeaders);

                var line = new StockBatchLine
                {
                    RowNumber = i + 2,
                    Reference = reference,
                    Barcode = barcode,
                    RawTitle = rawTitle,
                    ObsFromSheet = string.IsNullOrWhiteSpace(obsNotes) ? null : obsNotes.Trim()
                };

                var preview = new PreviewRow { Line = line };

                // The barcode is tried only when the reference found nothing. If a reference
                // matches two products, the row is ambiguous even when its barcode would be
                // unique.
                List<VendusProduct> matches = null;
                if (reference.Length > 0)
                {
                    byReference.TryGetValue(reference, out matches);
                }
                if ((matches == null || matches.Count == 0) && barcode.Length > 0)
                {
                    byBarcode.TryGetValue(barcode, out matches);
                }

                if (reference.Length == 0 && barcode.Length == 0)
                {
                    preview.StatusText = "Sem referência nem código de barras";
                }
                else if (matches == null || matches.Count == 0)
                {
                    preview.StatusText = "Produto não encontrado";
                }
                else if (matches.Count > 1)
                {
                    preview.StatusText = "Referência ambígua (vários produtos)";
                }
                else
                {
                    // Only this branch sets ProductId, so every row marked ready has a product id.
                    // Confirmation depends on that when it reads ProductId.Value.
                    VendusProduct product = matches[0];
                    line.ProductTitle = product.Title;
                    line.Cost = product.GrossPrice;
                    preview.ProductId = product.Id;

                    decimal qty;
                    // Negative and unparseable quantities share one message, while exactly zero
                    // gets its own. Quantity stays 0 on every rejected row.
                    if (!TryParseQuantity(qtyText, out qty) || qty < 0)
                    {
                        preview.StatusText = "Quantidade inválida";
                    }
                    else if (qty == 0)
                    {
                        preview.StatusText = "Quantidade tem de ser maior que zero";
                    }
                    else
                    {
                        line.Quantity = qty;
                        preview.ReadyToSend = true;
                        preview.StatusText = "Pronto a importar";
                    }
                }

                // Rejected rows remain in the list and are stored in the batch with their status
                // as the result, but confirmation never sends them.
                if (!preview.ReadyToSend)
                {
                    line.Success = false;
                    line.ResultMessage = preview.StatusText; // registado como falha imediata na cápsula
                }

                rows.Add(preview);
            }

            return rows;
        }

        /// <summary>
        /// Grid rows are added in _previewRows order, so a row's list index is also its grid index,
        /// which UpdatePreviewRowStatus relies on. The reference cell falls back to the barcode
        /// when the reference is empty. Numbers use "0.##", so 3 shows as "3", 2.5 as "2.5" and
        /// 1.256 as "1.26". Import is enabled only when at least one row is ready.
        /// </summary>
        private void ShowPreview()
        {
            dgvPreview.Rows.Clear();
            foreach (PreviewRow row in _previewRows)
            {
                int idx = dgvPreview.Rows.Add(
                    row.Line.RowNumber.ToString(CultureInfo.InvariantCulture),
                    string.IsNullOrEmpty(row.Line.Reference) ? row.Line.Barcode : row.Line.Reference,
                    row.Line.DisplayTitle,
                    row.Line.Quantity.ToString("0.##", CultureInfo.InvariantCulture),
                    row.Line.Cost.HasValue ? row.Line.Cost.Value.ToString("0.##", CultureInfo.InvariantCulture) : "—",
                    row.StatusText);

                dgvPreview.Rows[idx].DefaultCellStyle.ForeColor = row.ReadyToSend ? Theme.Ink : Theme.Danger;
            }

            int readyCount = _previewRows.Count(r => r.ReadyToSend);
            btnConfirmarImportacao.Enabled = readyCount > 0;
        }

        // ----------------- Passo 2: registar entrada -----------------

        private void UpdatePreviewRowStatus(PreviewRow row)
        {
            // Relies on the grid having been filled from _previewRows in the same order. A row
            // missing from the list, or an index beyond the grid, is ignored.
            int index = _previewRows.IndexOf(row);
            if (index < 0 || index >= dgvPreview.Rows.Count)
            {
                return;
            }

            // A successful line with a known new stock of 12 reads "Importado — novo stock: 12". A
            // failed line shows "Falhou: " followed by its message.
            string text = row.Line.Success
                ? "Importado" + (row.Line.NewStock.HasValue ? " — novo stock: " + row.Line.NewStock.Value.ToString("0.##", CultureInfo.InvariantCulture) : "")
                : "Falhou: " + row.Line.ResultMessage;

            dgvPreview.Rows[index].Cells["Estado"].Value = text;
            dgvPreview.Rows[index].DefaultCellStyle.ForeColor = row.Line.Success ? Theme.Success : Theme.Danger;
        }

        /// <summary>
        /// Ready rows are sent one at a time, and each request completes before the next starts. A
        /// VendusApiException fails only that line, and the loop carries on. The grid row is
        /// updated right after each attempt, so progress appears as the loop advances.
        /// </summary>
        private async void btnConfirmarImportacao_Click(object sender, EventArgs e)
        {
            VendusApiClient client = _clientProvider();
            if (client == null)
            {
                MessageBox.Show(
                    this,
                    "Configure a API Key do Vendus na secção Configuração antes de registar entradas.",
                    "Importar Entrada",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }

            // No button is re-enabled, because the method always ends by closing the dialog. File
            // choice is closed too, so a new preview cannot clear the rows being sent.
            btnConfirmarImportacao.Enabled = false;
            btnCancelar.Enabled = false;
            btnEscolherFicheiro.Enabled = false;
            SetBusy(true);

            // Shared note for every update in this import: the file name plus the local time,
            // formatted day/month/year and hour:minute. A row with its own sheet note has it
            // appended after a dash.
            string batchObs = string.Format(
                CultureInfo.InvariantCulture,
                "Importação: {0} — {1:dd/MM/yyyy HH:mm}",
                Path.GetFileName(_selectedFilePath),
                DateTime.Now);

            foreach (PreviewRow row in _previewRows)
            {
                if (!row.ReadyToSend)
                {
                    continue;
                }

                string obs = string.IsNullOrWhiteSpace(row.Line.ObsFromSheet) ? batchObs : batchObs + " — " + row.Line.ObsFromSheet;

                try
                {
                    VendusStockUpdateResult result = await client.UpdateStockAsync(
                        row.ProductId.Value,
                        _previewStore.Id,
                        row.Line.Quantity,
                        OperationTypeCode,
                        obs);

                    row.Line.Success = true;
                    row.Line.ResultMessage = string.Empty;
                    if (result != null)
                    {
                        // The stock reported for the chosen store is preferred. If the response
                        // lists no entry for that store, the overall total is used. A null result
                        // leaves NewStock unset, and the status then omits the stock figure.
                        VendusProductStock storeStock = result.Stores.FirstOrDefault(s => s.StoreId == _previewStore.Id);
                        row.Line.NewStock = storeStock != null ? storeStock.Quantity : result.Total;
                    }
                }
                catch (VendusApiException ex)
                {
                    row.Line.Success = false;
                    row.Line.ResultMessage = ex.Message;
                }

                UpdatePreviewRowStatus(row);
            }

            // The document number is claimed from the Lorvevex server. If that call fails, a local
            // counter for the store and current year is used instead, and the final message warns
            // about it.
            int documentNumber;
            string documentLabel;
            // Starts as the current local year. A successful server claim replaces it with the
            // year the server returns, and the local counter uses this value.
            int documentYear = DateTime.Now.Year;
            bool numeroSincronizado;
            try
            {
                ClaimNumeroResult claim = await new LorvevexApiClient(Sessao.Token).ClaimNumeroAsync(_previewStore.Id, _previewStore.Title).ConfigureAwait(true);
                documentLabel = claim.DocumentLabel;
                documentNumber = claim.DocumentNumber;
                documentYear = claim.DocumentYear;
                numeroSincronizado = true;
            }
            catch (LorvevexApiException)
            {
                documentNumber = StoreSettingsStore.ClaimNextDocumentNumber(_previewStore.Id, _previewStore.Title, documentYear, out documentLabel);
                numeroSincronizado = false;
            }

            // The batch keeps every previewed line, both the sent ones and those rejected in the
            // preview, each carrying its own success flag and message.
            var batch = new StockBatch
            {
                Id = Guid.NewGuid().ToString("N"),
                CreatedAt = DateTime.Now,
                StoreId = _previewStore.Id,
                StoreName = _previewStore.Title,
                SourceFileName = Path.GetFileName(_selectedFilePath),
                OperationLabel = EntradaLabel,
                OperationType = OperationTypeCode,
                DocumentLabel = documentLabel,
                DocumentNumber = documentNumber,
                DocumentYear = documentYear,
                Lines = _previewRows.Select(r => r.Line).ToList()
            };

            // A local save failure only warns. The Vendus updates have already been made and are
            // not undone, and the server post below still runs.
            try
            {
                StockBatchStore.Add(batch);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    this,
                    "A importação foi enviada à Vendus, mas não foi possível gravar a cápsula localmente: " + ex.Message,
                    "Importar Entrada",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }

            // Reporting to the Lorvevex server is attempted after the local save. A
            // LorvevexApiException is turned into a warning rather than aborting.
            bool entradaSincronizada = true;
            try
            {
                await new LorvevexApiClient(Sessao.Token).PostEntradaAsync(batch).ConfigureAwait(true);
            }
            catch (LorvevexApiException)
            {
                entradaSincronizada = false;
            }

            // Busy is cleared here, before the summary box, since nothing is re-enabled and the
            // dialog closes afterwards.
            SetBusy(false);

            CreatedBatch = batch;

            // The counts come from the batch, so preview rejections count as failures alongside
            // the failed API calls.
            string message = string.Format(
                CultureInfo.InvariantCulture,
                "Importação concluída: {0} com sucesso, {1} com falha.",
                batch.SuccessCount,
                batch.FailureCount);

            if (!numeroSincronizado || !entradaSincronizada)
            {
                message += Environment.NewLine + Environment.NewLine +
                           "Aviso: não foi possível sincronizar com o servidor Lorvevex neste momento (verifique a ligação à internet). Os dados foram gravados e enviados à Vendus normalmente.";
            }

            // The icon is a warning whenever any line failed or either server call fell back;
            // otherwise it is informational.
            MessageBox.Show(
                this,
                message,
                "Importar Entrada",
                MessageBoxButtons.OK,
                batch.FailureCount > 0 || !numeroSincronizado || !entradaSincronizada ? MessageBoxIcon.Warning : MessageBoxIcon.Information);

            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Leaves CreatedBatch null, so the caller sees no batch for a cancelled dialog.
        /// </summary>
        private void btnCancelar_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Disposes the designer container, then defers to the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. The header, the gap panel and the bottom bar are docked to the edges,
        /// and the grid border fills the remaining space. Controls added later to the form take
        /// docking priority, which is why pnlHeader, added last, sits above pnlGridGap. Import
        /// starts disabled until a preview has at least one ready row.
        /// </summary>
        private void InitializeComponent()
        {
            pnlHeader = new Panel();
            lblLojaCaption = new Label();
            cboLoja = new FlatComboBox();
            btnEscolherFicheiro = new FlatButton();
            lblFicheiroSelecionado = new Label();
            openFileDialog = new OpenFileDialog();
            saveExemploDialog = new SaveFileDialog();
            pnlGridGap = new Panel();
            pnlGridBorder = new BorderPanel();
            dgvPreview = new DataGridView();
            pnlBottomBar = new Panel();
            pnlBottomLeft = new Panel();
            linkBaixarExemplo = new LinkLabel();
            pnlBottomActions = new Panel();
            btnCancelar = new FlatButton();
            btnConfirmarImportacao = new FlatButton();
            pnlHeader.SuspendLayout();
            pnlGridBorder.SuspendLayout();
            ((ISupportInitialize)dgvPreview).BeginInit();
            pnlBottomBar.SuspendLayout();
            pnlBottomLeft.SuspendLayout();
            pnlBottomActions.SuspendLayout();
            SuspendLayout();

            // pnlHeader
            pnlHeader.BackColor = Color.White;
            pnlHeader.Dock = DockStyle.Top;
            pnlHeader.Height = 76;
            pnlHeader.Controls.Add(lblFicheiroSelecionado);
            pnlHeader.Controls.Add(btnEscolherFicheiro);
            pnlHeader.Controls.Add(cboLoja);
            pnlHeader.Controls.Add(lblLojaCaption);

            // lblLojaCaption
            lblLojaCaption.AutoSize = true;
            lblLojaCaption.Font = Theme.FontSmall;
            lblLojaCaption.ForeColor = Theme.Slate;
            lblLojaCaption.Location = new Point(24, 14);
            lblLojaCaption.Text = "Loja";

            // cboLoja
            cboLoja.DropDownStyle = ComboBoxStyle.DropDownList;
            cboLoja.Font = Theme.FontField;
            cboLoja.Size = new Size(200, 32);
            cboLoja.Location = new Point(24, 34);

            // btnEscolherFicheiro
            btnEscolherFicheiro.FlatAppearance.BorderColor = Theme.Blue;
            btnEscolherFicheiro.FlatAppearance.BorderSize = 1;
            btnEscolherFicheiro.BackColor = Color.White;
            btnEscolherFicheiro.ForeColor = Theme.Blue;
            btnEscolherFicheiro.Font = Theme.FontBold;
            btnEscolherFicheiro.FlatAppearance.MouseOverBackColor = Theme.BlueLight;
            btnEscolherFicheiro.CornerRadius = 4;
            btnEscolherFicheiro.Size = new Size(170, 32);
            btnEscolherFicheiro.Location = new Point(240, 34);
            btnEscolherFicheiro.Text = "Escolher Ficheiro...";
            btnEscolherFicheiro.Glyph = ButtonGlyph.Document;
            btnEscolherFicheiro.Cursor = Cursors.Hand;
            btnEscolherFicheiro.TabStop = false;
            btnEscolherFicheiro.Click += new EventHandler(btnEscolherFicheiro_Click);

            // lblFicheiroSelecionado
            lblFicheiroSelecionado.AutoSize = false;
            lblFicheiroSelecionado.AutoEllipsis = true;
            lblFicheiroSelecionado.TextAlign = ContentAlignment.MiddleLeft;
            lblFicheiroSelecionado.Font = Theme.FontField;
            lblFicheiroSelecionado.ForeColor = Theme.MidGray;
            lblFicheiroSelecionado.Size = new Size(220, 32);
            lblFicheiroSelecionado.Location = new Point(426, 34);
            lblFicheiroSelecionado.Text = "Nenhum ficheiro seleccionado";

            // openFileDialog
            openFileDialog.Filter = "Ficheiros suportados (*.xlsx;*.csv)|*.xlsx;*.csv|Ficheiro Excel (*.xlsx)|*.xlsx|Ficheiro CSV (*.csv)|*.csv";
            openFileDialog.Title = "Escolher ficheiro de importação de entrada";

            // saveExemploDialog
            saveExemploDialog.Filter = "Ficheiro CSV (*.csv)|*.csv";
            saveExemploDialog.Title = "Guardar ficheiro de exemplo";
            saveExemploDialog.FileName = "exemplo_entrada.csv";

            // pnlGridGap
            pnlGridGap.Dock = DockStyle.Top;
            pnlGridGap.Height = 16;

            // pnlGridBorder
            pnlGridBorder.Dock = DockStyle.Fill;
            pnlGridBorder.BorderColor = Theme.MidGray;
            pnlGridBorder.Padding = new Padding(1);
            pnlGridBorder.Controls.Add(dgvPreview);

            // dgvPreview
            dgvPreview.Dock = DockStyle.Fill;
            dgvPreview.AllowUserToAddRows = false;
            dgvPreview.AllowUserToDeleteRows = false;
            dgvPreview.ReadOnly = true;
            dgvPreview.RowHeadersVisible = false;
            dgvPreview.BackgroundColor = Color.White;
            dgvPreview.BorderStyle = BorderStyle.None;
            dgvPreview.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dgvPreview.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
            dgvPreview.ScrollBars = ScrollBars.Both;
            dgvPreview.ColumnHeadersDefaultCellStyle.Font = Theme.FontSemibold;
            dgvPreview.ColumnHeadersDefaultCellStyle.BackColor = Theme.LightGray;
            dgvPreview.DefaultCellStyle.Font = Theme.FontRegular;
            dgvPreview.RowTemplate.Height = 30;

            // pnlBottomBar
            pnlBottomBar.BackColor = Color.White;
            pnlBottomBar.Dock = DockStyle.Bottom;
            pnlBottomBar.Height = 64;
            pnlBottomBar.Padding = new Padding(24, 10, 24, 10);
            pnlBottomBar.Controls.Add(pnlBottomLeft);
            pnlBottomBar.Controls.Add(pnlBottomActions);

            // pnlBottomLeft
            pnlBottomLeft.Dock = DockStyle.Fill;
            pnlBottomLeft.BackColor = Color.White;
            pnlBottomLeft.Controls.Add(linkBaixarExemplo);

            // linkBaixarExemplo
            linkBaixarExemplo.AutoSize = true;
            linkBaixarExemplo.Font = Theme.FontSmall;
            linkBaixarExemplo.LinkColor = Theme.Blue;
            linkBaixarExemplo.Location = new Point(0, 14);
            linkBaixarExemplo.Text = "Baixar Ficheiro Exemplo";
            linkBaixarExemplo.LinkClicked += new LinkLabelLinkClickedEventHandler(linkBaixarExemplo_LinkClicked);

            // pnlBottomActions
            pnlBottomActions.Dock = DockStyle.Right;
            pnlBottomActions.Width = 340;
            pnlBottomActions.Controls.Add(btnCancelar);
            pnlBottomActions.Controls.Add(btnConfirmarImportacao);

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
            btnCancelar.Click += new EventHandler(btnCancelar_Click);

            // btnConfirmarImportacao
            btnConfirmarImportacao.BackColor = Theme.Blue;
            btnConfirmarImportacao.ForeColor = Color.White;
            btnConfirmarImportacao.Font = Theme.FontBold;
            btnConfirmarImportacao.FlatAppearance.MouseOverBackColor = Theme.BlueDark;
            btnConfirmarImportacao.CornerRadius = 4;
            btnConfirmarImportacao.Size = new Size(200, 32);
            btnConfirmarImportacao.Location = new Point(130, 0);
            btnConfirmarImportacao.Text = "Importar";
            btnConfirmarImportacao.Cursor = Cursors.Hand;
            btnConfirmarImportacao.Enabled = false;
            btnConfirmarImportacao.TabStop = false;
            btnConfirmarImportacao.Click += new EventHandler(btnConfirmarImportacao_Click);

            // ModalImportarEntrada
            Controls.Add(pnlGridBorder);
            Controls.Add(pnlBottomBar);
            Controls.Add(pnlGridGap);
            Controls.Add(pnlHeader);
            BackColor = Theme.LightGray;
            ClientSize = new Size(860, 600);
            MinimumSize = new Size(860, 600);
            FormBorderStyle = FormBorderStyle.Sizable;
            MaximizeBox = true;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Name = "ModalImportarEntrada";
            Text = "Importar Entrada";

            pnlHeader.ResumeLayout(false);
            pnlHeader.PerformLayout();
            pnlGridBorder.ResumeLayout(false);
            ((ISupportInitialize)dgvPreview).EndInit();
            pnlBottomBar.ResumeLayout(false);
            pnlBottomLeft.ResumeLayout(false);
            pnlBottomLeft.PerformLayout();
            pnlBottomActions.ResumeLayout(false);
            ResumeLayout(false);
        }

        /// <summary>
        /// One preview line paired with its matching state. Line is what gets stored in the batch,
        /// and the other fields drive only this dialog.
        /// </summary>
        private class PreviewRow
        {
            public StockBatchLine Line;
            /// <summary>
            /// Null unless exactly one product matched the row.
            /// </summary>
            public int? ProductId;
            /// <summary>
            /// True only when one product matched and the quantity parsed above zero. Confirmation
            /// sends only these rows.
            /// </summary>
            public bool ReadyToSend;
            /// <summary>
            /// The preview status text. It also becomes the line's result message when the row is
            /// not ready.
            /// </summary>
            public string StatusText;
        }
    }
}
