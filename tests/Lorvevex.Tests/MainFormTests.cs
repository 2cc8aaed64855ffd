/*
 * Drives MainForm after sign-in: its title joins the app name, the tenant and the licence suffix,
 * the connection label reads Online with a key and Offline without one, the section buttons swap
 * which panel is visible, and the Entrada panel lists stored StockBatch history as soon as it
 * opens. That history is then filtered by store when a key is set and by date when it is not.
 */
using System.Linq;
using System.Windows.Forms;
using Lorvevex.Panels;
using Lorvevex.Stock;
using Xunit;

namespace Lorvevex.Tests
{
    public class MainFormTests
    {
        [Fact]
        public void Shows_tenant_and_licence_goes_online_and_switches_sections()
        {
            Ui.Reset();
            Ui.SignIn();
            using (var main = new MainForm())
            {
                main.Show();
                // The title carries the tenant name and the licence suffix from
                // LicenseStatus.TitleSuffix, here PRO with 30 days.
                Assert.Equal("Lorvevex - Loja Teste - PRO 30 dias restantes", main.Text);
                var status = Ui.Field<Label>(main, "lblConnectionStatus");
                Ui.Pump(() => status.Text == "Online");
                // The status sits at the right end of the docked status bar, not past the window's edge.
                Assert.InRange(status.Right, main.ClientSize.Width - 100, Ui.Field<Panel>(main, "pnlStatusBar").ClientSize.Width);

                // Entrada is the section on open, with the stock panel visible before any button
                // is pressed.
                var title = Ui.Field<Label>(main, "lblSectionTitle");
                Assert.Equal("Entrada", title.Text);
                Assert.True(Ui.Field<PanelStock>(main, "_panelStock").Visible);
                Ui.Click(main, "btnProdutos");
                Assert.Equal("Produtos", title.Text);
                Assert.True(Ui.Field<PanelProdutos>(main, "_panelProdutos").Visible);
                Ui.Click(main, "btnConfiguracao");
                Assert.Equal("Configuração", title.Text);
                Assert.True(Ui.Field<PanelConfiguracao>(main, "_panelConfiguracao").Visible);
                // Choosing another section hides the stock panel as well as showing the chosen
                // one.
                Assert.False(Ui.Field<PanelStock>(main, "_panelStock").Visible);
            }
        }

        [Fact]
        public void Without_a_key_the_status_stays_offline()
        {
            Ui.Reset(withKey: false);
            Ui.SignIn();
            using (var main = new MainForm())
            {
                main.Show();
                Ui.Wait(300);
                // Without a key the label still reads Offline after the wait, and the stock panel
                // shows its pnlWarning.
                Assert.Equal("Offline", Ui.Field<Label>(main, "lblConnectionStatus").Text);
                Assert.True(Ui.Field<Panel>(Ui.Field<PanelStock>(main, "_panelStock"), "pnlWarning").Visible);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Entrada_lists_the_stored_history_as_soon_as_it_opens(bool withKey)
        {
            Ui.Reset(withKey);
            Ui.SignIn();
            // Two batches are stored: the second has a CreatedAt in 2020 and an XX-99 line built
            // with success false.
            StockBatchStore.Add(Batches.Make(11, "Loja Principal", 1, Batches.Line("AH-52", 2, 450)));
            StockBatch older = Batches.Make(12, "Loja Baixa", 2, Batches.Line("OL-01", 1, 180), Batches.Line("XX-99", 1, null, false));
            older.CreatedAt = new System.DateTime(2020, 1, 15, 10, 30, 0);
            StockBatchStore.Add(older);
            using (var main = new MainForm())
            {
                main.Show();
                var panel = Ui.Field<PanelStock>(main, "_panelStock");
                var grid = Ui.Field<DataGridView>(panel, "dgvHistorico");
                Assert.Equal(2, grid.Rows.Count);
                // Row 1 is the second stored batch; its document number takes the current year,
                // not the 2020 CreatedAt, and Falhas counts its one failed line as "1".
                Assert.Equal("Entrada 2/" + System.DateTime.Now.Year, grid.Rows[1].Cells["Documento"].Value);
                Assert.Equal("1", grid.Rows[1].Cells["Falhas"].Value);

                if (withKey)
                {
                    var lojas = Ui.Field<ComboBox>(panel, "cboLojaFiltro");
                    // With a key the store filter fills to four entries, Todas plus three stores;
                    // Armazém Matola appears though no stored batch names it, so the list is not
                    // built from history alone.
                    Ui.Pump(() => lojas.Items.Count == 4);
                    Assert.Equal(new[] { "Todas", "Armazém Matola", "Loja Baixa", "Loja Principal" }, lojas.Items.Cast<string>());
                    // Filling the combo leaves Todas selected, so both rows remain until Loja
                    // Baixa narrows the grid to its single batch.
                    Assert.Equal(2, grid.Rows.Count);
                    lojas.SelectedItem = "Loja Baixa";
                    Assert.Equal(1, grid.Rows.Count);
                }
                else
                {
                    var data = Ui.Field<DateTimePicker>(panel, "dtpData");
                    // Checking the picker turns the date filter on: only the batch whose CreatedAt
                    // falls on the chosen day remains, its Data shown as day/month/year
                    // hours:minutes.
                    data.Checked = true;
                    data.Value = new System.DateTime(2020, 1, 15);
                    Assert.Equal(new object[] { "15/01/2020 10:30" }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["Data"].Value));
                    // Refreshing the history keeps the date filter, so the grid still holds one
                    // row.
                    Ui.Click(panel, "btnActualizarHistorico");
                    Assert.Equal(1, grid.Rows.Count);
                }
            }
        }
    }
}
