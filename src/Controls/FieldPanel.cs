using System.Drawing;
using System.Windows.Forms;

namespace Lorvevex.Controls
{
    /// <summary>
    /// Caixa com borda na cor BorderColor que aloja um único TextBox ou DateTimePicker, ajustado
    /// ao seu interior. Com ClipChildBorder, a borda própria do controlo fica fora da área visível.
    /// </summary>
    public class FieldPanel : BorderPanel
    {
        private const int Inset = 6;
        private bool _clipChildBorder;

        public FieldPanel()
        {
            Padding = new Padding(Inset, 0, Inset, 0);
        }

        public bool ClipChildBorder
        {
            get { return _clipChildBorder; }
            set { _clipChildBorder = value; PerformLayout(); }
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            PerformLayout();
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            if (Controls.Count == 0) return;
            Control child = Controls[0];
            if (_clipChildBorder)
            {
                // The child is widened past the panel's border and its own 2 px border is cut off by
                // its Region, so only the panel's border shows.
                child.Bounds = new Rectangle(-1, (Height - child.Height) / 2, Width + 2, child.Height);
                child.Region = new Region(new Rectangle(2, 2, child.Width - 4, child.Height - 4));
            }
            else
            {
                child.Bounds = new Rectangle(Inset, (Height - child.Height) / 2, Width - 2 * Inset, child.Height);
            }
        }
    }
}
