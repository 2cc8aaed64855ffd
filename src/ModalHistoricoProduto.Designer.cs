using System.Drawing;
using System.Windows.Forms;
using Lorvevex.Controls;

namespace Lorvevex
{
    partial class ModalHistoricoProduto
    {
        /// <summary>
        /// Variável de designer necessária.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private Panel pnlHeader;
        private Label lblSubtitulo;
        private Panel pnlGridGap;
        private BorderPanel pnlGridBorder;
        private DataGridView dgvHistorico;
        private Panel pnlEmpty;
        private Label lblEmpty;
        private Panel pnlBottomBar;
        private Panel pnlBottomActions;
        private FlatButton btnCancelar;

        /// <summary>
        /// Limpar os recursos que estão sendo usados.
        /// </summary>
        /// <param name="disposing">true se for necessário descartar os recursos gerenciados; caso contrário, false.</param>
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
            this.pnlHeader = new Panel();
            this.lblSubtitulo = new Label();
            this.pnlGridGap = new Panel();
            this.pnlGridBorder = new BorderPanel();
            this.dgvHistorico = new DataGridView();
            this.pnlEmpty = new Panel();
            this.lblEmpty = new Label();
            this.pnlBottomBar = new Panel();
            this.pnlBottomActions = new Panel();
            this.btnCancelar = new FlatButton();

            this.pnlHeader.SuspendLayout();
            this.pnlGridBorder.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvHistorico)).BeginInit();
            this.pnlEmpty.SuspendLayout();
            this.pnlBottomBar.SuspendLayout();
            this.pnlBottomActions.SuspendLayout();
            this.SuspendLayout();

            // pnlHeader
            this.pnlHeader.BackColor = Color.White;
            this.pnlHeader.Dock = DockStyle.Top;
            this.pnlHeader.Height = 50;
            this.pnlHeader.Controls.Add(this.lblSubtitulo);

            // lblSubtitulo
            this.lblSubtitulo.AutoSize = false;
            this.lblSubtitulo.Dock = DockStyle.Fill;
            this.lblSubtitulo.Padding = new Padding(24, 0, 24, 0);
            this.lblSubtitulo.TextAlign = ContentAlignment.MiddleLeft;
            this.lblSubtitulo.Font = Theme.FontSemibold;
            this.lblSubtitulo.ForeColor = Theme.Ink;

            // pnlGridGap
            this.pnlGridGap.Dock = DockStyle.Top;
            this.pnlGridGap.Height = 16;

            // pnlGridBorder
            this.pnlGridBorder.Dock = DockStyle.Fill;
            this.pnlGridBorder.BorderColor = Theme.MidGray;
            this.pnlGridBorder.Padding = new Padding(1);
            this.pnlGridBorder.Controls.Add(this.dgvHistorico);

            // dgvHistorico
            this.dgvHistorico.Dock = DockStyle.Fill;
            this.dgvHistorico.AllowUserToAddRows = false;
            this.dgvHistorico.AllowUserToDeleteRows = false;
            this.dgvHistorico.ReadOnly = true;
            this.dgvHistorico.RowHeadersVisible = false;
            this.dgvHistorico.BackgroundColor = Color.White;
            this.dgvHistorico.BorderStyle = BorderStyle.None;
            this.dgvHistorico.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dgvHistorico.MultiSelect = false;
            this.dgvHistorico.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
            this.dgvHistorico.ScrollBars = ScrollBars.Both;

            // Estilo header e rows
            this.dgvHistorico.ColumnHeadersDefaultCellStyle.Font = Theme.FontSemibold;
            this.dgvHistorico.ColumnHeadersDefaultCellStyle.BackColor = Theme.LightGray;
            this.dgvHistorico.DefaultCellStyle.Font = Theme.FontRegular;
            this.dgvHistorico.RowTemplate.Height = 30;

            // pnlEmpty
            this.pnlEmpty.Dock = DockStyle.Fill;
            this.pnlEmpty.Visible = false;
            this.pnlEmpty.Controls.Add(this.lblEmpty);

            // lblEmpty
            this.lblEmpty.AutoSize = false;
            this.lblEmpty.Dock = DockStyle.Fill;
            this.lblEmpty.TextAlign = ContentAlignment.MiddleCenter;
            this.lblEmpty.Font = Theme.FontRegular;
            this.lblEmpty.ForeColor = Theme.MidGray;
            this.lblEmpty.Text = "Sem entradas registadas para este produto.";

            // pnlBottomBar
            this.pnlBottomBar.BackColor = Color.White;
            this.pnlBottomBar.Dock = DockStyle.Bottom;
            this.pnlBottomBar.Height = 64;
            this.pnlBottomBar.Padding = new Padding(24, 10, 24, 10);
            this.pnlBottomBar.Controls.Add(this.pnlBottomActions);

            // pnlBottomActions
            this.pnlBottomActions.Dock = DockStyle.Right;
            this.pnlBottomActions.Width = 120;
            this.pnlBottomActions.Controls.Add(this.btnCancelar);

            // btnCancelar
            this.btnCancelar.FlatAppearance.BorderColor = Theme.MidGray;
            this.btnCancelar.FlatAppearance.BorderSize = 1;
            this.btnCancelar.BackColor = Color.White;
            this.btnCancelar.ForeColor = Theme.Slate;
            this.btnCancelar.Font = Theme.FontBold;
            this.btnCancelar.FlatAppearance.MouseOverBackColor = Theme.LightGray;
            this.btnCancelar.CornerRadius = 4;
            this.btnCancelar.Size = new Size(120, 32);
            this.btnCancelar.Location = new Point(0, 0);
            this.btnCancelar.Text = "Cancelar";
            this.btnCancelar.Cursor = Cursors.Hand;
            this.btnCancelar.TabStop = false;
            this.btnCancelar.Click += new System.EventHandler(this.btnCancelar_Click);

            // Form
            this.Controls.Add(this.pnlEmpty);
            this.Controls.Add(this.pnlGridBorder);
            this.Controls.Add(this.pnlBottomBar);
            this.Controls.Add(this.pnlGridGap);
            this.Controls.Add(this.pnlHeader);

            this.BackColor = Theme.LightGray;
            this.ClientSize = new Size(820, 520);
            this.MinimumSize = new Size(820, 520);
            this.FormBorderStyle = FormBorderStyle.Sizable;
            this.MaximizeBox = true;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Name = "ModalHistoricoProduto";
            this.Text = "Histórico de Entradas";

            this.pnlHeader.ResumeLayout(false);
            this.pnlGridBorder.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvHistorico)).EndInit();
            this.pnlEmpty.ResumeLayout(false);
            this.pnlBottomBar.ResumeLayout(false);
            this.pnlBottomActions.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
