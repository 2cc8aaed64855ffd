using System.Drawing;
using System.Windows.Forms;

namespace Lorvevex.Controls
{
    /// <summary>
    /// Painel com uma borda de 1 pixel na cor BorderColor.
    /// </summary>
    public class BorderPanel : Panel
    {
        private Color _borderColor = Color.Gray;

        public BorderPanel()
        {
            BackColor = Color.White;
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
        }

        public Color BorderColor
        {
            get { return _borderColor; }
            set { _borderColor = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (var pen = new Pen(_borderColor))
                e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
        }
    }
}
