/*
 * Checks sign-in and licence text: a refused login leaves LoginForm open with no session, Sair on
 * MainForm ends the session and closes with Retry, and LicenseStatus.FromApi turns a licence
 * block, or none, into the title suffix.
 */
using System.Windows.Forms;
using Lorvevex.Api;
using Lorvevex.Licensing;
using Xunit;

namespace Lorvevex.Tests
{
    public class LoginTests
    {
        [Fact]
        public void Entrar_shows_the_servers_refusal_and_stays_open()
        {
            Ui.Reset();
            using (var login = new LoginForm())
            {
                login.Show();
                Ui.Field<TextBox>(login, "txtUsername").Text = "loja";
                Ui.Field<TextBox>(login, "txtPassword").Text = "segredo";
                Ui.Click(login, "btnEntrar");
                var erro = Ui.Field<Label>(login, "lblErro");
                Ui.Pump(() => erro.Text.Length > 0);

                // A refusal keeps the form visible with a DialogResult other than OK, and Sessao
                // stays unauthenticated.
                Assert.Contains("início de sessão", erro.Text);
                Assert.True(login.Visible);
                Assert.NotEqual(DialogResult.OK, login.DialogResult);
                Assert.False(Sessao.IsAuthenticated);
            }
        }

        [Fact]
        public void Sair_clears_the_session_and_returns_Retry()
        {
            Ui.Reset(withKey: false);
            Ui.SignIn();
            using (var main = new MainForm())
            {
                main.Show();
                Ui.Answer(Ui.Press("Yes"));
                Ui.Click(main, "btnSair");
                Ui.Pump(() => !main.Visible);

                // Sair closes with Retry, not OK or Cancel, and clears Sessao.Licenca along with
                // the session.
                Assert.Equal(DialogResult.Retry, main.DialogResult);
                Assert.False(Sessao.IsAuthenticated);
                Assert.Null(Sessao.Licenca);
            }
        }

        [Fact]
        public void A_missing_licence_block_never_reads_as_valid()
        {
            // A null block reads as an expired DEMO, so a missing licence never passes as Ok.
            LicenseStatus status = LicenseStatus.FromApi(null);
            Assert.False(status.Ok);
            Assert.Equal("DEMO expirada", status.TitleSuffix());

            // The day count picks the singular for 1 and the plural otherwise: 1 gives "dia
            // restante", 5 gives "dias restantes".
            Assert.Equal("PRO 1 dia restante", LicenseStatus.FromApi(new LicencaInfo { Ok = true, Label = "PRO", DiasRestantes = 1 }).TitleSuffix());
            Assert.Equal("PRO 5 dias restantes", LicenseStatus.FromApi(new LicencaInfo { Ok = true, Label = "PRO", DiasRestantes = 5 }).TitleSuffix());
            // Expirada wins over a positive DiasRestantes: 5 days left with Expirada set still
            // gives "PRO expirada".
            Assert.Equal("PRO expirada", LicenseStatus.FromApi(new LicencaInfo { Label = "PRO", Expirada = true, DiasRestantes = 5 }).TitleSuffix());
        }
    }
}
