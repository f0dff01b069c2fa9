using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

// WinForms, Program.m_DB, the registry and the current directory are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AutorunApp.Tests
{
    /// <summary>
    /// Starts the launcher's Main as Program does, on the repository's Data/, and plays the
    /// installed game's part: its registry values and a copy of the stand-in game in a GameDir.
    /// </summary>
    public class Launcher : IDisposable
    {
        public const string GameKey = "Software\\ExampleStudio\\ExampleGame";
        public const string HubKey = "Software\\Renvezo\\GameCenter";

        /// <summary>The src folder of the repository: ../Data from there is Data/.</summary>
        public static readonly string Src = FindSrc();

        public readonly string m_strGameDir;

        public Launcher()
        {
            Directory.SetCurrentDirectory(Src);
            Program.m_DB = new DB("..\\Data\\Strings.xml");
            Registry.LocalMachine.DeleteSubKeyTree(GameKey, false);
            Registry.LocalMachine.DeleteSubKeyTree(HubKey, false);
            m_strGameDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(m_strGameDir);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Game.exe"), Path.Combine(m_strGameDir, "Game.exe"));
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(GameKey, false);
            Registry.LocalMachine.DeleteSubKeyTree(HubKey, false);
            Directory.Delete(m_strGameDir, true);
        }

        static string FindSrc()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Data", "Autorun.xml")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return Path.Combine(dir, "src");
        }

        /// <summary>Writes the values that an installed game leaves, less those named in skip.</summary>
        public void Install(string strLanguage, params string[] skip)
        {
            RegistryKey key = Registry.LocalMachine.CreateSubKey(GameKey);
            key.SetValue("GameExe", "Game.exe");
            key.SetValue("GameDir", m_strGameDir);
            key.SetValue("Protection", "none");
            key.SetValue("Distributor", "example");
            key.SetValue("Language", strLanguage);
            foreach (string name in skip)
                key.DeleteValue(name);
            key.Close();
        }

        /// <summary>Main as Program.Main creates it, shown so that Main_Load runs.</summary>
        public Main Open()
        {
            Main main = new Main();
            main.Show();
            return main;
        }

        /// <summary>Raises an event of the control through its protected On... method.</summary>
        public static void Raise(Control control, string strMethod, EventArgs e)
        {
            typeof(Control).GetMethod(strMethod, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
        }

        /// <summary>Raises MouseClick, the event that Main listens to.</summary>
        public static void Click(Control control)
        {
            Raise(control, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
        }

        [DllImport("libc")]
        static extern int dup(int fd);
        [DllImport("libc")]
        static extern int dup2(int fd, int fd2);
        [DllImport("libc")]
        static extern int close(int fd);

        /// <summary>
        /// Runs a click that starts the stand-in game and returns what the game printed: its
        /// version, arguments and directory, on the standard output that it inherits.
        /// </summary>
        public static string Started(Action click)
        {
            string file = Path.GetTempFileName();
            int saved = dup(1);
            using (FileStream fs = File.OpenWrite(file))
            {
                dup2((int)fs.SafeFileHandle.DangerousGetHandle(), 1);
                try { click(); }
                finally { dup2(saved, 1); close(saved); }
            }
            string text = "";
            for (int i = 0; i < 100 && !(text.Contains("directory ") && text.EndsWith("\n")); i++)
            {
                Thread.Sleep(100);
                text = File.ReadAllText(file);
            }
            File.Delete(file);
            return text;
        }
    }
}
