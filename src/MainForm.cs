/*
 * Hosts the main window: a top menu bar switches between three panels docked in a content area, a
 * sub-header shows the section title, and a status bar shows connection state and a loading bar.
 * The constructor loads settings, builds the panels with a shared way to get the API client, and
 * routes their busy and connection events to the status bar. The Produtos and Stock panels are
 * activated only once the form has been shown and a connection check has run. Logging out clears
 * the session and closes the form with a Retry result.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using Lorvevex.Api;
using Lorvevex.Config;
using Lorvevex.Controls;
using Lorvevex.Licensing;
using Lorvevex.Native;
using Lorvevex.Panels;

namespace Lorvevex {
  public class MainForm : Form {
    readonly AppSettings _settings;
    /// <summary>
    /// Built lazily by GetApiClient and dropped when settings are saved, so the next call picks up
    /// the new key and base URL.
    /// </summary>
    VendusApiClient _cachedClient;
    readonly PanelProdutos _panelProdutos;
    readonly PanelStock _panelStock;
    readonly PanelConfiguracao _panelConfiguracao;
    readonly Icon _titleBarIcon;
    readonly Icon _taskbarIcon;
    UserControl _activePanel;
    /// <summary>
    /// Set on the first Shown event; until then SelectSection records the active panel without
    /// activating it.
    /// </summary>
    bool _shown;
    Color _connectionDotColor = Theme.MidGray;

    System.ComponentModel.IContainer components;
    Panel pnlMenuBar;
    Panel pnlMenuRight;
    PictureBox picMenuLogo;
    FlatButton btnStock;
    FlatButton btnProdutos;
    FlatButton btnConfiguracao;
    FlatButton btnSair;
    Panel pnlActiveIndicator;
    Panel pnlSubHeader;
    Label lblSectionTitle;
    Panel pnlSubHeaderBorder;
    Panel pnlStatusBar;
    Panel pnlStatusDivider;
    Label lblConnectionStatus;
    Panel pnlConnectionDot;
    LoadingBar loadingBar;
    Panel pnlContent;

    public MainForm() {
      InitializeComponent();
      ApplyLicenseTitle();
      _titleBarIcon = LoadIcon("app_white.ico");
      _taskbarIcon = LoadIcon("app.ico");
      // Prefers app.ico, using the white icon only when app.ico is missing or unreadable.
      Icon = _taskbarIcon ?? _titleBarIcon;
      Shown += MainForm_Shown;

      picMenuLogo.Image = Assets.Load("logo_white.png");

      _settings = AppSettings.Load();

      // Panels receive the method rather than a client, so each call reflects the current settings
      // and cache.
      _panelProdutos = new PanelProdutos(GetApiClient);
      _panelStock = new PanelStock(GetApiClient);
      _panelConfiguracao = new PanelConfiguracao(_settings, GetApiClient);
      _panelConfiguracao.SettingsSaved += PanelConfiguracao_SettingsSaved;
      _panelConfiguracao.ConnectionStateChanged += SetConnectionStatus;
      _panelProdutos.BusyChanged += SetBusy;
      _panelStock.BusyChanged += SetBusy;
      _panelConfiguracao.BusyChanged += SetBusy;

      foreach (UserControl panel in new UserControl[] { _panelProdutos, _panelStock, _panelConfiguracao }) {
        panel.Dock = DockStyle.Fill;
        panel.Visible = false;
        pnlContent.Controls.Add(panel);
      }

      SetConnectionStatus(false);
      // Because _shown is still false here, selecting Entrada only changes visibility, indicator
      // and title.
      SelectSection(btnStock, _panelStock, "Entrada");
    }

    protected override void OnHandleCreated(EventArgs e) {
      base.OnHandleCreated(e);
      // Force a caption color independent of the current Windows Accent/theme.
      DwmTitleBar.Apply(this, Theme.Blue, Color.White);
      WindowIcon.Apply(this, _titleBarIcon, _taskbarIcon);
    }

    async void MainForm_Shown(object sender, EventArgs e) {
      WindowIcon.Apply(this, _titleBarIcon, _taskbarIcon);
      _shown = true;
      await RefreshConnectionStatusAsync();
      // Activates whichever panel is selected once the check ends, including one the user picked
      // while it was awaiting.
      ActivatePanel(_activePanel);
    }

    void pnlConnectionDot_Paint(object sender, PaintEventArgs e) {
      e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
      using (var brush = new SolidBrush(_connectionDotColor)) {
        // Subtracting 1 keeps the right and bottom edges of the ellipse inside the 8x8 panel,
        // spanning 0 to 7.
        e.Graphics.FillEllipse(brush, 0, 0, pnlConnectionDot.Width - 1, pnlConnectionDot.Height - 1);
      }
    }

    static Icon LoadIcon(string fileName) {
      try {
        string path = Assets.PathOf(fileName);
        // Any failure, such as a bad path or a corrupt file, yields null instead of throwing, so
        // callers must allow null.
        return File.Exists(path) ? new Icon(path) : null;
      } catch { return null; }
    }

    VendusApiClient GetApiClient() {
      // With no API key this returns null and leaves the cache alone; callers treat null as
      // offline.
      if (!_settings.HasApiKey) return null;
      if (_cachedClient == null)
        _cachedClient = new VendusApiClient(_settings.ApiKey, _settings.BaseUrl);
      return _cachedClient;
    }

    void PanelConfiguracao_SettingsSaved(object sender, EventArgs e) {
      _cachedClient = null;
    }

    async Task RefreshConnectionStatusAsync() {
      VendusApiClient client = GetApiClient();
      if (client == null) {
        SetConnectionStatus(false);
        return;
      }

      // Any exception from the test counts as offline, and the finally block stops the loading bar
      // on every path.
      lblConnectionStatus.Text = "A verificar...";
      SetBusy(true);
      try {
        await client.TestConnectionAsync();
        SetConnectionStatus(true);
      } catch (Exception) {
        SetConnectionStatus(false);
      } finally {
        SetBusy(false);
      }
    }

    void SetBusy(bool busy) {
      if (busy) loadingBar.Begin(); else loadingBar.End();
    }

    void SetConnectionStatus(bool online) {
      _connectionDotColor = online ? Theme.Success : Theme.MidGray;
      pnlConnectionDot.Invalidate();
      lblConnectionStatus.Text = online ? "Online" : "Offline";
    }

    void ApplyLicenseTitle() {
      if (Sessao.Licenca == null) { Text = "Lorvevex"; return; }
      // With no tenant name the title is "Lorvevex - suffix", otherwise "Lorvevex - tenant -
      // suffix".
      Text = string.IsNullOrWhiteSpace(Sessao.TenantNome)
        ? string.Format("Lorvevex - {0}", Sessao.Licenca.TitleSuffix())
        : string.Format("Lorvevex - {0} - {1}", Sessao.TenantNome, Sessao.Licenca.TitleSuffix());
    }

    void MenuButton_Click(object sender, EventArgs e) {
      var button = (Button)sender;
      // btnSair has its own handler, so any other sender falls through with no effect.
      if (button == btnStock) SelectSection(button, _panelStock, "Entrada");
      else if (button == btnProdutos) SelectSection(button, _panelProdutos, "Produtos");
      else if (button == btnConfiguracao) SelectSection(button, _panelConfiguracao, "Configuração");
    }

    void SelectSection(Button button, UserControl panel, string title) {
      // Moves the 3-pixel bar under the clicked button: for btnProdutos (x 126, width 126) it
      // lands at (126, 49) in the 52-high menu bar.
      pnlActiveIndicator.Width = button.Width;
      pnlActiveIndicator.Location = new Point(button.Left, pnlMenuBar.Height - pnlActiveIndicator.Height);
      pnlActiveIndicator.BringToFront();

      // Hides every child of pnlContent, so exactly one panel is visible after the next line.
      foreach (Control control in pnlContent.Controls) control.Visible = false;
      panel.Visible = true;
      panel.BringToFront();

      lblSectionTitle.Text = title;
      _activePanel = panel;
      if (_shown) ActivatePanel(panel);
    }

    void ActivatePanel(UserControl panel) {
      // Configuração has no activation hook here, so selecting it triggers no refresh.
      if (panel == _panelProdutos) _panelProdutos.OnActivated();
      else if (panel == _panelStock) _panelStock.OnActivated();
    }

    async void btnSair_Click(object sender, EventArgs e) {
      if (MessageBox.Show(this,
          "Deseja terminar sessão e voltar ao ecrã de início de sessão?",
          "Sair", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
        return;

      if (Sessao.IsAuthenticated) {
        // Logout errors are swallowed so the local session is cleared whether or not the server
        // call succeeds.
        try { await new LorvevexApiClient(Sessao.Token).LogoutAsync(); } catch { /* best effort */ }
      }
      Sessao.Clear();
      // Setting DialogResult before Close hands whoever showed the form a Retry result to act on.
      DialogResult = DialogResult.Retry;
      Close();
    }

    protected override void Dispose(bool disposing) {
      if (disposing && components != null) {
        components.Dispose();
      }
      base.Dispose(disposing);
      // The icons loaded from disk are the form's own, so they go with it.
      if (disposing) {
        _titleBarIcon?.Dispose();
        _taskbarIcon?.Dispose();
      }
    }

    /// <summary>
    /// Docking runs from the last-added control, so the menu bar takes the top, the sub-header sits
    /// below it, the status bar takes the bottom and the content fills the rest.
    /// </summary>
    void InitializeComponent() {
      this.components = new System.ComponentModel.Container();
      this.pnlMenuBar = new System.Windows.Forms.Panel();
      this.pnlActiveIndicator = new System.Windows.Forms.Panel();
      this.pnlMenuRight = new System.Windows.Forms.Panel();
      this.btnSair = new Lorvevex.Controls.FlatButton();
      this.btnConfiguracao = new Lorvevex.Controls.FlatButton();
      this.btnProdutos = new Lorvevex.Controls.FlatButton();
      this.btnStock = new Lorvevex.Controls.FlatButton();
      this.picMenuLogo = new System.Windows.Forms.PictureBox();
      this.pnlSubHeader = new System.Windows.Forms.Panel();
      this.lblSectionTitle = new System.Windows.Forms.Label();
      this.pnlSubHeaderBorder = new System.Windows.Forms.Panel();
      this.pnlStatusBar = new System.Windows.Forms.Panel();
      this.lblConnectionStatus = new System.Windows.Forms.Label();
      this.pnlConnectionDot = new System.Windows.Forms.Panel();
      this.loadingBar = new Lorvevex.Controls.LoadingBar();
      this.pnlStatusDivider = new System.Windows.Forms.Panel();
      this.pnlContent = new System.Windows.Forms.Panel();
      ((System.ComponentModel.ISupportInitialize)(this.picMenuLogo)).BeginInit();
      this.pnlMenuBar.SuspendLayout();
      this.pnlSubHeader.SuspendLayout();
      this.pnlStatusBar.SuspendLayout();
      this.SuspendLayout();
      // 
      // MainForm
      // 
      this.ClientSize = new System.Drawing.Size(1280, 800);
      this.MinimumSize = new System.Drawing.Size(1160, 680);
      this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Lorvevex";
      this.Name = "MainForm";
      this.BackColor = Theme.LightGray;
      // 
      // pnlMenuBar
      // 
      this.pnlMenuBar.BackColor = Theme.SidebarDark;
      this.pnlMenuBar.Dock = System.Windows.Forms.DockStyle.Top;
      this.pnlMenuBar.Height = 52;
      this.pnlMenuBar.Controls.Add(this.btnConfiguracao);
      this.pnlMenuBar.Controls.Add(this.btnProdutos);
      this.pnlMenuBar.Controls.Add(this.btnStock);
      this.pnlMenuBar.Controls.Add(this.pnlMenuRight);
      this.pnlMenuBar.Controls.Add(this.pnlActiveIndicator);
      // 
      // pnlMenuRight
      // 
      this.pnlMenuRight.Dock = System.Windows.Forms.DockStyle.Right;
      this.pnlMenuRight.Width = 250;
      this.pnlMenuRight.BackColor = Theme.SidebarDark;
      this.pnlMenuRight.Controls.Add(this.picMenuLogo);
      this.pnlMenuRight.Controls.Add(this.btnSair);
      // 
      // picMenuLogo
      // 
      this.picMenuLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
      this.picMenuLogo.BackColor = System.Drawing.Color.Transparent;
      this.picMenuLogo.Size = new System.Drawing.Size(104, 26);
      this.picMenuLogo.Location = new System.Drawing.Point(20, 13);
      // 
      // pnlActiveIndicator
      // 
      this.pnlActiveIndicator.BackColor = Theme.Blue;
      this.pnlActiveIndicator.Size = new System.Drawing.Size(126, 3);
      this.pnlActiveIndicator.Location = new System.Drawing.Point(126, 49);
      // 
      // btnStock
      // 
      this.btnStock.ForeColor = System.Drawing.Color.White;
      this.btnStock.BackColor = Theme.SidebarDark;
      this.btnStock.Font = Theme.FontSemibold;
      this.btnStock.FlatAppearance.MouseOverBackColor = Theme.SidebarDarkHover;
      this.btnStock.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.btnStock.CornerRadius = 0;
      this.btnStock.Size = new System.Drawing.Size(126, 52);
      this.btnStock.Location = new System.Drawing.Point(0, 0);
      this.btnStock.Text = "Entrada";
      this.btnStock.Cursor = System.Windows.Forms.Cursors.Hand;
      this.btnStock.TabStop = false;
      this.btnStock.Click += this.MenuButton_Click;
      // 
      // btnProdutos
      // 
      this.btnProdutos.ForeColor = System.Drawing.Color.White;
      this.btnProdutos.BackColor = Theme.SidebarDark;
      this.btnProdutos.Font = Theme.FontSemibold;
      this.btnProdutos.FlatAppearance.MouseOverBackColor = Theme.SidebarDarkHover;
      this.btnProdutos.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.btnProdutos.CornerRadius = 0;
      this.btnProdutos.Size = new System.Drawing.Size(126, 52);
      this.btnProdutos.Location = new System.Drawing.Point(126, 0);
      this.btnProdutos.Text = "Produtos";
      this.btnProdutos.Cursor = System.Windows.Forms.Cursors.Hand;
      this.btnProdutos.TabStop = false;
      this.btnProdutos.Click += this.MenuButton_Click;
      // 
      // btnConfiguracao
      // 
      this.btnConfiguracao.ForeColor = System.Drawing.Color.White;
      this.btnConfiguracao.BackColor = Theme.SidebarDark;
      this.btnConfiguracao.Font = Theme.FontSemibold;
      this.btnConfiguracao.FlatAppearance.MouseOverBackColor = Theme.SidebarDarkHover;
      this.btnConfiguracao.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.btnConfiguracao.CornerRadius = 0;
      this.btnConfiguracao.Size = new System.Drawing.Size(160, 52);
      this.btnConfiguracao.Location = new System.Drawing.Point(252, 0);
      this.btnConfiguracao.Text = "Configuração";
      this.btnConfiguracao.Cursor = System.Windows.Forms.Cursors.Hand;
      this.btnConfiguracao.TabStop = false;
      this.btnConfiguracao.Click += this.MenuButton_Click;
      // 
      // btnSair
      // 
      this.btnSair.ForeColor = System.Drawing.Color.White;
      this.btnSair.BackColor = Theme.SidebarDark;
      this.btnSair.Font = Theme.FontSemibold;
      this.btnSair.FlatAppearance.MouseOverBackColor = Theme.Danger;
      this.btnSair.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.btnSair.CornerRadius = 0;
      this.btnSair.Size = new System.Drawing.Size(110, 52);
      this.btnSair.Location = new System.Drawing.Point(140, 0);
      this.btnSair.Text = "Sair";
      this.btnSair.Cursor = System.Windows.Forms.Cursors.Hand;
      this.btnSair.TabStop = false;
      this.btnSair.Click += this.btnSair_Click;
      // 
      // pnlSubHeader
      // 
      this.pnlSubHeader.BackColor = System.Drawing.Color.Transparent;
      this.pnlSubHeader.Dock = System.Windows.Forms.DockStyle.Top;
      this.pnlSubHeader.Height = 50;
      this.pnlSubHeader.Controls.Add(this.pnlSubHeaderBorder);
      this.pnlSubHeader.Controls.Add(this.lblSectionTitle);
      // 
      // lblSectionTitle
      // 
      this.lblSectionTitle.AutoSize = true;
      this.lblSectionTitle.Font = Theme.FontHeading;
      this.lblSectionTitle.ForeColor = Theme.Blue;
      this.lblSectionTitle.Location = new System.Drawing.Point(28, 13);
      this.lblSectionTitle.Text = "Produtos";
      // 
      // pnlSubHeaderBorder
      // 
      this.pnlSubHeaderBorder.BackColor = Theme.Blue;
      this.pnlSubHeaderBorder.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.pnlSubHeaderBorder.Height = 1;
      // 
      // pnlStatusBar
      // 
      this.pnlStatusBar.BackColor = System.Drawing.Color.White;
      this.pnlStatusBar.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.pnlStatusBar.Size = new System.Drawing.Size(1280, 20);
      this.pnlStatusBar.Controls.Add(this.lblConnectionStatus);
      this.pnlStatusBar.Controls.Add(this.pnlConnectionDot);
      this.pnlStatusBar.Controls.Add(this.loadingBar);
      this.pnlStatusBar.Controls.Add(this.pnlStatusDivider);
      // 
      // pnlStatusDivider
      // 
      this.pnlStatusDivider.BackColor = Theme.MidGray;
      this.pnlStatusDivider.Dock = System.Windows.Forms.DockStyle.Top;
      this.pnlStatusDivider.Height = 1;
      // 
      // loadingBar
      // 
      this.loadingBar.Dock = System.Windows.Forms.DockStyle.Top;
      this.loadingBar.Height = 3;
      this.loadingBar.TrackColor = Theme.DisabledFill;
      this.loadingBar.BarColor = Theme.Blue;
      // 
      // pnlConnectionDot
      // 
      this.pnlConnectionDot.Size = new System.Drawing.Size(8, 8);
      this.pnlConnectionDot.Location = new System.Drawing.Point(1226, 8);
      this.pnlConnectionDot.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
      this.pnlConnectionDot.BackColor = System.Drawing.Color.White;
      this.pnlConnectionDot.Paint += this.pnlConnectionDot_Paint;
      // 
      // lblConnectionStatus
      // 
      this.lblConnectionStatus.AutoSize = true;
      this.lblConnectionStatus.Font = Theme.FontSmall;
      this.lblConnectionStatus.ForeColor = Theme.MidGray;
      this.lblConnectionStatus.Location = new System.Drawing.Point(1240, 5);
      this.lblConnectionStatus.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
      this.lblConnectionStatus.Text = "Offline";
      // 
      // pnlContent
      // 
      this.pnlContent.Dock = System.Windows.Forms.DockStyle.Fill;
      this.pnlContent.BackColor = Theme.LightGray;
      this.pnlContent.Padding = new System.Windows.Forms.Padding(24);
      // 
      // form assembly
      // 
      this.Controls.Add(this.pnlContent);
      this.Controls.Add(this.pnlStatusBar);
      this.Controls.Add(this.pnlSubHeader);
      this.Controls.Add(this.pnlMenuBar);
      ((System.ComponentModel.ISupportInitialize)(this.picMenuLogo)).EndInit();
      this.pnlMenuBar.ResumeLayout(false);
      this.pnlSubHeader.ResumeLayout(false);
      this.pnlSubHeader.PerformLayout();
      this.pnlStatusBar.ResumeLayout(false);
      this.pnlStatusBar.PerformLayout();
      this.ResumeLayout(false);
    }

  }
}
