using System.Windows.Forms;
using Lorvevex.Controls;

namespace Lorvevex.Panels
{
    partial class PanelProdutos
    {
        private System.ComponentModel.IContainer components = null;

        #region Componentes

        private Panel pnlWarning;
        private Label lblWarning;
        private Panel pnlFilters;
        private Label lblSearchCaption;
        private Lorvevex.Controls.FieldPanel pnlSearchField;
        private TextBox txtSearch;
        private Label lblStatusCaption;
        private Lorvevex.Controls.FlatComboBox cboStatus;
        private Label lblStockCaption;
        private Lorvevex.Controls.FlatComboBox cboStock;
        private Label lblLojaCaption;
        private Lorvevex.Controls.FlatComboBox cboLoja;
        private Panel pnlFilterActions;
        private FlatButton btnActualizar;
        private FlatButton btnExportarPdf;
        private BorderPanel pnlGridBorder;
        private DataGridView dgvProdutos;
        private Panel pnlGridGap;

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Código gerado pelo Windows Form Designer

        private void InitializeComponent()
        {
            this.pnlWarning = new System.Windows.Forms.Panel();
            this.lblWarning = new System.Windows.Forms.Label();
            this.pnlFilters = new System.Windows.Forms.Panel();
            this.pnlFilterActions = new System.Windows.Forms.Panel();
            this.btnActualizar = new Lorvevex.Controls.FlatButton();
            this.btnExportarPdf = new Lorvevex.Controls.FlatButton();
            this.cboStock = new Lorvevex.Controls.FlatComboBox();
            this.lblStockCaption = new System.Windows.Forms.Label();
            this.cboLoja = new Lorvevex.Controls.FlatComboBox();
            this.lblLojaCaption = new System.Windows.Forms.Label();
            this.cboStatus = new Lorvevex.Controls.FlatComboBox();
            this.lblStatusCaption = new System.Windows.Forms.Label();
            this.pnlSearchField = new Lorvevex.Controls.FieldPanel();
            this.txtSearch = new System.Windows.Forms.TextBox();
            this.lblSearchCaption = new System.Windows.Forms.Label();
            this.pnlGridBorder = new Lorvevex.Controls.BorderPanel();
            this.dgvProdutos = new System.Windows.Forms.DataGridView();
            this.pnlGridGap = new System.Windows.Forms.Panel();
            this.pnlWarning.SuspendLayout();
            this.pnlFilters.SuspendLayout();
            this.pnlFilterActions.SuspendLayout();
            this.pnlSearchField.SuspendLayout();
            this.pnlGridBorder.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvProdutos)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlWarning
            // 
            this.pnlWarning.BackColor = System.Drawing.Color.FromArgb(255, 243, 205);
            this.pnlWarning.Controls.Add(this.lblWarning);
            this.pnlWarning.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlWarning.Height = 40;
            this.pnlWarning.Visible = false;
            // 
            // lblWarning
            // 
            this.lblWarning.AutoSize = true;
            this.lblWarning.Font = Lorvevex.Theme.FontSemibold;
            this.lblWarning.ForeColor = System.Drawing.Color.FromArgb(133, 100, 4);
            this.lblWarning.Location = new System.Drawing.Point(12, 11);
            this.lblWarning.Text = "Configure a API Key do Vendus na secção Configuração antes de consultar produtos.";
            // 
            // pnlFilters
            // 
            this.pnlFilters.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlFilters.Height = 58;
            this.pnlFilters.Controls.Add(this.pnlFilterActions);
            this.pnlFilters.Controls.Add(this.cboStock);
            this.pnlFilters.Controls.Add(this.lblStockCaption);
            this.pnlFilters.Controls.Add(this.cboStatus);
            this.pnlFilters.Controls.Add(this.lblStatusCaption);
            this.pnlFilters.Controls.Add(this.cboLoja);
            this.pnlFilters.Controls.Add(this.lblLojaCaption);
            this.pnlFilters.Controls.Add(this.pnlSearchField);
            this.pnlFilters.Controls.Add(this.lblSearchCaption);
            // 
            // lblSearchCaption
            // 
            this.lblSearchCaption.AutoSize = true;
            this.lblSearchCaption.Font = Lorvevex.Theme.FontSmall;
            this.lblSearchCaption.ForeColor = Lorvevex.Theme.Slate;
            this.lblSearchCaption.Location = new System.Drawing.Point(0, 4);
            this.lblSearchCaption.Text = "Pesquisar";
            // 
            // pnlSearchField
            // 
            this.pnlSearchField.BorderColor = Lorvevex.Theme.MidGray;
            this.pnlSearchField.Size = new System.Drawing.Size(300, 32);
            this.pnlSearchField.Location = new System.Drawing.Point(0, 22);
            this.pnlSearchField.Controls.Add(this.txtSearch);
            // 
            // txtSearch
            // 
            this.txtSearch.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtSearch.Font = Lorvevex.Theme.FontField;
            this.txtSearch.Enter += new System.EventHandler(this.txtSearch_Enter);
            this.txtSearch.Leave += new System.EventHandler(this.txtSearch_Leave);
            this.txtSearch.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtSearch_KeyDown);
            // 
            // lblLojaCaption
            // 
            this.lblLojaCaption.AutoSize = true;
            this.lblLojaCaption.Font = Lorvevex.Theme.FontSmall;
            this.lblLojaCaption.ForeColor = Lorvevex.Theme.Slate;
            this.lblLojaCaption.Location = new System.Drawing.Point(316, 4);
            this.lblLojaCaption.Text = "Loja";
            // 
            // cboLoja
            // 
            this.cboLoja.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboLoja.Font = Lorvevex.Theme.FontField;
            this.cboLoja.Size = new System.Drawing.Size(140, 32);
            this.cboLoja.Location = new System.Drawing.Point(316, 22);
            this.cboLoja.SelectedIndexChanged += new System.EventHandler(this.Filter_Changed);
            // 
            // lblStatusCaption
            // 
            this.lblStatusCaption.AutoSize = true;
            this.lblStatusCaption.Font = Lorvevex.Theme.FontSmall;
            this.lblStatusCaption.ForeColor = Lorvevex.Theme.Slate;
            this.lblStatusCaption.Location = new System.Drawing.Point(658, 4);
            this.lblStatusCaption.Text = "Estado";
            // 
            // cboStatus
            // 
            this.cboStatus.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboStatus.Font = Lorvevex.Theme.FontField;
            this.cboStatus.Size = new System.Drawing.Size(160, 32);
            this.cboStatus.Location = new System.Drawing.Point(658, 22);
            this.cboStatus.SelectedIndexChanged += new System.EventHandler(this.Filter_Changed);
            // 
            // lblStockCaption
            // 
            this.lblStockCaption.AutoSize = true;
            this.lblStockCaption.Font = Lorvevex.Theme.FontSmall;
            this.lblStockCaption.ForeColor = Lorvevex.Theme.Slate;
            this.lblStockCaption.Location = new System.Drawing.Point(472, 4);
            this.lblStockCaption.Text = "Stock";
            // 
            // cboStock
            // 
            this.cboStock.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboStock.Font = Lorvevex.Theme.FontField;
            this.cboStock.Size = new System.Drawing.Size(170, 32);
            this.cboStock.Location = new System.Drawing.Point(472, 22);
            this.cboStock.SelectedIndexChanged += new System.EventHandler(this.Filter_Changed);
            // 
            // pnlFilterActions
            // 
            this.pnlFilterActions.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnlFilterActions.Width = 290;
            this.pnlFilterActions.Controls.Add(this.btnActualizar);
            this.pnlFilterActions.Controls.Add(this.btnExportarPdf);
            // 
            // btnActualizar
            // 
            this.btnActualizar.FlatAppearance.BorderColor = Lorvevex.Theme.MidGray;
            this.btnActualizar.FlatAppearance.BorderSize = 1;
            this.btnActualizar.BackColor = System.Drawing.Color.White;
            this.btnActualizar.ForeColor = Lorvevex.Theme.Slate;
            this.btnActualizar.Font = Lorvevex.Theme.FontBold;
            this.btnActualizar.FlatAppearance.MouseOverBackColor = Lorvevex.Theme.LightGray;
            this.btnActualizar.CornerRadius = 4;
            this.btnActualizar.Size = new System.Drawing.Size(130, 32);
            this.btnActualizar.Location = new System.Drawing.Point(0, 22);
            this.btnActualizar.Text = "Actualizar";
            this.btnActualizar.Glyph = Lorvevex.Controls.ButtonGlyph.Refresh;
            this.btnActualizar.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnActualizar.TabStop = false;
            this.btnActualizar.Click += new System.EventHandler(this.btnActualizar_Click);
            // 
            // btnExportarPdf
            // 
            this.btnExportarPdf.BackColor = Lorvevex.Theme.Blue;
            this.btnExportarPdf.ForeColor = System.Drawing.Color.White;
            this.btnExportarPdf.Font = Lorvevex.Theme.FontBold;
            this.btnExportarPdf.FlatAppearance.MouseOverBackColor = Lorvevex.Theme.BlueDark;
            this.btnExportarPdf.CornerRadius = 4;
            this.btnExportarPdf.Size = new System.Drawing.Size(150, 32);
            this.btnExportarPdf.Location = new System.Drawing.Point(140, 22);
            this.btnExportarPdf.Text = "Exportar PDF";
            this.btnExportarPdf.Glyph = Lorvevex.Controls.ButtonGlyph.Download;
            this.btnExportarPdf.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnExportarPdf.Enabled = false;
            this.btnExportarPdf.TabStop = false;
            this.btnExportarPdf.Click += new System.EventHandler(this.btnExportarPdf_Click);
            // 
            // pnlGridBorder
            // 
            this.pnlGridBorder.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlGridBorder.BorderColor = Lorvevex.Theme.MidGray;
            this.pnlGridBorder.Padding = new System.Windows.Forms.Padding(1);
            this.pnlGridBorder.Controls.Add(this.dgvProdutos);
            // 
            // dgvProdutos
            // 
            this.dgvProdutos.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvProdutos.AllowUserToAddRows = false;
            this.dgvProdutos.AllowUserToDeleteRows = false;
            this.dgvProdutos.ReadOnly = true;
            this.dgvProdutos.RowHeadersVisible = false;
            this.dgvProdutos.BackgroundColor = System.Drawing.Color.White;
            this.dgvProdutos.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgvProdutos.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvProdutos.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.None;
            this.dgvProdutos.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.dgvProdutos.ColumnHeadersDefaultCellStyle.Font = Lorvevex.Theme.FontSemibold;
            this.dgvProdutos.ColumnHeadersDefaultCellStyle.BackColor = Lorvevex.Theme.LightGray;
            this.dgvProdutos.DefaultCellStyle.Font = Lorvevex.Theme.FontRegular;
            this.dgvProdutos.RowTemplate.Height = 30;
            this.dgvProdutos.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvProdutos_CellDoubleClick);
            // 
            // pnlGridGap
            // 
            this.pnlGridGap.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlGridGap.Height = 16;
            // 
            // PanelProdutos
            // 
            this.Controls.Add(this.pnlGridBorder);
            this.Controls.Add(this.pnlGridGap);
            this.Controls.Add(this.pnlFilters);
            this.Controls.Add(this.pnlWarning);
            this.BackColor = System.Drawing.Color.Transparent;
            this.Name = "PanelProdutos";
            this.Size = new System.Drawing.Size(1000, 600);
            this.pnlWarning.ResumeLayout(false);
            this.pnlWarning.PerformLayout();
            this.pnlSearchField.ResumeLayout(false);
            this.pnlSearchField.PerformLayout();
            this.pnlFilterActions.ResumeLayout(false);
            this.pnlFilters.ResumeLayout(false);
            this.pnlFilters.PerformLayout();
            this.pnlGridBorder.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvProdutos)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
