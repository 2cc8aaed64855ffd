using System;
using System.Windows.Forms;

namespace Lorvevex
{
    internal static class Program
    {
        /// <summary>
        /// The login window first; on OK, the main window. Sair closes the main window with Retry,
        /// which goes back to the login window; any other close ends the program.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            while (true)
            {
                using (var login = new LoginForm())
                {
                    if (login.ShowDialog() != DialogResult.OK) return;
                }
                using (var main = new MainForm())
                {
                    if (main.ShowDialog() != DialogResult.Retry) return;
                }
            }
        }
    }
}
