using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Lorvevex.Native
{
    /// <summary>
    /// Pinta a barra de título nativa com as cores da aplicação através do DWM (Windows 11). Onde
    /// essa API não existe (Windows antigo, Mono) não faz nada.
    /// </summary>
    internal static class DwmTitleBar
    {
        private const int DWMWA_CAPTION_COLOR = 35;
        private const int DWMWA_TEXT_COLOR = 36;

        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attribute, ref int value, int size);

        public static void Apply(Form form, Color caption, Color text)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT || !form.IsHandleCreated) return;
            try
            {
                int captionRef = ToColorRef(caption);
                int textRef = ToColorRef(text);
                DwmSetWindowAttribute(form.Handle, DWMWA_CAPTION_COLOR, ref captionRef, sizeof(int));
                DwmSetWindowAttribute(form.Handle, DWMWA_TEXT_COLOR, ref textRef, sizeof(int));
            }
            catch (DllNotFoundException) { }
            catch (EntryPointNotFoundException) { }
        }

        // COLORREF is 0x00BBGGRR.
        private static int ToColorRef(Color c)
        {
            return c.R | (c.G << 8) | (c.B << 16);
        }
    }
}
