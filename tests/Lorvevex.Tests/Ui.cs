using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Lorvevex.Api;
using Lorvevex.Config;
using Lorvevex.Licensing;
using Lorvevex.Stubs;
using Xunit;

// The tests share one settings folder, one stub server and one display, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lorvevex.Tests
{
    /// <summary>
    /// Test helpers: a private settings folder, the stub server, a message pump, and answers for
    /// the modal dialogs (file dialogs, message boxes) that the program opens.
    /// </summary>
    internal static class Ui
    {
        public const string ApiKey = "stub-vendus-key";
        public static readonly string ConfigHome = Path.Combine(Path.GetTempPath(), "lorvevex-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string WorkDir = Path.Combine(ConfigHome, "work");
        public static readonly string VendusUrl;
        public static readonly string LorvevexUrl;
        public static readonly List<string> Messages = new List<string>();

        private static readonly StubServer Server;
        private static readonly Queue<Action<Form>> Answers = new Queue<Action<Form>>();
        private static System.Windows.Forms.Timer _timer;

        static Ui()
        {
            // Before any settings class is touched: they keep their folder for the whole run.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigHome);
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Server = new StubServer(port, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "vendus-data.json"));
            Server.Start();
            VendusUrl = "http://127.0.0.1:" + port + "/ws/v1.1/";
            LorvevexUrl = "http://127.0.0.1:" + port + "/lorvevex/api/";
        }

        /// <summary>An empty settings folder, no session, the stub's addresses saved, a UI context.</summary>
        public static void Reset(bool withKey = true)
        {
            if (Directory.Exists(ConfigHome)) Directory.Delete(ConfigHome, true);
            Directory.CreateDirectory(WorkDir);
            Sessao.Clear();
            Messages.Clear();
            Answers.Clear();
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            var settings = AppSettings.Load();
            settings.ApiKey = withKey ? ApiKey : string.Empty;
            settings.BaseUrl = VendusUrl;
            settings.LorvevexApiBaseUrl = LorvevexUrl;
            settings.Save();
        }

        /// <summary>Tests begin behind the sign-in: a session as a successful login would start it.</summary>
        public static void SignIn()
        {
            Sessao.Start(new LorvevexLoginResult
            {
                Token = "test-token",
                TenantNome = "Loja Teste",
                Licenca = new LicencaInfo { Ok = true, Label = "PRO", DiasRestantes = 30 }
            });
        }

        public static void Pump(Func<bool> until, int timeoutMs = 20000)
        {
            var watch = Stopwatch.StartNew();
            while (!until())
            {
                if (watch.ElapsedMilliseconds > timeoutMs) throw new TimeoutException("The UI did not reach the expected state.");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        public static void Wait(int milliseconds)
        {
            var watch = Stopwatch.StartNew();
            Pump(() => watch.ElapsedMilliseconds >= milliseconds, milliseconds + 1000);
        }

        public static T Field<T>(object owner, string name)
        {
            for (Type t = owner.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null) return (T)f.GetValue(owner);
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        public static void Click(object owner, string buttonField)
        {
            Field<Button>(owner, buttonField).PerformClick();
        }

        /// <summary>The next modal dialog gets this answer, in the order given.</summary>
        public static void Answer(params Action<Form>[] answers)
        {
            foreach (var a in answers) Answers.Enqueue(a);
            if (_timer == null)
            {
                _timer = new System.Windows.Forms.Timer { Interval = 100 };
                _timer.Tick += (s, e) =>
                {
                    if (Answers.Count == 0) return;
                    Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible
                        && f.GetType().Namespace == "System.Windows.Forms");
                    if (dialog != null) Answers.Dequeue()(dialog);
                };
            }
            _timer.Start();
        }

        public static bool Answered => Answers.Count == 0;

        /// <summary>A file dialog: type the path and press Save or Open.</summary>
        public static Action<Form> File(string path)
        {
            return dialog =>
            {
                var controls = dialog.Controls.Cast<Control>().ToList();
                controls.OfType<ComboBox>().First(c => c.DropDownStyle != ComboBoxStyle.DropDownList).Text = path;
                controls.OfType<Button>().First(b => b.Text == "Save" || b.Text == "Open").PerformClick();
            };
        }

        /// <summary>A message box: note its text and press the button.</summary>
        public static Action<Form> Press(string button)
        {
            return dialog =>
            {
                Messages.Add((string)dialog.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog));
                dialog.Controls.OfType<Button>().First(b => b.Text == button).PerformClick();
            };
        }

        public static string PdfText(string path)
        {
            var psi = new ProcessStartInfo("pdftotext", "-layout \"" + path + "\" -")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                StandardOutputEncoding = System.Text.Encoding.UTF8
            };
            using (var p = Process.Start(psi))
            {
                string text = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return text;
            }
        }
    }
}
