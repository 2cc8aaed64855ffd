using System;
using System.Drawing;
using System.Windows.Forms;
using Lorvevex.Api;
using Lorvevex.Config;
using Lorvevex.Controls;
using Lorvevex.Licensing;

namespace Lorvevex
{
    /// <summary>
    /// Início de sessão no servidor Lorvevex. Fecha com OK apenas quando a licença do tenant é
    /// válida; caso contrário mostra o estado da licença e limpa a sessão.
    /// </summary>
    public class LoginForm : ChromeForm
    {
        private Label lblTitulo;
        private Label lblUsernameCaption;
        private FieldPanel pnlUsernameField;
        private TextBox txtUsername;
        private Label lblPasswordCaption;
        private FieldPanel pnlPasswordField;
        private TextBox txtPassword;
        private FlatButton btnEntrar;
        private Label lblErro;

        public LoginForm()
        {
            InitializeComponent();
        }

        private async void btnEntrar_Click(object sender, EventArgs e)
        {
            lblErro.Text = "";
            btnEntrar.Enabled = false;
            try
            {
                LorvevexLoginResult result = await LorvevexApiClient.LoginAsync(
                    AppSettings.Load().LorvevexApiBaseUrl, txtUsername.Text.Trim(), txtPassword.Text, Environment.MachineName);
                Sessao.Start(result);
                if (Sessao.Licenca.Ok)
                {
                    DialogResult = DialogResult.OK;
                    Close();
                    return;
                }
                lblErro.Text = "Licença sem validade: " + Sessao.Licenca.TitleSuffix();
                Sessao.Clear();
            }
            catch (LorvevexApiException ex)
            {
                lblErro.Text = ex.Message;
            }
            finally
            {
                btnEntrar.Enabled = true;
            }
        }

        private void InitializeComponent()
        {
            lblTitulo = new Label();
            lblUsernameCaption = new Label();
            pnlUsernameField = new FieldPanel();
            txtUsername = new TextBox();
            lblPasswordCaption = new Label();
            pnlPasswordField = new FieldPanel();
            txtPassword = new TextBox();
            btnEntrar = new FlatButton();
            lblErro = new Label();

            ClientSize = new Size(420, 400);
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Lorvevex";
            Name = "LoginForm";

            lblTitulo.AutoSize = true;
            lblTitulo.Font = Theme.FontHeading;
            lblTitulo.ForeColor = Color.White;
            lblTitulo.Location = new Point(40, 64);
            lblTitulo.Text = "Iniciar sessão";

            lblUsernameCaption.AutoSize = true;
            lblUsernameCaption.Font = Theme.FontSmall;
            lblUsernameCaption.ForeColor = Color.White;
            lblUsernameCaption.Location = new Point(40, 118);
            lblUsernameCaption.Text = "Utilizador";

            pnlUsernameField.BorderColor = Theme.MidGray;
            pnlUsernameField.Size = new Size(340, 34);
            pnlUsernameField.Location = new Point(40, 138);
            pnlUsernameField.Controls.Add(txtUsername);
            txtUsername.BorderStyle = BorderStyle.None;
            txtUsername.Font = Theme.FontField;

            lblPasswordCaption.AutoSize = true;
            lblPasswordCaption.Font = Theme.FontSmall;
            lblPasswordCaption.ForeColor = Color.White;
            lblPasswordCaption.Location = new Point(40, 186);
            lblPasswordCaption.Text = "Palavra-passe";

            pnlPasswordField.BorderColor = Theme.MidGray;
            pnlPasswordField.Size = new Size(340, 34);
            pnlPasswordField.Location = new Point(40, 206);
            pnlPasswordField.Controls.Add(txtPassword);
            txtPassword.BorderStyle = BorderStyle.None;
            txtPassword.Font = Theme.FontField;
            txtPassword.UseSystemPasswordChar = true;

            btnEntrar.BackColor = Color.White;
            btnEntrar.ForeColor = Theme.Blue;
            btnEntrar.Font = Theme.FontBold;
            btnEntrar.FlatAppearance.MouseOverBackColor = Theme.BlueLight;
            btnEntrar.CornerRadius = 4;
            btnEntrar.Size = new Size(340, 38);
            btnEntrar.Location = new Point(40, 262);
            btnEntrar.Text = "Entrar";
            btnEntrar.Glyph = ButtonGlyph.User;
            btnEntrar.Cursor = Cursors.Hand;
            btnEntrar.Click += btnEntrar_Click;

            lblErro.AutoSize = false;
            lblErro.Font = Theme.FontSemibold;
            lblErro.ForeColor = Color.FromArgb(255, 205, 210);
            lblErro.Location = new Point(40, 312);
            lblErro.Size = new Size(340, 60);
            lblErro.Text = "";

            Controls.Add(lblTitulo);
            Controls.Add(lblUsernameCaption);
            Controls.Add(pnlUsernameField);
            Controls.Add(lblPasswordCaption);
            Controls.Add(pnlPasswordField);
            Controls.Add(btnEntrar);
            Controls.Add(lblErro);
            AcceptButton = btnEntrar;
        }
    }
}
