using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Lorvevex.Native
{
    /// <summary>
    /// Define ícones diferentes para a barra de título (pequeno) e para a barra de tarefas (grande)
    /// com WM_SETICON. Onde essa API não existe (Mono) não faz nada.
    /// </summary>
    internal static class WindowIcon
    {
        private const int WM_SETICON = 0x0080;
        private const int ICON_SMALL = 0;
        private const int ICON_BIG = 1;

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        public static void Apply(Form form, Icon titleBarIcon, Icon taskbarIcon)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT || !form.IsHandleCreated) return;
            try
            {
                if (titleBarIcon != null)
                    SendMessage(form.Handle, WM_SETICON, (IntPtr)ICON_SMALL, titleBarIcon.Handle);
                if (taskbarIcon != null)
                    SendMessage(form.Handle, WM_SETICON, (IntPtr)ICON_BIG, taskbarIcon.Handle);
            }
            catch (DllNotFoundException) { }
            catch (EntryPointNotFoundException) { }
        }
    }
}
