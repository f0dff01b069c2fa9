/*
 * Tests the update check and patch download against a small HTTP server that the test starts on
 * localhost. Each test class instance picks a free port, starts an HttpListener on it, and serves
 * requests on a background thread, handing each request to the thread pool. Query sets the reply
 * the server will give, then fills an Autopatch and asks for the version. The server records the
 * query string so the tests can check it. The progress dialog is also tested alone, fed byte
 * counts directly.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace AutorunApp.Tests
{
    /// <summary>
    /// Against an update server on localhost: m_strAnswer answers the version query, /patch.exe
    /// is served slowly, /small.exe (2 KB) at once, anything else is missing.
    /// </summary>
    public class AutopatchTests : IDisposable
    {
        readonly HttpListener m_Listener = new HttpListener();
        readonly string m_strServer;
        /// <summary>
        /// Written by the test before each query and read by the server's pool thread when it
        /// builds the reply.
        /// </summary>
        string m_strAnswer;
        /// <summary>
        /// Set by the server from the last /autopatch request, so the test can read it back once
        /// QueryVersion has returned.
        /// </summary>
        string m_strQuery;

        public AutopatchTests()
        {
            Directory.SetCurrentDirectory(Launcher.Src);
            Program.m_DB = new DB("..\\Data\\Strings.xml");
            Program.m_DB.SetLanguage("english");
            // Port comes from FreePort, so tests running side by side do not clash on one fixed
            // port.
            m_strServer = "http://localhost:" + FreePort() + "/";
            m_Listener.Prefixes.Add(m_strServer);
            m_Listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            // Closing the listener makes the blocked GetContext in Serve throw, and that ends the
            // server thread.
            m_Listener.Close();
        }

        static int FreePort()
        {
            // Port 0 lets the operating system pick an unused port. The listener is stopped at
            // once, so the port is free again, and nothing is listening on it, when it is
            // returned.
            TcpListener tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();
            return port;
        }

        void Serve()
        {
            try
            {
                while (true)
                {
                    HttpListenerContext context = m_Listener.GetContext();
                    // Each request goes to the thread pool, so the slow /patch.exe stream cannot
                    // hold up a version query made meanwhile.
                    ThreadPool.QueueUserWorkItem(_ => Answer(context));
                }
            }
            catch (Exception) { }
        }

        void Answer(HttpListenerContext context)
        {
            HttpListenerResponse resp = context.Response;
            try
            {
                if (context.Request.Url.AbsolutePath == "/autopatch")
                {
                    m_strQuery = context.Request.Url.Query;
                    byte[] body = System.Text.Encoding.ASCII.GetBytes(m_strAnswer);
                    // The length is set before the body is written, so the client knows where the
                    // reply ends.
                    resp.ContentLength64 = body.Length;
                    resp.OutputStream.Write(body, 0, body.Length);
                }
                else if (context.Request.Url.AbsolutePath == "/patch.exe")
                {
                    // 1 MB in 8 KB pieces, 50 ms apart: the download lasts long enough to cancel.
                    resp.ContentLength64 = 1024 * 1024;
                    byte[] piece = new byte[8192];
                    // 128 pieces of 8192 bytes give 1,048,576 bytes, matching ContentLength64. At
                    // 50 ms a piece, the whole stream takes about 6.4 s.
                    for (int i = 0; i < 128; i++)
                    {
                        resp.OutputStream.Write(piece, 0, piece.Length);
                        resp.OutputStream.Flush();
                        Thread.Sleep(50);
                    }
                }
                else if (context.Request.Url.AbsolutePath == "/small.exe")
                {
                    resp.ContentLength64 = 2048;
                    resp.OutputStream.Write(new byte[2048], 0, 2048);
                }
                else
                    resp.StatusCode = 404;
                // Exceptions are swallowed, so a client that cancels mid-stream and breaks a write
                // only ends this request.
                resp.Close();
            }
            catch (Exception) { }
        }

        /// <summary>Fills Autopatch as LoadXML does for an installed game, then queries.</summary>
        Autopatch Query(string strURL, string strAnswer)
        {
            // Must be set before QueryVersion, because the server reads it while answering that
            // call.
            m_strAnswer = strAnswer;
            Autopatch autopatch = new Autopatch();
            autopatch.IsInstalled = true;
            autopatch.URL = strURL;
            autopatch.Game = "ExampleGame";
            autopatch.Version = "1.0.0.0";
            autopatch.Protection = "none";
            autopatch.Master = "example";
            autopatch.Comments = "stand-in";
            autopatch.QueryVersion();
            return autopatch;
        }

        string Download(string strFile)
        {
            // The download node points back at this server, so the file named here decides which
            // branch of Answer serves it.
            return "<autopatch><download mandatory=\"0\" file=\"" + m_strServer + strFile + "\"/></autopatch>";
        }

        [Fact]
        public void UpdateIsOfferedOnlyWhenServerHasAReachableDownload()
        {
            // IsUpdated is false when the server offers a download it can reach. The recorded
            // query string shows the parameter order: game, protection, version, master, comments.
            Assert.False(Query(m_strServer + "autopatch", Download("patch.exe")).IsUpdated());
            Assert.Equal("?game=ExampleGame&protection=none&version=1.0.0.0&master=example&comments=stand-in", m_strQuery);

            // A URL that has arguments already gets the others after "&".
            Assert.True(Query(m_strServer + "autopatch?lang=en", "<autopatch/>").IsUpdated());
            Assert.Equal("?lang=en&game=ExampleGame&protection=none&version=1.0.0.0&master=example&comments=stand-in", m_strQuery);
            // A download that answers 404 counts as up to date, so no update is offered.
            Assert.True(Query(m_strServer + "autopatch", Download("missing.exe")).IsUpdated());
            // A fresh free port has no listener, so the query cannot connect and the game is also
            // treated as up to date.
            Assert.True(Query("http://localhost:" + FreePort() + "/autopatch", Download("patch.exe")).IsUpdated());
        }

        [Fact]
        public void DownloadShowsProgressAndCancelDeletesPartialFile()
        {
            Autopatch autopatch = Query(m_strServer + "autopatch", Download("patch.exe"));
            Assert.False(autopatch.IsUpdated());

            // The download lands in the user's personal folder under the file's own name, so this
            // is the path to watch for partial data.
            string partial = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "patch.exe");
            string shownFile = null;
            DateTime deadline = DateTime.Now.AddSeconds(30);
            // A Forms timer ticks on this thread only while a message loop runs, so its Tick can
            // fire only while DownloadAndInstall keeps the dialog up.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                // Cancels once the download has begun; past the deadline, so that a stalled
                // download fails the test instead of waiting for ever.
                ProgressForm form = Application.OpenForms.OfType<ProgressForm>().FirstOrDefault();
                // && binds tighter than ||, so this reads form shown and (partial file non-empty
                // or deadline passed).
                if (form != null && (File.Exists(partial) && new FileInfo(partial).Length > 0 || DateTime.Now > deadline))
                {
                    timer.Stop();
                    // The label is read before the cancel click, while the form still exists.
                    shownFile = form.Controls["labelFile"].Text;
                    ((Button)form.CancelButton).PerformClick();
                }
            };
            timer.Start();

            autopatch.DownloadAndInstall("/SP- /SILENT");

            Assert.Equal("patch.exe", shownFile);
            // After cancelling, no partial file may be left behind.
            Assert.False(File.Exists(partial));

            // A full disk fails the last write, after the last progress: the patch is not run.
            string full = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "small.exe");
            // Linking the target to /dev/full makes every write to it fail with no space left. The
            // test then only checks that DownloadAndInstall returns without throwing.
            symlink("/dev/full", full);
            try
            {
                autopatch = Query(m_strServer + "autopatch", Download("small.exe"));
                Assert.False(autopatch.IsUpdated());
                autopatch.DownloadAndInstall("/SP- /SILENT");
            }
            finally
            {
                // Removes the link even if the download throws, so later runs do not write to
                // /dev/full.
                File.Delete(full);
            }
        }

        [DllImport("libc")]
        static extern int symlink(string target, string link);

        [Fact]
        public void ProgressShowsStatusAndClosesWhenComplete()
        {
            ProgressForm form = new ProgressForm();
            form.Show();
            Assert.Equal("Cancel", form.Controls["buttonCancel"].Text);

            form.UpdateProgress("patch.exe", 2048, 4096);
            Assert.Equal("patch.exe", form.Controls["labelFile"].Text);
            // 2048 of 4096 bytes is 50 percent.
            Assert.Equal(50, ((ProgressBar)form.Controls["DownloadProgressBar"]).Value);
            Assert.StartsWith("2 KB of 4 KB at ", form.Controls["labelStatus"].Text);
            // No unreplaced ${...} placeholder may be left in the status text.
            Assert.DoesNotContain("${", form.Controls["labelStatus"].Text);
            Assert.NotEqual(DialogResult.OK, form.DialogResult);

            // Within the last partial kilobyte the download goes on.
            form.UpdateProgress("patch.exe", 4096, 4196);
            // In whole kilobytes, 4096 and 4196 both come to 4 KB, yet the form stays open.
            // Completion goes by exact bytes, not rounded kilobytes.
            Assert.NotEqual(DialogResult.OK, form.DialogResult);

            form.UpdateProgress("patch.exe", 4196, 4196);
            Assert.Equal(DialogResult.OK, form.DialogResult);
            // On completion, the form sets its result to OK and disposes itself.
            Assert.True(form.IsDisposed);

            // A download under 1 KB closes too.
            ProgressForm small = new ProgressForm();
            small.Show();
            // 500 bytes is 0 whole kilobytes; reaching the total still closes the form.
            small.UpdateProgress("patch.exe", 500, 500);
            Assert.Equal(DialogResult.OK, small.DialogResult);
        }
    }
}
