using System.Windows.Forms;

namespace Lorvevex.Controls
{
    /// <summary>
    /// ComboBox plano, com o aspecto dos restantes campos.
    /// </summary>
    public class FlatComboBox : ComboBox
    {
        public FlatComboBox()
        {
            FlatStyle = FlatStyle.Flat;
            BackColor = System.Drawing.Color.White;
            ForeColor = Theme.Ink;
        }
    }
}
