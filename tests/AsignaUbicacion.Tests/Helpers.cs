using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AsignaUbicacion.Tests
{
    /// <summary>Runs the program's windows and answers their message boxes as a user would.</summary>
    static class Ui
    {
        /// <summary>
        /// Runs the action with a timer that answers each message box with the button named
        /// answer (or its only button) and records "caption: text"; step runs once, as soon as
        /// ready is true, and must not wait on a message box. Throws when the action has not ended after 30 seconds.
        /// </summary>
        public static List<string> Capture(Action action, string answer = "OK", Func<bool> ready = null, Action step = null)
        {
            var messages = new List<string>();
            var answered = new HashSet<Form>();
            bool stepped = false, timedOut = false;
            var deadline = DateTime.Now.AddSeconds(30);
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    var box = Application.OpenForms.Cast<Form>()
                        .FirstOrDefault(f => f.GetType().Name == "MessageBoxForm" && f.Visible && !answered.Contains(f));
                    if (box != null)
                    {
                        answered.Add(box);
                        messages.Add(box.Text + ": " + Field<string>(box, "msgbox_text"));
                        var buttons = Field<Button[]>(box, "buttons").Where(b => b != null).ToList();
                        (buttons.FirstOrDefault(b => b.Text == answer) ?? buttons[0]).PerformClick();
                    }
                    else if (DateTime.Now > deadline)
                    {
                        timedOut = true;
                        timer.Stop();
                        Application.Exit();
                    }
                    else if (!stepped && ready != null && ready())
                    {
                        stepped = true;
                        step();
                    }
                };
                timer.Start();
                try { action(); }
                finally { SynchronizationContext.SetSynchronizationContext(previous); }
            }
            if (timedOut) throw new TimeoutException("Sin terminar; mensajes: " + string.Join(" | ", messages));
            return messages;
        }

        /// <summary>Creates and runs the main window as Program.Main does.</summary>
        public static List<string> RunForm(Func<Form1> create, string answer = "OK", Action<Form1> step = null)
        {
            Form1 form = null;
            return Capture(() =>
            {
                form = create();
                if (!form.IsDisposed) Application.Run(form);
            }, answer, () => form != null && MapText(form).Contains("allowMarking"),
               // Mono fires no timer tick while its handler runs, so the step, which may open
               // message boxes, runs after the tick.
               () => form.BeginInvoke(new Action(() => step?.Invoke(form))));
        }

        /// <summary>What the WebView2 stand-in shows: the address, then the last message posted.</summary>
        public static string MapText(Form1 form) => Field<Control>(form, "webViewMap").Text;

        public static void Click(Form1 form, string button) => Field<Button>(form, button).PerformClick();

        public static T Field<T>(object owner, string name)
            => (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
    }

    /// <summary>The sample database, through the same File DSN as the program.</summary>
    static class Db
    {
        static string Dir => AppDomain.CurrentDomain.BaseDirectory;

        public static void Reset() => Query(File.ReadAllText(Path.Combine(Dir, "sample-data.sql")));

        /// <summary>The first column of every row, joined with '|'.</summary>
        public static string Query(string sql, params object[] values)
        {
            using (var conn = new OdbcConnection("FileDSN=" + Path.Combine(Dir, "Conexion.DSN") + ";"))
            using (var cmd = new OdbcCommand(sql, conn))
            {
                foreach (var value in values) cmd.Parameters.AddWithValue("p", value);
                conn.Open();
                var rows = new List<string>();
                using (var dr = cmd.ExecuteReader())
                    while (dr.Read()) rows.Add(dr.IsDBNull(0) ? null : dr.GetString(0).Trim());
                return string.Join("|", rows);
            }
        }
    }

    /// <summary>
    /// A local HTTP server that answers every request with the same body; as the web proxy it
    /// stands in for the internet that the program checks, and it serves the update package.
    /// </summary>
    sealed class LocalHttp : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly IWebProxy _previousProxy = WebRequest.DefaultWebProxy;

        public LocalHttp(byte[] body)
        {
            _listener.Start();
            WebRequest.DefaultWebProxy = new WebProxy(Url);
            Task.Run(() => Serve(body));
        }

        public string Url => "http://127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port + "/";

        private void Serve(byte[] body)
        {
            try
            {
                while (true)
                    using (var client = _listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        var reader = new StreamReader(stream);
                        while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                        var head = System.Text.Encoding.ASCII.GetBytes(
                            "HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                        stream.Write(head, 0, head.Length);
                        stream.Write(body, 0, body.Length);
                    }
            }
            catch (Exception) { }
        }

        public void Dispose()
        {
            WebRequest.DefaultWebProxy = _previousProxy;
            _listener.Stop();
        }
    }
}
