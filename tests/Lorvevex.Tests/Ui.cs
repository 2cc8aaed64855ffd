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
        private static readonly Queue<Step> Answers = new Queue<Step>();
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

        /// <summary>Raises a private event handler of a form or panel, as its control would.</summary>
        public static void Raise(object owner, string handler, EventArgs args)
        {
            owner.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(owner, new object[] { null, args });
        }

        /// <summary>One answer: what the open dialog must show before it is given.</summary>
        public class Step
        {
            public Func<Form, bool> Ready;
            public Action<Form> Act;
        }

        /// <summary>
        /// The next modal dialogs get these answers, in the order given. Each answer runs on its
        /// own turn of the message loop, so a dialog that it opens gets the next answer.
        /// </summary>
        public static void Answer(params Step[] steps)
        {
            foreach (var step in steps) Answers.Enqueue(step);
            if (_timer == null)
            {
                _timer = new System.Windows.Forms.Timer { Interval = 100 };
                _timer.Tick += (s, e) =>
                {
                    if (Answers.Count == 0) return;
                    Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                    if (dialog == null || !Answers.Peek().Ready(dialog)) return;
                    Action<Form> act = Answers.Dequeue().Act;
                    dialog.BeginInvoke((Action)(() => act(dialog)));
                };
            }
            _timer.Start();
        }

        public static bool Answered => Answers.Count == 0;

        /// <summary>Acts on the program's own dialog of that name once it is ready.</summary>
        public static Step On(string formName, Action<Form> act, Func<Form, bool> ready = null)
        {
            return new Step { Ready = f => f.Name == formName && (ready == null || ready(f)), Act = act };
        }

        /// <summary>A file dialog: type the path and press Save or Open.</summary>
        public static Step File(string path)
        {
            return new Step
            {
                Ready = f => f.GetType().Name == "DialogForm",
                Act = dialog =>
                {
                    var controls = dialog.Controls.Cast<Control>().ToList();
                    controls.OfType<ComboBox>().First(c => c.DropDownStyle != ComboBoxStyle.DropDownList).Text = path;
                    controls.OfType<Button>().First(b => b.Text == "Save" || b.Text == "Open").PerformClick();
                }
            };
        }

        /// <summary>A message box: note its text and press the button.</summary>
        public static Step Press(string button)
        {
            return new Step
            {
                Ready = f => f.GetType().Name == "MessageBoxForm",
                Act = dialog =>
                {
                    Messages.Add((string)dialog.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog));
                    dialog.Controls.OfType<Button>().First(b => b.Text == button).PerformClick();
                }
            };
        }

        /// <summary>A small PNG in the work folder, for a store's logo.</summary>
        public static string Logo(string name)
        {
            string path = Path.Combine(WorkDir, name);
            using (var bmp = new System.Drawing.Bitmap(30, 30))
            {
                using (var g = System.Drawing.Graphics.FromImage(bmp)) g.Clear(System.Drawing.Color.Green);
                bmp.Save(path, System.Drawing.Imaging.ImageFormat.Png);
            }
            return path;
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
