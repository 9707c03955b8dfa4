/*
 * Shared fixtures for the UI tests. Static initialisation first serves stubs/site with Python's
 * http.server on a free loopback port and then starts a background STA thread whose message loop
 * owns a hidden form. Ui, Post and Until run code on that thread through the form's Invoke and
 * BeginInvoke. Answer and Dialog poll for modal windows, and F and Call reach private members by
 * reflection. OpenHost points App at a temporary sessions folder and the served site, shows
 * FrmMenu and waits for the tool's ready log entry.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Obsalin;

namespace Obsalin.Tests
{
    /// <summary>One window thread for all tests, the site stand-in served on loopback, and access to the forms' parts.</summary>
    public static class Harness
    {
        /// <summary>
        /// Filled from the server's stderr log, so entries appear a little after the page load that
        /// caused them.
        /// </summary>
        public static readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();
        public static readonly string Site = ServeSite();
        private static readonly Form Pump = StartWindowThread();

        /// <summary>Serves stubs/site with the README's server on a free loopback port; Requests gets each path asked.</summary>
        private static string ServeSite()
        {
            // Binding to port 0 makes the OS choose a free port; the probe is released at once so
            // that the server can bind that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // BaseDirectory is the test output folder, for example tests/bin/Debug/<framework>/.
            // Four levels up is the repository root, where stubs/site is found.
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/site");
            var server = Process.Start(new ProcessStartInfo("python3", $"-m http.server {port} --bind 127.0.0.1 -d {folder}") { UseShellExecute = false, RedirectStandardError = true });
            server.ErrorDataReceived += (s, e) =>
            {
                if (e.Data?.Contains("\"GET ") == true)
                    Requests.Enqueue(e.Data.Split(' ')[6].Split('?')[0]);
            };
            // ErrorDataReceived is raised only after asynchronous reading of stderr has been
            // started.
            server.BeginErrorReadLine();
            // Kills the server when the test process exits.
            AppDomain.CurrentDomain.ProcessExit += (s, e) => server.Kill();
            // Retries every 100 ms until a connection succeeds, so Site is returned only once the
            // server accepts connections.
            for (var client = new TcpClient(); !client.Connected; Thread.Sleep(100))
                try { client.Connect(IPAddress.Loopback, port); } catch (SocketException) { }
            return $"http://127.0.0.1:{port}/";
        }

        private static Form StartWindowThread()
        {
            Form pump = null;
            var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                pump = new Form();
                // Reading Handle creates the window, which Invoke and BeginInvoke need before any
                // test may call them.
                _ = pump.Handle;
                ready.Set();
                // Runs a message loop with no main form on this thread; IsBackground keeps the
                // thread from holding the process open.
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait();
            return pump;
        }

        /// <summary>
        /// Blocks until the function has run on the window thread, and an exception thrown there
        /// reaches the caller.
        /// </summary>
        public static T Ui<T>(Func<T> func) => (T)Pump.Invoke(func);

        public static void Ui(Action action) => Pump.Invoke(action);

        /// <summary>Runs on the window thread without waiting: for clicks that open a modal dialog.</summary>
        public static void Post(Action action) => Pump.BeginInvoke(action);

        public static void Until(Func<bool> condition, int seconds = 30)
        {
            // The condition itself is evaluated on the window thread. After the given number of
            // seconds the wait ends with a TimeoutException.
            for (var end = DateTime.Now.AddSeconds(seconds); !Ui(condition);)
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("Condition not met in " + seconds + " s");
                Thread.Sleep(100);
            }
        }

        /// <summary>Waits for a message box, clicks its button and gives its text.</summary>
        public static string Answer(string button)
        {
            string text = null;
            Until(() =>
            {
                // The box is found by its type's name and read through its fields buttons and
                // msgbox_text. While no box is open these give null, so the condition stays false
                // and polling goes on.
                var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm" && f.Visible);
                var click = (F<Button[]>(box, "buttons") ?? new Button[0]).FirstOrDefault(b => b?.Text == button);
                text = box == null ? null : F<string>(box, "msgbox_text");
                click?.PerformClick();
                return click != null;
            });
            return text;
        }

        public static T Dialog<T>() where T : Form
        {
            T form = null;
            Until(() => (form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible)) != null);
            return form;
        }

        /// <summary>A field of the object or of its bases, private ones too; default for a null object.</summary>
        public static T F<T>(object target, string name)
        {
            // The loop walks up the base types because GetField does not return private fields
            // that are declared in a base class.
            for (var type = target?.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null)
                    return (T)field.GetValue(target);
            }
            return default(T);
        }

        /// <summary>
        /// GetMethod gives null for a missing name, which makes the call fail with
        /// NullReferenceException.
        /// </summary>
        public static object Call(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);

        /// <summary>Opens the host on a fresh sessions folder (or the given one) and waits until its tool window is ready to start.</summary>
        public static FrmMenu OpenHost(string sessions = null, string page = "index.html")
        {
            // Each path ends with a separator because callers append file names to it directly, as
            // in sessions + "843_1.json".
            App.PathSessions = sessions ?? Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "obsalin-" + Guid.NewGuid())).FullName + Path.DirectorySeparatorChar;
            App.SiteUrl = Site + page + "?c=";
            var host = Ui(() =>
            {
                var menu = new FrmMenu();
                menu.Show();
                return menu;
            });
            // host.Tool or its Log may not exist yet; F then gives null, the ?. chain gives null,
            // and the comparison stays false until the entry appears.
            Until(() => F<AxLog>(host.Tool, "Log")?.Datas.Any(l => l.Message == TranslationTexts.Current.ReadyToStart) == true);
            return host;
        }

        public static void Close(FrmMenu host) => Ui(() =>
        {
            // The tool window is closed before its host; a host without a tool skips that step.
            host.Tool?.Close();
            host.Close();
        });
    }
}
