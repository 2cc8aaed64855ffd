/*
 * Builds a three-tab settings panel. The Loja tab lists stores, each with its own contact,
 * address, fiscal id and logo, plus one document label. The Migração tab moves the entry history
 * between devices as files and pushes it to or pulls it from the server. The API tab edits, tests
 * and saves the key and base URL. Tab buttons call SetActiveTab, which switches between content
 * panels stacked at one spot and loads the store list the first time Loja is shown. Saved values
 * go to the shared AppSettings or to StoreSettingsStore. Network calls are awaited on the UI
 * thread, with their buttons disabled and BusyChanged raised around them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Lorvevex.Api;
using Lorvevex.Config;
using Lorvevex.Controls;
using Lorvevex.Licensing;
using Lorvevex.Stock;

namespace Lorvevex.Panels
{
    public class PanelConfiguracao : UserControl
    {
        /// <summary>
        /// The owner's settings object. This panel writes ApiKey, BaseUrl and DocumentLabel into it
        /// and calls Save, so any other holder of the same instance sees the new values.
        /// </summary>
        private readonly AppSettings _settings;
        /// <summary>
        /// Called on every Loja load to get the current API client. A null result makes the tab use
        /// locally saved stores and shows the API-key warning.
        /// </summary>
        private readonly Func<VendusApiClient> _clientProvider;
        /// <summary>
        /// Set at the start of the first Loja load so later tab switches do not fetch again.
        /// Actualizar, the API Guardar and a config import that adds stores reload on purpose. The
        /// flag stays true even when that first fetch fails.
        /// </summary>
        private bool _empresaLoaded;
        /// <summary>
        /// Height of one store row. The divider sits on its last pixel (y 105), and with the 4 px
        /// gap rows are stacked 110 px apart.
        /// </summary>
        private const int EmpresaRowHeight = 106;

        private IContainer components;
        private FlatButton btnTabEmpresa;
        private FlatButton btnTabMigracao;
        private FlatButton btnTabApi;
        private BorderPanel pnlCard;
        private Label lblApiKeyCaption;
        private FieldPanel pnlApiKeyField;
        private TextBox txtApiKey;
        private FlatButton btnMostrar;
        private Label lblBaseUrlCaption;
        private FieldPanel pnlBaseUrlField;
        private TextBox txtBaseUrl;
        private FlatButton btnTestar;
        private FlatButton btnGuardar;
        private Label lblResult;
        private Label lblCompanyInfo;
        private Label lblSecurityHint;
        private BorderPanel pnlMigracao;
        private BorderPanel pnlHistBox;
        private Label lblHistCaption;
        private FlatButton btnHistExportar;
        private FlatButton btnHistImportar;
        private Label lblHistStatus;
        private BorderPanel pnlSyncBox;
        private Label lblSyncCaption;
        private FlatButton btnActualizarDados;
        private FlatButton btnBackupCriar;
        private FlatButton btnBackupRestaurar;
        private Label lblSyncStatus;
        private BorderPanel pnlEmpresa;
        private Label lblEmpresaWarning;
        private Label lblEmpresaEmpty;
        private FlatButton btnEmpresaActualizar;
        private FlatButton btnEmpresaExportar;
        private FlatButton btnEmpresaImportar;
        private Label lblEmpresaSyncStatus;
        /// <summary>
        /// Holds the generated store rows. Its children are thrown away and rebuilt on every Loja
        /// load.
        /// </summary>
        private Panel pnlEmpresaList;
        private Panel pnlDocBg;
        private Label lblDocLabelCaption;
        private FieldPanel pnlDocLabelField;
        private TextBox txtDocLabel;
        private FlatButton btnDocGuardar;
        private Label lblDocStatus;

        /// <summary>Fires after the user saves the configuration.</summary>
        public event EventHandler SettingsSaved;

        /// <summary>Fires with true/false whether the last connection test succeeded.</summary>
        public event Action<bool> ConnectionStateChanged;

        /// <summary>Fires with true/false when this panel starts/finishes a busy operation.</summary>
        public event Action<bool> BusyChanged;

        /// <summary>
        /// InitializeComponent must run first because the text boxes filled below are created
        /// there. The final SetActiveTab opens the Loja tab, which calls the client provider at
        /// once and may start a store fetch, so the provider must already work while the panel is
        /// being built.
        /// </summary>
        public PanelConfiguracao(AppSettings settings, Func<VendusApiClient> clientProvider)
        {
            InitializeComponent();

            _settings = settings;
            _clientProvider = clientProvider;

            txtApiKey.Text = _settings.ApiKey;
            // A blank saved URL shows the default in the box, so the user sees the value that will
            // take effect and saves it with Guardar.
            txtBaseUrl.Text = string.IsNullOrWhiteSpace(_settings.BaseUrl)
                ? AppSettings.DefaultBaseUrl
                : _settings.BaseUrl;
            // "Entrada" is the same fallback that btnDocGuardar_Click stores for a blank label.
            txtDocLabel.Text = string.IsNullOrWhiteSpace(_settings.DocumentLabel) ? "Entrada" : _settings.DocumentLabel;

            SetActiveTab(ConfigTab.Empresa);
        }

        private void btnTabEmpresa_Click(object sender, EventArgs e) => SetActiveTab(ConfigTab.Empresa);
        private void btnTabMigracao_Click(object sender, EventArgs e) => SetActiveTab(ConfigTab.Migracao);
        private void btnTabApi_Click(object sender, EventArgs e) => SetActiveTab(ConfigTab.Api);

        /// <summary>
        /// The three content panels share one location, so visibility alone decides which one is
        /// seen. Only the first activation of the Loja tab starts a load.
        /// </summary>
        private void SetActiveTab(ConfigTab tab)
        {
            pnlEmpresa.Visible = tab == ConfigTab.Empresa;
            pnlMigracao.Visible = tab == ConfigTab.Migracao;
            pnlCard.Visible = tab == ConfigTab.Api;

            StyleTabButton(btnTabEmpresa, tab == ConfigTab.Empresa);
            StyleTabButton(btnTabMigracao, tab == ConfigTab.Migracao);
            StyleTabButton(btnTabApi, tab == ConfigTab.Api);

            if (tab == ConfigTab.Empresa && !_empresaLoaded)
                LoadEmpresaTab();
        }

        /// <summary>
        /// An active tab gets a blue fill with white text and an inactive one white with slate
        /// text. The hover colour and border follow the same split, and the border width is reset
        /// to 1 each time.
        /// </summary>
        private static void StyleTabButton(FlatButton button, bool active)
        {
            button.BackColor = active ? Theme.Blue : Color.White;
            button.ForeColor = active ? Color.White : Theme.Slate;
            button.FlatAppearance.BorderColor = active ? Theme.Blue : Theme.MidGray;
            button.FlatAppearance.BorderSize = 1;
            button.FlatAppearance.MouseOverBackColor = active ? Theme.BlueDark : Theme.LightGray;
        }

        /// <summary>
        /// The current mask flag decides the new state. A masked key (true) is unmasked and the
        /// button reads "Ocultar"; a visible key is masked again and the button reads "Mostrar".
        /// </summary>
        private void btnMostrar_Click(object sender, EventArgs e)
        {
            bool show = txtApiKey.UseSystemPasswordChar;
            txtApiKey.UseSystemPasswordChar = !show;
            btnMostrar.Text = show ? "Ocultar" : "Mostrar";
        }

        private async void btnTestar_Click(object sender, EventArgs e)
        {
            // Tests what is typed, not what is saved, so a key can be checked before Guardar.
            await TestAsync(txtApiKey.Text.Trim(), CurrentBaseUrl());
        }

        /// <summary>
        /// Blank or whitespace-only text means the default URL; anything else is used with
        /// surrounding spaces trimmed.
        /// </summary>
        private string CurrentBaseUrl()
        {
            return string.IsNullOrWhiteSpace(txtBaseUrl.Text)
                ? AppSettings.DefaultBaseUrl
                : txtBaseUrl.Text.Trim();
        }

        /// <summary>
        /// Builds a throwaway VendusApiClient from the given key and URL instead of using the
        /// provider, so unsaved values can be tried. An empty key reports failure with no network
        /// call. Otherwise both buttons are disabled and BusyChanged(true) is raised; the finally
        /// block undoes both on every path. ConnectionStateChanged(true) fires as soon as
        /// TestConnectionAsync returns, before the account lookup.
        /// </summary>
        private async Task TestAsync(string apiKey, string baseUrl)
        {
            if (string.IsNullOrWhiteSpace(apiKey))
            {
                ShowResult(false, "Introduza uma API Key antes de testar a ligação.");
                SetConnectionState(false);
                return;
            }

            btnTestar.Enabled = false;
            btnGuardar.Enabled = false;
            BusyChanged?.Invoke(true);
            ShowResult(true, "A testar ligação...", Theme.Slate);
            // Clears company details from an earlier test so old data never sits next to a new
            // result.
            lblCompanyInfo.Text = "";

            try
            {
                var client = new VendusApiClient(apiKey, baseUrl);
                await client.TestConnectionAsync();

                ShowResult(true, "Ligação estabelecida com sucesso.", Theme.Success);
                SetConnectionState(true);

                // The account lookup only adds detail. A VendusApiException here just blanks the
                // company line and leaves the test shown as successful.
                try
                {
                    VendusAccount account = await client.GetAccountAsync();
                    if (account != null)
                    {
                        // A null account leaves the line empty; otherwise company, fiscal id and
                        // city are shown on one line.
                        lblCompanyInfo.Text = $"Empresa: {account.Company}    NIF/NUIT: {account.FiscalId}    Cidade: {account.City}";
                    }
                }
                catch (VendusApiException)
                {
                    // Optional extra info — ignore if it fails.
                    lblCompanyInfo.Text = "";
                }
            }
            catch (VendusApiException ex)
            {
                // API failures show the client's own message; any other exception gets the "Erro
                // inesperado" prefix below.
                ShowResult(false, ex.Message);
                SetConnectionState(false);
            }
            catch (Exception ex)
            {
                ShowResult(false, "Erro inesperado: " + ex.Message);
                SetConnectionState(false);
            }
            finally
            {
                btnTestar.Enabled = true;
                btnGuardar.Enabled = true;
                BusyChanged?.Invoke(false);
            }
        }

        /// <summary>
        /// Checks the key, saves, notifies and then tests again, in that order. The settings stay
        /// written even if the following test fails, and the test uses exactly the values just
        /// saved.
        /// </summary>
        private async void btnGuardar_Click(object sender, EventArgs e)
        {
            string apiKey = txtApiKey.Text.Trim();
            string baseUrl = CurrentBaseUrl();

            if (string.IsNullOrWhiteSpace(apiKey))
            {
                ShowResult(false, "Introduza uma API Key antes de guardar.");
                return;
            }

            try
            {
                _settings.ApiKey = apiKey;
                _settings.BaseUrl = baseUrl;
                // A failed Save returns before SettingsSaved and before any test, so listeners
                // never hear of settings that were not written.
                _settings.Save();
            }
            catch (Exception ex)
            {
                ShowResult(false, "Não foi possível guardar a configuração: " + ex.Message);
                return;
            }

            SettingsSaved?.Invoke(this, EventArgs.Empty);

            await TestAsync(apiKey, baseUrl);

            if (pnlEmpresa.Visible)
                await LoadEmpresaTabAsync();
        }

        private void SetConnectionState(bool online)
        {
            ConnectionStateChanged?.Invoke(online);
        }

        /// <summary>
        /// Picks the success colour for ok and the danger colour otherwise. The three-argument
        /// overload lets callers pass another colour, such as slate for the "testing" message.
        /// </summary>
        private void ShowResult(bool ok, string message)
        {
            ShowResult(ok, message, ok ? Theme.Success : Theme.Danger);
        }

        private void ShowResult(bool ok, string message, Color color)
        {
            lblResult.ForeColor = color;
            lblResult.Text = message;
        }

        // ---------------------------------------------------------------
        //  EMPRESA tab
        // ---------------------------------------------------------------

        private async void btnEmpresaActualizar_Click(object sender, EventArgs e)
        {
            await LoadEmpresaTabAsync();
        }

        /// <summary>
        /// Fire-and-forget wrapper for SetActiveTab, which cannot await.
        /// </summary>
        private async void LoadEmpresaTab()
        {
            await LoadEmpresaTabAsync();
        }

        /// <summary>
        /// Without a client, rows come from StoreSettingsStore.LoadAll, and a store with no name is
        /// titled by its id: StoreId 7 becomes "Loja 7". With a client, stores come from the API,
        /// and a VendusApiException gives an empty list, so the "no stores" label shows instead of
        /// an error. Either way BuildEmpresaRows replaces all rows.
        /// </summary>
        private async Task LoadEmpresaTabAsync()
        {
            // Set before any await, so a tab switch during the fetch does not start a second load.
            _empresaLoaded = true;

            VendusApiClient client = _clientProvider();
            lblEmpresaWarning.Visible = client == null;

            List<VendusStore> stores;
            if (client == null)
            {
                stores = StoreSettingsStore.LoadAll()
                    .Select(s => new VendusStore
                    {
                        Id = s.StoreId,
                        Title = string.IsNullOrWhiteSpace(s.StoreName) ? "Loja " + s.StoreId : s.StoreName,
                    })
                    .ToList();
            }
            else
            {
                // Only the Actualizar button is disabled during the fetch; the export and import
                // buttons stay usable.
                btnEmpresaActualizar.Enabled = false;
                BusyChanged?.Invoke(true);
                try
                {
                    // Only VendusApiException is handled here. Other exceptions leave the method
                    // once the finally block has re-enabled the button, and the rows are then not
                    // rebuilt.
                    stores = await client.GetStoresAsync();
                }
                catch (VendusApiException)
                {
                    stores = new List<VendusStore>();
                }
                finally
                {
                    btnEmpresaActualizar.Enabled = true;
                    BusyChanged?.Invoke(false);
                }
            }

            BuildEmpresaRows(stores);
        }

        /// <summary>
        /// Sorts stores by title, ignoring case, and places each row at the previous y plus the row
        /// height plus 4. With a height of 106, rows land at 0, 110 and 220. GetOrCreate supplies
        /// each store's saved document settings before its row is built.
        /// </summary>
        private void BuildEmpresaRows(List<VendusStore> stores)
        {
            // SuspendLayout stops the list from laying itself out after every removal and add;
            // ResumeLayout below lays it out once.
            pnlEmpresaList.SuspendLayout();

            // Controls.Clear only detaches the rows, so the rows and their logo images are disposed
            // too, releasing their window and GDI handles on every rebuild.
            List<Control> oldRows = pnlEmpresaList.Controls.Cast<Control>().ToList();
            // Logo images are disposed while the rows are still attached. The copy taken above is
            // needed because Clear empties the collection that the later Dispose loop walks.
            foreach (Control existing in pnlEmpresaList.Controls)
            {
                PictureBox pic = existing.Controls.OfType<PictureBox>().FirstOrDefault();
                if (pic != null && pic.Image != null)
                    pic.Image.Dispose();
            }
            pnlEmpresaList.Controls.Clear();
            oldRows.ForEach(row => row.Dispose());

            int y = 0;
            foreach (VendusStore store in stores.OrderBy(s => s.Title, StringComparer.OrdinalIgnoreCase))
            {
                StoreDocumentSettings settings = StoreSettingsStore.GetOrCreate(store.Id, store.Title);
                Panel row = BuildEmpresaRow(store, settings);
                row.Location = new Point(0, y);
                pnlEmpresaList.Controls.Add(row);
                y += row.Height + 4;
            }

            pnlEmpresaList.ResumeLayout();

            // lblEmpresaEmpty sits where the list is, so it shows only when no rows were added.
            lblEmpresaEmpty.Visible = stores.Count == 0;
        }

        /// <summary>
        /// Builds one 680×106 row at fixed positions: logo preview on the left, store name and logo
        /// button, three editable fields, and a Save button with its own status label. The handlers
        /// capture this store and this row's controls, so each row saves only its own store.
        /// </summary>
        private Panel BuildEmpresaRow(VendusStore store, StoreDocumentSettings settings)
        {
            const int rowHeight = EmpresaRowHeight;

            var row = new Panel
            {
                Size = new Size(680, rowHeight),
                BackColor = Color.White,
            };

            // Divider
            var divider = new Panel
            {
                BackColor = Theme.LightGray,
                Location = new Point(0, rowHeight - 1),
                Size = new Size(row.Width, 1),
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
            };

            // Logo preview
            var picLogo = new PictureBox
            {
                Location = new Point(0, 14),
                Size = new Size(44, 44),
                BorderStyle = BorderStyle.FixedSingle,
                SizeMode = PictureBoxSizeMode.Zoom,
                BackColor = Theme.LightGray,
            };

            // A null result leaves the grey empty preview.
            Image logoImg = StoreSettingsStore.LoadLogoFile(settings.LogoFileName);
            if (logoImg != null)
                picLogo.Image = logoImg;

            // Store name label
            var lblName = new Label
            {
                AutoSize = true,
                Font = Theme.FontSemibold,
                ForeColor = Theme.Ink,
                Location = new Point(56, 6),
                Text = store.Title,
            };

            // Choose logo button
            var btnChooseLogo = new FlatButton
            {
                Size = new Size(130, 28),
                Location = new Point(56, 30),
                Text = "Escolher Logótipo",
                BackColor = Color.White,
                ForeColor = Theme.Slate,
                Font = Theme.FontSmall,
                CornerRadius = 4,
                Cursor = Cursors.Hand,
                TabStop = false,
            };
            btnChooseLogo.FlatAppearance.BorderColor = Theme.MidGray;
            btnChooseLogo.FlatAppearance.BorderSize = 1;
            btnChooseLogo.FlatAppearance.MouseOverBackColor = Theme.LightGray;

            // Fields
            string resolvedContact = !string.IsNullOrWhiteSpace(settings.Contact) ? settings.Contact : store.Phone;
            // As with the contact above, a non-blank locally saved value wins and a blank one
            // falls back to the API store data. For example, a saved Address of "" with store data
            // "X" shows "X".
            string resolvedAddress = !string.IsNullOrWhiteSpace(settings.Address) ? settings.Address : store.Address;
            string resolvedNuit = !string.IsNullOrWhiteSpace(settings.FiscalId) ? settings.FiscalId : store.FiscalId;

            var lblContacto = new Label
            {
                AutoSize = true,
                Font = Theme.FontSmall,
                ForeColor = Theme.MidGray,
                Location = new Point(200, 6),
                Text = "Contacto",
            };
            var pnlContacto = new FieldPanel
            {
                BorderColor = Theme.MidGray,
                Size = new Size(150, 32),
                Location = new Point(200, 26),
            };
            var txtContacto = new TextBox
            {
                BorderStyle = BorderStyle.None,
                Font = Theme.FontField,
                Text = resolvedContact,
            };
            // The text box has no border of its own; the surrounding FieldPanel draws it.
            pnlContacto.Controls.Add(txtContacto);

            var lblMorada = new Label
            {
                AutoSize = true,
                Font = Theme.FontSmall,
                ForeColor = Theme.MidGray,
                Location = new Point(360, 6),
                Text = "Morada",
            };
            var pnlMorada = new FieldPanel
            {
                BorderColor = Theme.MidGray,
                Size = new Size(180, 32),
                Location = new Point(360, 26),
            };
            var txtMorada = new TextBox
            {
                BorderStyle = BorderStyle.None,
                Font = Theme.FontField,
                Text = resolvedAddress,
            };
            pnlMorada.Controls.Add(txtMorada);

            var lblNuit = new Label
            {
                AutoSize = true,
                Font = Theme.FontSmall,
                ForeColor = Theme.MidGray,
                Location = new Point(550, 6),
                Text = "NUIT",
            };
            var pnlNuit = new FieldPanel
            {
                BorderColor = Theme.MidGray,
                Size = new Size(110, 32),
                Location = new Point(550, 26),
            };
            var txtNuit = new TextBox
            {
                BorderStyle = BorderStyle.None,
                Font = Theme.FontField,
                Text = resolvedNuit,
            };
            pnlNuit.Controls.Add(txtNuit);

            // Save button
            var btnSave = new FlatButton
            {
                Size = new Size(90, 32),
                Location = new Point(200, 66),
                Text = "Guardar",
                BackColor = Theme.Blue,
                ForeColor = Color.White,
                Font = Theme.FontSemibold,
                CornerRadius = 4,
                Cursor = Cursors.Hand,
                TabStop = false,
            };
            btnSave.FlatAppearance.MouseOverBackColor = Theme.BlueDark;

            // Status label
            var lblStatus = new Label
            {
                AutoSize = true,
                Font = Theme.FontSmall,
                Location = new Point(300, 72),
                Text = "",
            };

            // Wire events
            btnChooseLogo.Click += (s, e) =>
            {
                // The filter limits the picker to PNG and JPEG files.
                using (var dlg = new OpenFileDialog { Filter = "Imagens (*.png;*.jpg;*.jpeg)|*.png;*.jpg;*.jpeg" })
                {
                    if (dlg.ShowDialog(FindForm()) != DialogResult.OK) return;
                    try
                    {
                        // ImportLogo returns the stored file name. That name is written to freshly
                        // fetched settings rather than the captured ones, so contact, address and
                        // NUIT saved since the row was built are kept.
                        string fileName = StoreSettingsStore.ImportLogo(store.Id, dlg.FileName);
                        StoreDocumentSettings current = StoreSettingsStore.GetOrCreate(store.Id, store.Title);
                        current.LogoFileName = fileName;
                        StoreSettingsStore.Save(current);

                        // The new image is set before the old one is disposed, so the preview
                        // never holds a disposed Image.
                        Image old = picLogo.Image;
                        picLogo.Image = StoreSettingsStore.LoadLogoFile(fileName);
                        if (old != null)
                            old.Dispose();

                        lblStatus.ForeColor = Theme.Success;
                        lblStatus.Text = "Logótipo guardado.";
                    }
                    catch (Exception ex)
                    {
                        lblStatus.ForeColor = Theme.Danger;
                        lblStatus.Text = "Erro: " + ex.Message;
                    }
                }
            };

            btnSave.Click += (s, e) =>
            {
                try
                {
                    // Fetched again for the same reason as in the logo handler, so a logo chosen
                    // after the row was built is not lost. Values are trimmed, and an empty field
                    // saves an empty string, which the next rebuild treats as "use the API value".
                    StoreDocumentSettings saved = StoreSettingsStore.GetOrCreate(store.Id, store.Title);
                    saved.Contact = txtContacto.Text.Trim();
                    saved.Address = txtMorada.Text.Trim();
                    saved.FiscalId = txtNuit.Text.Trim();
                    StoreSettingsStore.Save(saved);
                    lblStatus.ForeColor = Theme.Success;
                    lblStatus.Text = "Guardado.";
                }
                catch (Exception ex)
                {
                    lblStatus.ForeColor = Theme.Danger;
                    lblStatus.Text = "Erro: " + ex.Message;
                }
            };

            row.Controls.Add(divider);
            row.Controls.Add(picLogo);
            row.Controls.Add(lblName);
            row.Controls.Add(btnChooseLogo);
            row.Controls.Add(lblContacto);
            row.Controls.Add(pnlContacto);
            row.Controls.Add(lblMorada);
            row.Controls.Add(pnlMorada);
            row.Controls.Add(lblNuit);
            row.Controls.Add(pnlNuit);
            row.Controls.Add(btnSave);
            row.Controls.Add(lblStatus);

            return row;
        }

        /// <summary>
        /// Blank input saves the default "Entrada"; other input is trimmed. Only DocumentLabel is
        /// changed here, apart from the API tab's Guardar.
        /// </summary>
        private void btnDocGuardar_Click(object sender, EventArgs e)
        {
            try
            {
                _settings.DocumentLabel = string.IsNullOrWhiteSpace(txtDocLabel.Text) ? "Entrada" : txtDocLabel.Text.Trim();
                _settings.Save();
                lblDocStatus.ForeColor = Theme.Success;
                lblDocStatus.Text = "Guardado.";
            }
            catch (Exception ex)
            {
                lblDocStatus.ForeColor = Theme.Danger;
                lblDocStatus.Text = "Erro: " + ex.Message;
            }
        }

        // ---------------------------------------------------------------
        //  MIGRAÇÃO tab — transferir o histórico entre dispositivos.
        // ---------------------------------------------------------------

        private void btnHistExportar_Click(object sender, EventArgs e)
        {
            // Suggests a random name made of "v", a GUID and the .vsb extension; the user can
            // change it in the dialog.
            using (var dlg = new SaveFileDialog { Filter = "Histórico Lorvevex (*.vsb)|*.vsb", FileName = "v" + Guid.NewGuid().ToString() + ".vsb" })
            {
                if (dlg.ShowDialog(FindForm()) != DialogResult.OK) return;
                try
                {
                    StockBatchStore.ExportTo(dlg.FileName);
                    lblHistStatus.ForeColor = Theme.Success;
                    lblHistStatus.Text = "Histórico exportado: " + Path.GetFileName(dlg.FileName);
                }
                catch (Exception ex)
                {
                    lblHistStatus.ForeColor = Theme.Danger;
                    lblHistStatus.Text = "Erro ao exportar: " + ex.Message;
                }
            }
        }

        private void btnHistImportar_Click(object sender, EventArgs e)
        {
            using (var dlg = new OpenFileDialog { Filter = "Histórico Lorvevex (*.vsb)|*.vsb|Todos os ficheiros (*.*)|*.*" })
            {
                if (dlg.ShowDialog(FindForm()) != DialogResult.OK) return;

                // A null result means the file is unreadable or not recognised, and the handler
                // stops before anything is merged.
                List<StockBatch> incoming = StockBatchStore.TryReadForeignFile(dlg.FileName);
                if (incoming == null)
                {
                    lblHistStatus.ForeColor = Theme.Danger;
                    lblHistStatus.Text = "Ficheiro inválido — não é um histórico Lorvevex reconhecível.";
                    return;
                }

                try
                {
                    // MergeFrom returns how many entries were added. Zero gives the "nothing to
                    // add" message, still in the success colour.
                    int added = StockBatchStore.MergeFrom(incoming);
                    lblHistStatus.ForeColor = Theme.Success;
                    lblHistStatus.Text = added > 0
                        ? $"Importação concluída — {added} entrada(s) nova(s) adicionada(s)."
                        : "Nada para adicionar — este histórico já estava todo incluído.";
                }
                catch (Exception ex)
                {
                    lblHistStatus.ForeColor = Theme.Danger;
                    lblHistStatus.Text = "Erro ao importar: " + ex.Message;
                }
            }
        }

        // ---------------------------------------------------------------
        //  Migração — sincronizar com o servidor Lorvevex
        // ---------------------------------------------------------------

        private void SetSyncButtonsEnabled(bool enabled)
        {
            // All three server buttons are switched together, so this panel never runs two server
            // operations at once.
            btnActualizarDados.Enabled = enabled;
            btnBackupCriar.Enabled = enabled;
            btnBackupRestaurar.Enabled = enabled;
        }

        /// <summary>
        /// Pushes every locally stored batch to the server one by one, using the session token. It
        /// checks the session first and shows an error without disabling anything when it is
        /// invalid.
        /// </summary>
        private async void btnActualizarDados_Click(object sender, EventArgs e)
        {
            if (!Sessao.IsAuthenticated)
            {
                lblSyncStatus.ForeColor = Theme.Danger;
                lblSyncStatus.Text = "Sessão inválida — inicie sessão novamente.";
                return;
            }

            SetSyncButtonsEnabled(false);
            BusyChanged?.Invoke(true);
            lblSyncStatus.ForeColor = Theme.Slate;
            lblSyncStatus.Text = "A enviar dados para o servidor...";

            try
            {
                List<StockBatch> local = StockBatchStore.LoadAll();
                var client = new LorvevexApiClient(Sessao.Token);

                int enviados = 0, falhas = 0;
                foreach (StockBatch batch in local)
                {
                    // Null entries in the loaded list are skipped and counted neither as sent nor
                    // as failed.
                    if (batch == null) continue;
                    // A LorvevexApiException counts as one failure and the loop moves on; any
                    // other exception ends the loop and goes to the outer catch.
                    // ConfigureAwait(true) resumes on the UI thread, which the label updates need.
                    // For example, 10 batches with 2 rejected show "8 … 2 falharam" in red.
                    try { await client.PostEntradaAsync(batch).ConfigureAwait(true); enviados++; }
                    catch (LorvevexApiException) { falhas++; }
                }

                lblSyncStatus.ForeColor = falhas > 0 ? Theme.Danger : Theme.Success;
                lblSyncStatus.Text = falhas > 0
                    ? $"{enviados} entrada(s) enviada(s), {falhas} falharam (sem ligação ao servidor?)."
                    : $"{enviados} entrada(s) sincronizada(s) com o servidor.";
            }
            catch (Exception ex)
            {
                lblSyncStatus.ForeColor = Theme.Danger;
                lblSyncStatus.Text = "Erro ao sincronizar: " + ex.Message;
            }
            finally
            {
                SetSyncButtonsEnabled(true);
                BusyChanged?.Invoke(false);
            }
        }

        /// <summary>
        /// Asks for the target file before anything else, so cancelling needs no cleanup. It then
        /// downloads all entries with GetEntradasAsync and writes them with ExportListTo, reporting
        /// the downloaded count and the file name.
        /// </summary>
        private async void btnBackupCriar_Click(object sender, EventArgs e)
        {
            if (!Sessao.IsAuthenticated)
            {
                lblSyncStatus.ForeColor = Theme.Danger;
                lblSyncStatus.Text = "Sessão inválida — inicie sessão novamente.";
                return;
            }

            using (var dlg = new SaveFileDialog { Filter = "Backup Lorvevex (*.vsb)|*.vsb", FileName = "v" + Guid.NewGuid().ToString() + ".vsb" })
            {
                if (dlg.ShowDialog(FindForm()) != DialogResult.OK) return;

                SetSyncButtonsEnabled(false);
                BusyChanged?.Invoke(true);
                lblSyncStatus.ForeColor = Theme.Slate;
                lblSyncStatus.Text = "A descarregar dados do servidor...";

                try
                {
                    var client = new LorvevexApiClient(Sessao.Token);
                    List<StockBatch> fromServer = await client.GetEntradasAsync().ConfigureAwait(true);

                    // The file is written only after the whole download succeeds; a failed
                    // download leaves no file from this handler.
                    StockBatchStore.ExportListTo(dlg.FileName, fromServer);

                    lblSyncStatus.ForeColor = Theme.Success;
                    lblSyncStatus.Text = $"Backup criado: {fromServer.Count} entrada(s) ({Path.GetFileName(dlg.FileName)}).";
                }
                catch (LorvevexApiException ex)
                {
                    lblSyncStatus.ForeColor = Theme.Danger;
                    lblSyncStatus.Text = "Erro ao criar backup: " + ex.Message;
                }
                catch (Exception ex)
                {
                    lblSyncStatus.ForeColor = Theme.Danger;
                    lblSyncStatus.Text = "Erro inesperado ao criar backup: " + ex.Message;
                }
                finally
                {
                    SetSyncButtonsEnabled(true);
                    BusyChanged?.Invoke(false);
                }
            }
        }

        /// <summary>
        /// Reads a local backup, asks for confirmation showing the entry count, then posts each
        /// entry as btnActualizarDados_Click does, counting failures per entry. Nothing is sent if
        /// the file is not recognised or the user answers anything but Yes.
        /// </summary>
        private async void btnBackupRestaurar_Click(object sender, EventArgs e)
        {
            if (!Sessao.IsAuthenticated)
            {
                lblSyncStatus.ForeColor = Theme.Danger;
                lblSyncStatus.Text = "Sessão inválida — inicie sessão novamente.";
                return;
            }

            using (var dlg = new OpenFileDialog { Filter = "Backup Lorvevex (*.vsb)|*.vsb|Todos os ficheiros (*.*)|*.*" })
            {
                if (dlg.ShowDialog(FindForm()) != DialogResult.OK) return;

                List<StockBatch> incoming = StockBatchStore.TryReadForeignFile(dlg.FileName);
                if (incoming == null)
                {
                    lblSyncStatus.ForeColor = Theme.Danger;
                    lblSyncStatus.Text = "Ficheiro inválido — não é um backup Lorvevex reconhecível.";
                    return;
                }

                // The count in the prompt includes null entries, which the loop below skips.
                DialogResult confirm = MessageBox.Show(this,
                    $"Vai reenviar {incoming.Count} entrada(s) deste ficheiro para o servidor. " +
                    "Entradas já existentes no servidor não são duplicadas. Continuar?",
                    "Restaurar Backup", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (confirm != DialogResult.Yes) return;

                SetSyncButtonsEnabled(false);
                BusyChanged?.Invoke(true);
                lblSyncStatus.ForeColor = Theme.Slate;
                lblSyncStatus.Text = "A restaurar backup no servidor...";

                try
                {
                    var client = new LorvevexApiClient(Sessao.Token);

                    int enviados = 0, falhas = 0;
                    foreach (StockBatch batch in incoming)
                    {
                        if (batch == null) continue;
                        try { await client.PostEntradaAsync(batch).ConfigureAwait(true); enviados++; }
                        catch (LorvevexApiException) { falhas++; }
                    }

                    lblSyncStatus.ForeColor = falhas > 0 ? Theme.Danger : Theme.Success;
                    lblSyncStatus.Text = falhas > 0
                        ? $"{enviados} entrada(s) restauradas, {falhas} falharam (sem ligação ao servidor?)."
                        : $"Backup restaurado — {enviados} entrada(s) confirmadas no servidor.";
                }
                catch (Exception ex)
                {
                    lblSyncStatus.ForeColor = Theme.Danger;
                    lblSyncStatus.Text = "Erro ao restaurar backup: " + ex.Message;
                }
                finally
                {
                    SetSyncButtonsEnabled(true);
                    BusyChanged?.Invoke(false);
                }
            }
        }

        /// <summary>
        /// Writes the store configuration with ExportConfigTo under a suggested random .vsb name.
        /// Status goes to the Loja tab's own label, not to the Migração labels.
        /// </summary>
        private void btnEmpresaExportar_Click(object sender, EventArgs e)
        {
            using (var dlg = new SaveFileDialog { Filter = "Configuração Lorvevex (*.vsb)|*.vsb", FileName = "v" + Guid.NewGuid().ToString() + ".vsb" })
            {
                if (dlg.ShowDialog(FindForm()) != DialogResult.OK) return;
                try
                {
                    StoreSettingsStore.ExportConfigTo(dlg.FileName);
                    lblEmpresaSyncStatus.ForeColor = Theme.Success;
                    lblEmpresaSyncStatus.Text = "Configuração exportada: " + Path.GetFileName(dlg.FileName);
                }
                catch (Exception ex)
                {
                    lblEmpresaSyncStatus.ForeColor = Theme.Danger;
                    lblEmpresaSyncStatus.Text = "Erro ao exportar: " + ex.Message;
                }
            }
        }

        /// <summary>
        /// Reads and validates the file first, then ImportConfigFrom returns the number of stores
        /// added. The list is rebuilt only when that number is above zero.
        /// </summary>
        private async void btnEmpresaImportar_Click(object sender, EventArgs e)
        {
            using (var dlg = new OpenFileDialog { Filter = "Configuração Lorvevex (*.vsb)|*.vsb|Todos os ficheiros (*.*)|*.*" })
            {
                if (dlg.ShowDialog(FindForm()) != DialogResult.OK) return;

                StoreSettingsPackage incoming = StoreSettingsStore.TryReadForeignConfigFile(dlg.FileName);
                if (incoming == null)
                {
                    lblEmpresaSyncStatus.ForeColor = Theme.Danger;
                    lblEmpresaSyncStatus.Text = "Ficheiro inválido — não é uma configuração Lorvevex reconhecível.";
                    return;
                }

                try
                {
                    int added = StoreSettingsStore.ImportConfigFrom(incoming);
                    lblEmpresaSyncStatus.ForeColor = Theme.Success;
                    lblEmpresaSyncStatus.Text = added > 0
                        ? $"Importação concluída — {added} loja(s) nova(s) adicionada(s)."
                        : "Nada para adicionar — estas lojas já estavam todas configuradas.";
                    // The rebuild is awaited inside the try, so a non-API error while reloading
                    // shows up as "Erro ao importar".
                    if (added > 0)
                        await LoadEmpresaTabAsync();
                }
                catch (Exception ex)
                {
                    lblEmpresaSyncStatus.ForeColor = Theme.Danger;
                    lblEmpresaSyncStatus.Text = "Erro ao importar: " + ex.Message;
                }
            }
        }

        /// <summary>
        /// Selects which content panel SetActiveTab shows; Empresa is the tab whose button reads
        /// "Loja".
        /// </summary>
        private enum ConfigTab { Empresa, Migracao, Api }

        /// <summary>
        /// Disposes the designer container when there is one, then the base control, which disposes
        /// its child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates every fixed control. The three content panels are placed at the same spot (8,
        /// 52) and all start hidden, leaving SetActiveTab to choose. lblEmpresaEmpty shares its
        /// location with pnlEmpresaList and is added before it, so the empty message sits on top of
        /// the list area. Store rows are not created here; BuildEmpresaRows adds them at run time.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnTabEmpresa = new Lorvevex.Controls.FlatButton();
            this.btnTabMigracao = new Lorvevex.Controls.FlatButton();
            this.btnTabApi = new Lorvevex.Controls.FlatButton();
            this.pnlCard = new Lorvevex.Controls.BorderPanel();
            this.lblSecurityHint = new System.Windows.Forms.Label();
            this.lblCompanyInfo = new System.Windows.Forms.Label();
            this.lblResult = new System.Windows.Forms.Label();
            this.btnGuardar = new Lorvevex.Controls.FlatButton();
            this.btnTestar = new Lorvevex.Controls.FlatButton();
            this.pnlBaseUrlField = new Lorvevex.Controls.FieldPanel();
            this.txtBaseUrl = new System.Windows.Forms.TextBox();
            this.lblBaseUrlCaption = new System.Windows.Forms.Label();
            this.btnMostrar = new Lorvevex.Controls.FlatButton();
            this.pnlApiKeyField = new Lorvevex.Controls.FieldPanel();
            this.txtApiKey = new System.Windows.Forms.TextBox();
            this.lblApiKeyCaption = new System.Windows.Forms.Label();
            this.pnlMigracao = new Lorvevex.Controls.BorderPanel();
            this.pnlHistBox = new Lorvevex.Controls.BorderPanel();
            this.lblHistCaption = new System.Windows.Forms.Label();
            this.btnHistExportar = new Lorvevex.Controls.FlatButton();
            this.btnHistImportar = new Lorvevex.Controls.FlatButton();
            this.lblHistStatus = new System.Windows.Forms.Label();
            this.pnlSyncBox = new Lorvevex.Controls.BorderPanel();
            this.lblSyncCaption = new System.Windows.Forms.Label();
            this.btnActualizarDados = new Lorvevex.Controls.FlatButton();
            this.btnBackupCriar = new Lorvevex.Controls.FlatButton();
            this.btnBackupRestaurar = new Lorvevex.Controls.FlatButton();
            this.lblSyncStatus = new System.Windows.Forms.Label();
            this.pnlEmpresa = new Lorvevex.Controls.BorderPanel();
            this.lblEmpresaWarning = new System.Windows.Forms.Label();
            this.lblEmpresaEmpty = new System.Windows.Forms.Label();
            this.btnEmpresaActualizar = new Lorvevex.Controls.FlatButton();
            this.btnEmpresaExportar = new Lorvevex.Controls.FlatButton();
            this.btnEmpresaImportar = new Lorvevex.Controls.FlatButton();
            this.lblEmpresaSyncStatus = new System.Windows.Forms.Label();
            this.pnlEmpresaList = new System.Windows.Forms.Panel();
            this.pnlDocBg = new System.Windows.Forms.Panel();
            this.lblDocLabelCaption = new System.Windows.Forms.Label();
            this.pnlDocLabelField = new Lorvevex.Controls.FieldPanel();
            this.txtDocLabel = new System.Windows.Forms.TextBox();
            this.btnDocGuardar = new Lorvevex.Controls.FlatButton();
            this.lblDocStatus = new System.Windows.Forms.Label();
            this.pnlCard.SuspendLayout();
            this.pnlApiKeyField.SuspendLayout();
            this.pnlBaseUrlField.SuspendLayout();
            this.pnlMigracao.SuspendLayout();
            this.pnlHistBox.SuspendLayout();
            this.pnlSyncBox.SuspendLayout();
            this.pnlEmpresa.SuspendLayout();
            this.pnlDocBg.SuspendLayout();
            this.pnlDocLabelField.SuspendLayout();
            this.SuspendLayout();

            // btnTabEmpresa
            this.btnTabEmpresa.Font = Lorvevex.Theme.FontSemibold;
            this.btnTabEmpresa.CornerRadius = 4;
            this.btnTabEmpresa.Size = new System.Drawing.Size(140, 36);
            this.btnTabEmpresa.Location = new System.Drawing.Point(8, 8);
            this.btnTabEmpresa.Text = "Loja";
            this.btnTabEmpresa.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnTabEmpresa.TabStop = false;
            this.btnTabEmpresa.Click += new System.EventHandler(this.btnTabEmpresa_Click);

            // btnTabMigracao
            this.btnTabMigracao.Font = Lorvevex.Theme.FontSemibold;
            this.btnTabMigracao.CornerRadius = 4;
            this.btnTabMigracao.Size = new System.Drawing.Size(140, 36);
            this.btnTabMigracao.Location = new System.Drawing.Point(156, 8);
            this.btnTabMigracao.Text = "Migração";
            this.btnTabMigracao.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnTabMigracao.TabStop = false;
            this.btnTabMigracao.Click += new System.EventHandler(this.btnTabMigracao_Click);

            // btnTabApi
            this.btnTabApi.Font = Lorvevex.Theme.FontSemibold;
            this.btnTabApi.CornerRadius = 4;
            this.btnTabApi.Size = new System.Drawing.Size(140, 36);
            this.btnTabApi.Location = new System.Drawing.Point(304, 8);
            this.btnTabApi.Text = "API";
            this.btnTabApi.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnTabApi.TabStop = false;
            this.btnTabApi.Click += new System.EventHandler(this.btnTabApi_Click);

            // pnlCard (API tab content)
            this.pnlCard.BackColor = System.Drawing.Color.White;
            this.pnlCard.BorderColor = Lorvevex.Theme.MidGray;
            this.pnlCard.Location = new System.Drawing.Point(8, 52);
            this.pnlCard.Size = new System.Drawing.Size(760, 380);
            this.pnlCard.Padding = new System.Windows.Forms.Padding(24);
            this.pnlCard.AutoScroll = true;
            this.pnlCard.Visible = false;
            this.pnlCard.Controls.Add(this.lblSecurityHint);
            this.pnlCard.Controls.Add(this.lblCompanyInfo);
            this.pnlCard.Controls.Add(this.lblResult);
            this.pnlCard.Controls.Add(this.btnGuardar);
            this.pnlCard.Controls.Add(this.btnTestar);
            this.pnlCard.Controls.Add(this.pnlBaseUrlField);
            this.pnlCard.Controls.Add(this.lblBaseUrlCaption);
            this.pnlCard.Controls.Add(this.btnMostrar);
            this.pnlCard.Controls.Add(this.pnlApiKeyField);
            this.pnlCard.Controls.Add(this.lblApiKeyCaption);

            // lblApiKeyCaption
            this.lblApiKeyCaption.AutoSize = true;
            this.lblApiKeyCaption.Font = Lorvevex.Theme.FontSemibold;
            this.lblApiKeyCaption.ForeColor = Lorvevex.Theme.Ink;
            this.lblApiKeyCaption.Location = new System.Drawing.Point(24, 22);
            this.lblApiKeyCaption.Text = "API Key";

            // pnlApiKeyField
            this.pnlApiKeyField.BorderColor = Lorvevex.Theme.MidGray;
            this.pnlApiKeyField.Size = new System.Drawing.Size(528, 32);
            this.pnlApiKeyField.Location = new System.Drawing.Point(24, 46);
            this.pnlApiKeyField.Controls.Add(this.txtApiKey);

            // txtApiKey
            this.txtApiKey.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtApiKey.Font = Lorvevex.Theme.FontField;
            this.txtApiKey.UseSystemPasswordChar = true;

            // btnMostrar
            this.btnMostrar.FlatAppearance.BorderColor = Lorvevex.Theme.MidGray;
            this.btnMostrar.FlatAppearance.BorderSize = 1;
            this.btnMostrar.BackColor = System.Drawing.Color.White;
            this.btnMostrar.ForeColor = Lorvevex.Theme.Slate;
            this.btnMostrar.Font = Lorvevex.Theme.FontSemibold;
            this.btnMostrar.FlatAppearance.MouseOverBackColor = Lorvevex.Theme.LightGray;
            this.btnMostrar.CornerRadius = 4;
            this.btnMostrar.Size = new System.Drawing.Size(76, 32);
            this.btnMostrar.Location = new System.Drawing.Point(560, 46);
            this.btnMostrar.Text = "Mostrar";
            this.btnMostrar.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnMostrar.TabStop = false;
            this.btnMostrar.Click += new System.EventHandler(this.btnMostrar_Click);

            // lblBaseUrlCaption
            this.lblBaseUrlCaption.AutoSize = true;
            this.lblBaseUrlCaption.Font = Lorvevex.Theme.FontSemibold;
            this.lblBaseUrlCaption.ForeColor = Lorvevex.Theme.Ink;
            this.lblBaseUrlCaption.Location = new System.Drawing.Point(24, 94);
            this.lblBaseUrlCaption.Text = "URL base da API";

            // pnlBaseUrlField
            this.pnlBaseUrlField.BorderColor = Lorvevex.Theme.MidGray;
            this.pnlBaseUrlField.Size = new System.Drawing.Size(612, 32);
            this.pnlBaseUrlField.Location = new System.Drawing.Point(24, 118);
            this.pnlBaseUrlField.Controls.Add(this.txtBaseUrl);

            // txtBaseUrl
            this.txtBaseUrl.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtBaseUrl.Font = Lorvevex.Theme.FontField;

            // btnTestar
            this.btnTestar.FlatAppearance.BorderColor = Lorvevex.Theme.Blue;
            this.btnTestar.FlatAppearance.BorderSize = 1;
            this.btnTestar.BackColor = System.Drawing.Color.White;
            this.btnTestar.ForeColor = Lorvevex.Theme.Blue;
            this.btnTestar.Font = Lorvevex.Theme.FontBold;
            this.btnTestar.FlatAppearance.MouseOverBackColor = Lorvevex.Theme.BlueLight;
            this.btnTestar.CornerRadius = 4;
            this.btnTestar.Size = new System.Drawing.Size(172, 40);
            this.btnTestar.Location = new System.Drawing.Point(24, 166);
            this.btnTestar.Text = "Testar ligação";
            this.btnTestar.Glyph = Lorvevex.Controls.ButtonGlyph.Refresh;
            this.btnTestar.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnTestar.TabStop = false;
            this.btnTestar.Click += new System.EventHandler(this.btnTestar_Click);

            // btnGuardar
            this.btnGuardar.BackColor = Lorvevex.Theme.Blue;
            this.btnGuardar.ForeColor = System.Drawing.Color.White;
            this.btnGuardar.Font = Lorvevex.Theme.FontBold;
            this.btnGuardar.FlatAppearance.MouseOverBackColor = Lorvevex.Theme.BlueDark;
            this.btnGuardar.CornerRadius = 4;
            this.btnGuardar.Size = new System.Drawing.Size(172, 40);
            this.btnGuardar.Location = new System.Drawing.Point(212, 166);
            this.btnGuardar.Text = "Guardar";
            this.btnGuardar.Glyph = Lorvevex.Controls.ButtonGlyph.Check;
            this.btnGuardar.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnGuardar.TabStop = false;
            this.btnGuardar.Click += new System.EventHandler(this.btnGuardar_Click);

            // lblResult
            this.lblResult.AutoSize = false;
            this.lblResult.Font = Lorvevex.Theme.FontSemibold;
            this.lblResult.Location = new System.Drawing.Point(24, 224);
            this.lblResult.Size = new System.Drawing.Size(612, 44);
            this.lblResult.Text = "";

            // lblCompanyInfo
            this.lblCompanyInfo.AutoSize = false;
            this.lblCompanyInfo.Font = Lorvevex.Theme.FontRegular;
            this.lblCompanyInfo.ForeColor = Lorvevex.Theme.Slate;
            this.lblCompanyInfo.Location = new System.Drawing.Point(24, 276);
            this.lblCompanyInfo.Size = new System.Drawing.Size(612, 40);
            this.lblCompanyInfo.Text = "";

            // lblSecurityHint
            this.lblSecurityHint.AutoSize = false;
            this.lblSecurityHint.Font = Lorvevex.Theme.FontSmall;
            this.lblSecurityHint.ForeColor = Lorvevex.Theme.MidGray;
            this.lblSecurityHint.Location = new System.Drawing.Point(24, 324);
            this.lblSecurityHint.Size = new System.Drawing.Size(612, 20);
            this.lblSecurityHint.Text = "";

            // pnlMigracao (Migração tab content)
            this.pnlMigracao.BackColor = System.Drawing.Color.White;
            this.pnlMigracao.BorderColor = Lorvevex.Theme.MidGray;
            this.pnlMigracao.Location = new System.Drawing.Point(8, 52);
            this.pnlMigracao.Size = new System.Drawing.Size(760, 540);
            this.pnlMigracao.Padding = new System.Windows.Forms.Padding(24);
            this.pnlMigracao.AutoScroll = true;
            this.pnlMigracao.Visible = false;
            this.pnlMigracao.Controls.Add(this.pnlSyncBox);
            this.pnlMigracao.Controls.Add(this.pnlHistBox);

            // pnlHistBox
            this.pnlHistBox.BackColor = System.Drawing.Color.White;
            this.pnlHistBox.BorderColor = Lorvevex.Theme.MidGray;
            this.pnlHistBox.Location = new System.Drawing.Point(24, 24);
            this.pnlHistBox.Size = new System.Drawing.Size(712, 200);
            this.pnlHistBox.Controls.Add(this.lblHistStatus);
            this.pnlHistBox.Controls.Add(this.btnHistImportar);
            this.pnlHistBox.Controls.Add(this.btnHistExportar);
            this.pnlHistBox.Controls.Add(this.lblHistCaption);

            // lblHistCaption
            this.lblHistCaption.AutoSize = true;
            this.lblHistCaption.Font = Lorvevex.Theme.FontSemibold;
            this.lblHistCaption.ForeColor = Lorvevex.Theme.Ink;
            this.lblHistCaption.Location = new System.Drawing.Point(24, 20);
            this.lblHistCaption.Text = "Histórico de Entradas";

            // btnHistExportar
            this.btnHistExportar.BackColor = System.Drawing.Color.White;
            this.btnHistExportar.ForeColor = Lorvevex.Theme.Slate;
            this.btnHistExportar.Font = Lorvevex.Theme.FontSemibold;
            this.btnHistExportar.FlatAppearance.BorderColor = Lorvevex.Theme.MidGray;
            this.btnHistExportar.FlatAppearance.BorderSize = 1;
            this.btnHistExportar.FlatAppearance.MouseOverBackColor = Lorvevex.Theme.LightGray;
            this.btnHistExportar.CornerRadius = 4;
            this.btnHistExportar.Size = new System.Drawing.Size(170, 32);
            this.btnHistExportar.Location = new System.Drawing.Point(24, 60);
            this.btnHistExportar.Text = "Exportar";
            this.btnHistExportar.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnHistExportar.TabStop = false;
            this.btnHistExportar.Click += new System.EventHandler(this.btnHistExportar_Click);

            // btnHistImportar
            this.btnHistImportar.BackColor = System.Drawing.Color.White;
            this.btnHistImportar.ForeColor = Lorvevex.Theme.Slate;
            this.btnHistImportar.Font = Lorvevex.Theme.FontSemibold;
            this.btnHistImportar.FlatAppearance.BorderColor = Lorvevex.Theme.MidGray;
            this.btnHistImportar.FlatAppearance.BorderSize = 1;
            this.btnHistImportar.FlatAppearance.MouseOverBackColor = Lorvevex.Theme.LightGray;
            this.btnHistImportar.CornerRadius = 4;
            this.btnHistImportar.Size = new System.Drawing.Size(190, 32);
            this.btnHistImportar.Location = new System.Drawing.Point(204, 60);
            this.btnHistImportar.Text = "Importar";
            this.btnHistImportar.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnHistImportar.TabStop = false;
            this.btnHistImportar.Click += new System.EventHandler(this.btnHistImportar_Click);

            // lblHistStatus
            this.lblHistStatus.AutoSize = false;
            this.lblHistStatus.Font = Lorvevex.Theme.FontSmall;
            this.lblHistStatus.Location = new System.Drawing.Point(24, 108);
            this.lblHistStatus.Size = new System.Drawing.Size(664, 24);
            this.lblHistStatus.Text = "";

            // pnlSyncBox
            this.pnlSyncBox.BackColor = System.Drawing.Color.White;
            this.pnlSyncBox.BorderColor = Lorvevex.Theme.MidGray;
            this.pnlSyncBox.Location = new System.Drawing.Point(24, 280);
            this.pnlSyncBox.Size = new System.Drawing.Size(712, 200);
            this.pnlSyncBox.Controls.Add(this.lblSyncStatus);
            this.pnlSyncBox.Controls.Add(this.btnBackupRestaurar);
            this.pnlSyncBox.Controls.Add(this.btnBackupCriar);
            this.pnlSyncBox.Controls.Add(this.btnActualizarDados);
            this.pnlSyncBox.Controls.Add(this.lblSyncCaption);

            // lblSyncCaption
            this.lblSyncCaption.AutoSize = true;
            this.lblSyncCaption.Font = Lorvevex.Theme.FontSemibold;
            this.lblSyncCaption.ForeColor = Lorvevex.Theme.Ink;
            this.lblSyncCaption.Location = new System.Drawing.Point(24, 20);
            this.lblSyncCaption.Text = "Sincronização com o Servidor";

            // btnActualizarDados
            this.btnActualizarDados.BackColor = System.Drawing.Color.White;
            this.btnActualizarDados.ForeColor = Lorvevex.Theme.Slate;
            this.btnActualizarDados.Font = Lorvevex.Theme.FontSemibold;
            this.btnActualizarDados.FlatAppearance.BorderColor = Lorvevex.Theme.MidGray;
            this.btnActualizarDados.FlatAppearance.BorderSize = 1;
            this.btnActualizarDados.FlatAppearance.MouseOverBackColor = Lorvevex.Theme.LightGray;
            this.btnActualizarDados.CornerRadius = 4;
            this.btnActualizarDados.Size = new System.Drawing.Size(170, 32);
            this.btnActualizarDados.Location = new System.Drawing.Point(24, 60);
            this.btnActualizarDados.Text = "Actualizar Dados";
            this.btnActualizarDados.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnActualizarDados.TabStop = false;
            this.btnActualizarDados.Click += new System.EventHandler(this.btnActualizarDados_Click);

            // btnBackupCriar
            this.btnBackupCriar.BackColor = System.Drawing.Color.White;
            this.btnBackupCriar.ForeColor = Lorvevex.Theme.Slate;
            this.btnBackupCriar.Font = Lorvevex.Theme.FontSemibold;
            this.btnBackupCriar.FlatAppearance.BorderColor = Lorvevex.Theme.MidGray;
            this.btnBackupCriar.FlatAppearance.BorderSize = 1;
            this.btnBackupCriar.FlatAppearance.MouseOverBackColor = Lorvevex.Theme.LightGray;
            this.btnBackupCriar.CornerRadius = 4;
            this.btnBackupCriar.Size = new System.Drawing.Size(150, 32);
            this.btnBackupCriar.Location = new System.Drawing.Point(204, 60);
            this.btnBackupCriar.Text = "Backup";
            this.btnBackupCriar.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnBackupCriar.TabStop = false;
            this.btnBackupCriar.Click += new System.EventHandler(this.btnBackupCriar_Click);

            // btnBackupRestaurar
            this.btnBackupRestaurar.BackColor = System.Drawing.Color.White;
            this.btnBackupRestaurar.ForeColor = Lorvevex.Theme.Slate;
            this.btnBackupRestaurar.Font = Lorvevex.Theme.FontSemibold;
            this.btnBackupRestaurar.FlatAppearance.BorderColor = Lorvevex.Theme.MidGray;
            this.btnBackupRestaurar.FlatAppearance.BorderSize = 1;
            this.btnBackupRestaurar.FlatAppearance.MouseOverBackColor = Lorvevex.Theme.LightGray;
            this.btnBackupRestaurar.CornerRadius = 4;
            this.btnBackupRestaurar.Size = new System.Drawing.Size(190, 32);
            this.btnBackupRestaurar.Location = new System.Drawing.Point(364, 60);
            this.btnBackupRestaurar.Text = "Restaurar Backup";
            this.btnBackupRestaurar.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnBackupRestaurar.TabStop = false;
            this.btnBackupRestaurar.Click += new System.EventHandler(this.btnBackupRestaurar_Click);

            // lblSyncStatus
            this.lblSyncStatus.AutoSize = false;
            this.lblSyncStatus.Font = Lorvevex.Theme.FontSmall;
            this.lblSyncStatus.Location = new System.Drawing.Point(24, 108);
            this.lblSyncStatus.Size = new System.Drawing.Size(664, 24);
            this.lblSyncStatus.Text = "";

            // pnlEmpresa (Loja tab content)
            this.pnlEmpresa.BackColor = System.Drawing.Color.White;
            this.pnlEmpresa.BorderColor = Lorvevex.Theme.MidGray;
            this.pnlEmpresa.Location = new System.Drawing.Point(8, 52);
            this.pnlEmpresa.Size = new System.Drawing.Size(760, 540);
            this.pnlEmpresa.Padding = new System.Windows.Forms.Padding(24);
            this.pnlEmpresa.AutoScroll = true;
            this.pnlEmpresa.Visible = false;
            this.pnlEmpresa.Controls.Add(this.pnlDocBg);
            this.pnlEmpresa.Controls.Add(this.lblEmpresaEmpty);
            this.pnlEmpresa.Controls.Add(this.pnlEmpresaList);
            this.pnlEmpresa.Controls.Add(this.btnEmpresaActualizar);
            this.pnlEmpresa.Controls.Add(this.btnEmpresaExportar);
            this.pnlEmpresa.Controls.Add(this.btnEmpresaImportar);
            this.pnlEmpresa.Controls.Add(this.lblEmpresaSyncStatus);
            this.pnlEmpresa.Controls.Add(this.lblEmpresaWarning);

            // btnEmpresaExportar
            this.btnEmpresaExportar.BackColor = System.Drawing.Color.White;
            this.btnEmpresaExportar.ForeColor = Lorvevex.Theme.Slate;
            this.btnEmpresaExportar.Font = Lorvevex.Theme.FontSemibold;
            this.btnEmpresaExportar.FlatAppearance.BorderColor = Lorvevex.Theme.MidGray;
            this.btnEmpresaExportar.FlatAppearance.BorderSize = 1;
            this.btnEmpresaExportar.FlatAppearance.MouseOverBackColor = Lorvevex.Theme.LightGray;
            this.btnEmpresaExportar.CornerRadius = 4;
            this.btnEmpresaExportar.Size = new System.Drawing.Size(170, 32);
            this.btnEmpresaExportar.Location = new System.Drawing.Point(24, 20);
            this.btnEmpresaExportar.Text = "Exportar";
            this.btnEmpresaExportar.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnEmpresaExportar.TabStop = false;
            this.btnEmpresaExportar.Click += new System.EventHandler(this.btnEmpresaExportar_Click);

            // btnEmpresaImportar
            this.btnEmpresaImportar.BackColor = System.Drawing.Color.White;
            this.btnEmpresaImportar.ForeColor = Lorvevex.Theme.Slate;
            this.btnEmpresaImportar.Font = Lorvevex.Theme.FontSemibold;
            this.btnEmpresaImportar.FlatAppearance.BorderColor = Lorvevex.Theme.MidGray;
            this.btnEmpresaImportar.FlatAppearance.BorderSize = 1;
            this.btnEmpresaImportar.FlatAppearance.MouseOverBackColor = Lorvevex.Theme.LightGray;
            this.btnEmpresaImportar.CornerRadius = 4;
            this.btnEmpresaImportar.Size = new System.Drawing.Size(190, 32);
            this.btnEmpresaImportar.Location = new System.Drawing.Point(204, 20);
            this.btnEmpresaImportar.Text = "Importar";
            this.btnEmpresaImportar.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnEmpresaImportar.TabStop = false;
            this.btnEmpresaImportar.Click += new System.EventHandler(this.btnEmpresaImportar_Click);

            // btnEmpresaActualizar
            this.btnEmpresaActualizar.FlatAppearance.BorderColor = Lorvevex.Theme.MidGray;
            this.btnEmpresaActualizar.FlatAppearance.BorderSize = 1;
            this.btnEmpresaActualizar.BackColor = System.Drawing.Color.White;
            this.btnEmpresaActualizar.ForeColor = Lorvevex.Theme.Slate;
            this.btnEmpresaActualizar.Font = Lorvevex.Theme.FontSemibold;
            this.btnEmpresaActualizar.FlatAppearance.MouseOverBackColor = Lorvevex.Theme.LightGray;
            this.btnEmpresaActualizar.CornerRadius = 4;
            this.btnEmpresaActualizar.Size = new System.Drawing.Size(130, 32);
            this.btnEmpresaActualizar.Location = new System.Drawing.Point(404, 20);
            this.btnEmpresaActualizar.Text = "Actualizar";
            this.btnEmpresaActualizar.Glyph = Lorvevex.Controls.ButtonGlyph.Refresh;
            this.btnEmpresaActualizar.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnEmpresaActualizar.TabStop = false;
            this.btnEmpresaActualizar.Click += new System.EventHandler(this.btnEmpresaActualizar_Click);

            // lblEmpresaWarning
            this.lblEmpresaWarning.AutoSize = false;
            this.lblEmpresaWarning.Font = Lorvevex.Theme.FontSemibold;
            this.lblEmpresaWarning.ForeColor = Lorvevex.Theme.Danger;
            this.lblEmpresaWarning.Location = new System.Drawing.Point(24, 64);
            this.lblEmpresaWarning.Size = new System.Drawing.Size(560, 20);
            this.lblEmpresaWarning.Text = "Configure a API Key na aba API antes de configurar as lojas.";
            this.lblEmpresaWarning.Visible = false;

            // lblEmpresaSyncStatus
            this.lblEmpresaSyncStatus.AutoSize = false;
            this.lblEmpresaSyncStatus.Font = Lorvevex.Theme.FontSmall;
            this.lblEmpresaSyncStatus.Location = new System.Drawing.Point(24, 92);
            this.lblEmpresaSyncStatus.Size = new System.Drawing.Size(712, 20);
            this.lblEmpresaSyncStatus.Text = "";

            // lblEmpresaEmpty
            this.lblEmpresaEmpty.AutoSize = false;
            this.lblEmpresaEmpty.Font = Lorvevex.Theme.FontRegular;
            this.lblEmpresaEmpty.ForeColor = Lorvevex.Theme.MidGray;
            this.lblEmpresaEmpty.Location = new System.Drawing.Point(24, 124);
            this.lblEmpresaEmpty.Size = new System.Drawing.Size(700, 24);
            this.lblEmpresaEmpty.Text = "Nenhuma loja encontrada. Ligue-se à API e clique Actualizar.";
            this.lblEmpresaEmpty.Visible = false;

            // pnlEmpresaList
            this.pnlEmpresaList.AutoScroll = true;
            this.pnlEmpresaList.BackColor = System.Drawing.Color.White;
            this.pnlEmpresaList.Location = new System.Drawing.Point(24, 124);
            this.pnlEmpresaList.Size = new System.Drawing.Size(712, 300);

            // pnlDocBg
            this.pnlDocBg.BackColor = Lorvevex.Theme.LightGray;
            this.pnlDocBg.Location = new System.Drawing.Point(24, 434);
            this.pnlDocBg.Size = new System.Drawing.Size(712, 86);
            this.pnlDocBg.Controls.Add(this.lblDocStatus);
            this.pnlDocBg.Controls.Add(this.btnDocGuardar);
            this.pnlDocBg.Controls.Add(this.pnlDocLabelField);
            this.pnlDocBg.Controls.Add(this.lblDocLabelCaption);

            // lblDocLabelCaption
            this.lblDocLabelCaption.AutoSize = true;
            this.lblDocLabelCaption.Font = Lorvevex.Theme.FontSemibold;
            this.lblDocLabelCaption.ForeColor = Lorvevex.Theme.Ink;
            this.lblDocLabelCaption.Location = new System.Drawing.Point(16, 12);
            this.lblDocLabelCaption.Text = "Texto no documento";

            // pnlDocLabelField
            this.pnlDocLabelField.BorderColor = Lorvevex.Theme.MidGray;
            this.pnlDocLabelField.Size = new System.Drawing.Size(240, 32);
            this.pnlDocLabelField.Location = new System.Drawing.Point(16, 36);
            this.pnlDocLabelField.Controls.Add(this.txtDocLabel);

            // txtDocLabel
            this.txtDocLabel.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtDocLabel.Font = Lorvevex.Theme.FontField;

            // btnDocGuardar
            this.btnDocGuardar.BackColor = Lorvevex.Theme.Blue;
            this.btnDocGuardar.ForeColor = System.Drawing.Color.White;
            this.btnDocGuardar.Font = Lorvevex.Theme.FontSemibold;
            this.btnDocGuardar.FlatAppearance.MouseOverBackColor = Lorvevex.Theme.BlueDark;
            this.btnDocGuardar.CornerRadius = 4;
            this.btnDocGuardar.Size = new System.Drawing.Size(90, 32);
            this.btnDocGuardar.Location = new System.Drawing.Point(272, 36);
            this.btnDocGuardar.Text = "Guardar";
            this.btnDocGuardar.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnDocGuardar.TabStop = false;
            this.btnDocGuardar.Click += new System.EventHandler(this.btnDocGuardar_Click);

            // lblDocStatus
            this.lblDocStatus.AutoSize = true;
            this.lblDocStatus.Font = Lorvevex.Theme.FontSmall;
            this.lblDocStatus.Location = new System.Drawing.Point(374, 42);
            this.lblDocStatus.Text = "";

            // PanelConfiguracao
            this.Controls.Add(this.pnlEmpresa);
            this.Controls.Add(this.pnlMigracao);
            this.Controls.Add(this.pnlCard);
            this.Controls.Add(this.btnTabApi);
            this.Controls.Add(this.btnTabMigracao);
            this.Controls.Add(this.btnTabEmpresa);
            this.BackColor = System.Drawing.Color.Transparent;
            this.Name = "PanelConfiguracao";
            this.Size = new System.Drawing.Size(800, 620);

            this.pnlApiKeyField.ResumeLayout(false);
            this.pnlApiKeyField.PerformLayout();
            this.pnlBaseUrlField.ResumeLayout(false);
            this.pnlBaseUrlField.PerformLayout();
            this.pnlCard.ResumeLayout(false);
            this.pnlCard.PerformLayout();
            this.pnlHistBox.ResumeLayout(false);
            this.pnlHistBox.PerformLayout();
            this.pnlSyncBox.ResumeLayout(false);
            this.pnlSyncBox.PerformLayout();
            this.pnlMigracao.ResumeLayout(false);
            this.pnlDocLabelField.ResumeLayout(false);
            this.pnlDocLabelField.PerformLayout();
            this.pnlDocBg.ResumeLayout(false);
            this.pnlDocBg.PerformLayout();
            this.pnlEmpresa.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
