/*
 * A borderless base window that draws its own title strip and answers the system's size and
 * hit-test queries itself, so the window can still be dragged, resized and maximized. The
 * constructor lays a panel across the top, puts the logo and three caption buttons on it, and pins
 * the buttons to the right edge. WndProc intercepts two messages. For WM_GETMINMAXINFO it limits
 * the maximized rectangle to the monitor's working area. For WM_NCHITTEST it reports resize edges
 * within a thin border in the normal state, the caption for bare title-panel area, and the client
 * area over the caption buttons.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Lorvevex.Controls
{
    /// <summary>
    /// Base window for the application. Replaces the system caption bar with a
    /// fully custom title bar (dark blue, matching the design) while keeping
    /// native resize behavior through <see cref="WndProc"/>.
    /// </summary>
    public class ChromeForm : Form
    {
        /// <summary>
        /// Used as the form's top padding, the title panel's height and each caption button's
        /// height.
        /// </summary>
        protected const int TitleBarHeight = 40;
        /// <summary>
        /// Width in client pixels of the band along each edge that reports a resize hit.
        /// </summary>
        private const int ResizeBorder = 6;

        protected readonly Panel TitleBar;
        protected readonly PictureBox LogoBox;
        protected readonly FlatButton BtnMinimize;
        protected readonly FlatButton BtnMaximizeRestore;
        protected readonly FlatButton BtnClose;

        /// <summary>
        /// Win32 message ids and the hit-test codes that WndProc returns.
        /// </summary>
        private const int WM_GETMINMAXINFO = 0x0024;
        private const int WM_NCHITTEST = 0x0084;
        private const int HTCLIENT = 0x01;
        private const int HTCAPTION = 0x02;
        private const int HTLEFT = 10;
        private const int HTRIGHT = 11;
        private const int HTTOP = 12;
        private const int HTTOPLEFT = 13;
        private const int HTTOPRIGHT = 14;
        private const int HTBOTTOM = 15;
        private const int HTBOTTOMLEFT = 16;
        private const int HTBOTTOMRIGHT = 17;

        public ChromeForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            BackColor = Theme.Blue;
            // The top padding keeps content docked to the form below the title panel.
            Padding = new Padding(0, TitleBarHeight, 0, 0);

            // The width is taken from ClientSize at construction; the Right anchor keeps the panel
            // stretched to the form's width after resizes.
            TitleBar = new Panel
            {
                BackColor = Theme.Blue,
                Location = new Point(0, 0),
                Size = new Size(ClientSize.Width, TitleBarHeight),
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
            };

            LogoBox = new PictureBox
            {
                SizeMode = PictureBoxSizeMode.Zoom,
                BackColor = Color.Transparent,
                Size = new Size(112, 26),
                Location = new Point(18, 7),
                Image = Assets.Load("logo_white.png"),
            };
            TitleBar.Controls.Add(LogoBox);

            BtnClose = CreateCaptionButton("✕", Theme.Danger);
            BtnMaximizeRestore = CreateCaptionButton("□", Theme.BlueDark);
            BtnMinimize = CreateCaptionButton("–", Theme.BlueDark);

            BtnClose.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            BtnMaximizeRestore.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            BtnMinimize.Anchor = AnchorStyles.Top | AnchorStyles.Right;

            // Each button is 46 wide, so the buttons sit side by side from the right edge: with a
            // 300-pixel panel, close is at x=254, maximize at 208 and minimize at 162.
            BtnClose.Location = new Point(TitleBar.Width - 46, 0);
            BtnMaximizeRestore.Location = new Point(TitleBar.Width - 92, 0);
            BtnMinimize.Location = new Point(TitleBar.Width - 138, 0);

            BtnClose.Click += (s, e) => Close();
            BtnMaximizeRestore.Click += (s, e) => ToggleMaximizeRestore();
            BtnMinimize.Click += (s, e) => WindowState = FormWindowState.Minimized;

            TitleBar.Controls.Add(BtnMinimize);
            TitleBar.Controls.Add(BtnMaximizeRestore);
            TitleBar.Controls.Add(BtnClose);

            // Adding the panel directly to the form is what lets GetChildAtPoint in WndProc find
            // it.
            Controls.Add(TitleBar);
        }

        /// <summary>
        /// The hover colour is set by the caller: Danger for close, BlueDark for the other two.
        /// TabStop false keeps the buttons out of keyboard tab order.
        /// </summary>
        private FlatButton CreateCaptionButton(string glyph, Color hoverColor)
        {
            return new FlatButton
            {
                Size = new Size(46, TitleBarHeight),
                BackColor = Theme.Blue,
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 10.5f, FontStyle.Regular),
                Text = glyph,
                Cursor = Cursors.Hand,
                TabStop = false,
                FlatAppearance = { MouseOverBackColor = hoverColor },
            };
        }

        /// <summary>
        /// Only Maximized maps to Normal, so calling this while minimized maximizes the window.
        /// </summary>
        protected void ToggleMaximizeRestore()
        {
            WindowState = WindowState == FormWindowState.Maximized
                ? FormWindowState.Normal
                : FormWindowState.Maximized;
        }

        /// <summary>
        /// Handled cases set m.Result and return without calling base. Every other message, and any
        /// hit outside the border band and the title panel, falls through to base.WndProc.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // Keep the maximized window constrained to the working area so it
            // does not cover the taskbar.
            if (m.Msg == WM_GETMINMAXINFO)
            {
                // LParam points to a system-owned MINMAXINFO. It is copied out here, edited, then
                // written back below.
                MINMAXINFO mmi = (MINMAXINFO)Marshal.PtrToStructure(m.LParam, typeof(MINMAXINFO));
                Screen screen = Screen.FromHandle(Handle);
                Rectangle work = screen.WorkingArea;
                Rectangle bounds = screen.Bounds;

                // ptMaxPosition is relative to the monitor's origin. For example, a 40-pixel
                // taskbar along the top of a monitor at (0,0) gives a Y position of 40 and a
                // height of the screen height minus 40.
                mmi.ptMaxPosition.X = work.Left - bounds.Left;
                mmi.ptMaxPosition.Y = work.Top - bounds.Top;
                mmi.ptMaxSize.X = work.Width;
                mmi.ptMaxSize.Y = work.Height;

                Marshal.StructureToPtr(mmi, m.LParam, true);
                // Returning zero marks the message as processed.
                m.Result = IntPtr.Zero;
                return;
            }

            if (m.Msg == WM_NCHITTEST)
            {
                // Read through Int64: a 64-bit process may get the packed value zero-extended,
                // which ToInt32 would refuse with an overflow when Y is negative.
                int lParam = unchecked((int)m.LParam.ToInt64());
                // Each 16-bit half is a signed screen coordinate; the short cast keeps negative
                // values from monitors left of or above the primary one, so 0xFFF6 becomes -10.
                int screenX = (short)(lParam & 0xFFFF);
                int screenY = (short)((lParam >> 16) & 0xFFFF);
                Point client = PointToClient(new Point(screenX, screenY));

                // Resize from edges when not maximized.
                if (WindowState == FormWindowState.Normal)
                {
                    // With no border style the client area is the whole window, so the band is its
                    // inner edge: with an 800-pixel width, right is true from X=794. The top band
                    // overlaps the title panel, so resizing wins over dragging there.
                    bool left = client.X <= ResizeBorder;
                    bool right = client.X >= ClientSize.Width - ResizeBorder;
                    bool top = client.Y <= ResizeBorder;
                    bool bottom = client.Y >= ClientSize.Height - ResizeBorder;

                    // Corners are tested before single edges so a point inside two bands gets the
                    // diagonal resize code.
                    if (top && left) { m.Result = (IntPtr)HTTOPLEFT; return; }
                    if (top && right) { m.Result = (IntPtr)HTTOPRIGHT; return; }
                    if (bottom && left) { m.Result = (IntPtr)HTBOTTOMLEFT; return; }
                    if (bottom && right) { m.Result = (IntPtr)HTBOTTOMRIGHT; return; }
                    if (left) { m.Result = (IntPtr)HTLEFT; return; }
                    if (right) { m.Result = (IntPtr)HTRIGHT; return; }
                    if (top) { m.Result = (IntPtr)HTTOP; return; }
                    if (bottom) { m.Result = (IntPtr)HTBOTTOM; return; }
                }

                // Drag the window by the title bar empty area.
                Control child = GetChildAtPoint(client);
                // GetChildAtPoint sees only direct children, so the panel's own children need the
                // second lookup below.
                if (child == TitleBar)
                {
                    Point inTitle = TitleBar.PointToClient(PointToScreen(client));
                    Control target = TitleBar.GetChildAtPoint(inTitle);
                    // The buttons report HTCLIENT so their clicks still arrive. Any other point on
                    // the panel, the logo included, reports HTCAPTION and drags the window.
                    if (target == BtnMinimize || target == BtnMaximizeRestore || target == BtnClose)
                    {
                        m.Result = (IntPtr)HTCLIENT;
                        return;
                    }

                    m.Result = (IntPtr)HTCAPTION;
                    return;
                }
            }

            base.WndProc(ref m);
        }

        // Minimal native structures to implement WM_GETMINMAXINFO.
        private struct POINT
        {
            public int X;
            public int Y;
        }

        /// <summary>
        /// The fields are marshalled in declaration order, so this order must match the native
        /// MINMAXINFO layout.
        /// </summary>
        private struct MINMAXINFO
        {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        }
    }
}
