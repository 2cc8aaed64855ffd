using System;
using System.Drawing;
using System.Windows.Forms;

namespace Lorvevex.Controls
{
    /// <summary>
    /// Barra de carregamento fina: enquanto houver pelo menos um Begin sem o seu End, um segmento
    /// na cor BarColor percorre a faixa na cor TrackColor. Begin e End aninham-se.
    /// </summary>
    public class LoadingBar : Control
    {
        private readonly Timer _timer;
        private int _depth;
        private int _offset;

        public Color TrackColor { get; set; }
        public Color BarColor { get; set; }

        public LoadingBar()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            TrackColor = Color.LightGray;
            BarColor = Color.SteelBlue;
            _timer = new Timer { Interval = 30 };
            _timer.Tick += (s, e) => { _offset = (_offset + 8) % Math.Max(1, Width + Width / 3); Invalidate(); };
        }

        private bool IsBusy => _depth > 0;

        public void Begin()
        {
            _depth++;
            if (_depth == 1)
            {
                _offset = 0;
                _timer.Start();
                Invalidate();
            }
        }

        /// <summary>
        /// An End without a matching Begin is ignored, so the count never goes below zero.
        /// </summary>
        public void End()
        {
            if (_depth == 0) return;
            _depth--;
            if (_depth == 0)
            {
                _timer.Stop();
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Idle, the bar takes its parent's colour and shows nothing.
            e.Graphics.Clear(IsBusy ? TrackColor : (Parent != null ? Parent.BackColor : BackColor));
            if (!IsBusy) return;
            int barWidth = Math.Max(1, Width / 3);
            using (var brush = new SolidBrush(BarColor))
                e.Graphics.FillRectangle(brush, _offset - barWidth, 0, barWidth, Height);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
