/*
 * Tests the launcher's main window: the -path start option, the window shape and texts, the
 * buttons read from Autorun.xml, the choice of language, and what each button starts. The class
 * inherits the helpers from Launcher that open the window, set registry values, click buttons and
 * capture what a started process reports. Each test sets up the registry and game folder it needs,
 * opens the window, acts, and disposes it.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using Xunit;

namespace AutorunApp.Tests
{
    public class LauncherTests : Launcher
    {
        [Fact]
        public void PathOptionSetsTheDirectoryThatDataIsReadFrom()
        {
            // Runs the built program under mono from the temp folder, passing -path, to see
            // whether it moves its own working directory there.
            Process proc = Process.Start(new ProcessStartInfo("mono", "\"" + typeof(Main).Assembly.Location + "\" -path \"" + Src + "\"")
            {
                UseShellExecute = false,
                WorkingDirectory = Path.GetTempPath()
            });
            try
            {
                Thread.Sleep(3000);
                // After three seconds the program must still be running, so it did not fail at
                // start-up.
                Assert.False(proc.HasExited);
                // On Linux, /proc/<pid>/cwd is a link to the process's working directory; readlink
                // prints its target.
                Process readlink = Process.Start(new ProcessStartInfo("readlink", "/proc/" + proc.Id + "/cwd")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                });
                Assert.Equal(Src, readlink.StandardOutput.ReadToEnd().Trim());
            }
            finally
            {
                proc.Kill();
            }
        }

        [Fact]
        public void WithoutGameTheWindowIsShapedAndEnglish()
        {
            Main main = Open();

            Assert.Equal("Autorun - Example Game", main.Text);
            Assert.Equal("Quit", main.buttonQuit.Text);
            Assert.Equal("Internet play", main.buttonGameCenter.Text);
            // A label absent from the strings file comes back as *missing*, not null and not an
            // exception.
            Assert.Equal("*missing*", Program.m_DB.GetLocalized("NoSuchLabel"));
            Assert.False(main.buttonPlay.Visible);

            // The background's corners are magenta: cut diagonally, 32 pixels deep.
            Assert.False(main.Region.IsVisible(0, 0));
            // Rows 0 to 31 of the left edge are cut away and row 32 is kept, so the cut is 32
            // pixels deep.
            Assert.False(main.Region.IsVisible(0, 31));
            Assert.True(main.Region.IsVisible(0, 32));
            Assert.True(main.Region.IsVisible(160, 120));
            Assert.True(main.Region.IsVisible(319, 120));
            Assert.False(main.Region.IsVisible(319, 239));

            Click(main.buttonQuit);
            Assert.True(main.IsDisposed);
        }

        [Fact]
        public void ButtonsFollowAutorunXml()
        {
            Main main = Open();
            // buttons[0] is the custom button defined in Autorun.xml, not a built-in one.
            AutorunButton custom = (AutorunButton)main.buttons[0];

            Assert.Equal("Game.exe", custom.m_strLink);
            Assert.Equal("-settings", custom.m_strArgLine);
            Assert.Equal("Settings", custom.Text);
            Assert.Equal(new Rectangle(80, 172, 160, 28), custom.Bounds);

            // Hover swaps colour and image, leaving swaps back.
            Raise(custom, "OnMouseEnter", EventArgs.Empty);
            Assert.Equal(Color.FromArgb(unchecked((int)0xFFC00000)), custom.ForeColor);
            Assert.Same(custom.m_kImageFocus, custom.Image);
            Raise(custom, "OnMouseLeave", EventArgs.Empty);
            Assert.Equal(Color.FromArgb(unchecked((int)0xFF000000)), custom.ForeColor);
            Assert.Same(custom.m_kImageNormal, custom.Image);
            main.Dispose();

            // A built-in button without a node, as ButtonOptions in the shipped file, is hidden.
            XmlDocument doc = new XmlDocument();
            doc.Load("..\\Data\\Autorun.xml");
            AutorunButton options = new AutorunButton("ButtonOptions");
            // Reading a button whose name has no node in the document hides it.
            options.ReadXML(doc, null);
            Assert.False(options.Visible);
        }

        [Fact]
        public void LanguageComesFromRegistryThenGameConfig()
        {
            // Listed and Active: used.
            Install("french");
            Main main = Open();
            Assert.True(main.buttonPlay.Visible);
            Assert.Equal("Jouer", main.buttonPlay.Text);
            Assert.Equal("Manual_fr.pdf", Manual(main));
            main.Dispose();

            // Not listed: the first active language stays.
            Install("german");
            main = Open();
            Assert.True(main.buttonPlay.Visible);
            Assert.Equal("Play", main.buttonPlay.Text);
            main.Dispose();

            // The game's own config wins, matched against LanguageGame.
            Install("english");
            // A Language attribute in the game's Config.xml overrides the English registry
            // setting.
            File.WriteAllText(Path.Combine(m_strGameDir, "Config.xml"), "<Config Language=\"fr\"/>");
            main = Open();
            Assert.Equal("Jouer", main.buttonPlay.Text);
            Assert.Equal("Manual_fr.pdf", Manual(main));
            main.Dispose();
        }

        /// <summary>The manual link that the chosen Language node gave.</summary>
        static string Manual(Main main)
        {
            // m_strManual is private, so it is read through reflection.
            return (string)typeof(Main).GetField("m_strManual", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(main);
        }

        [Fact]
        public void MissingRegistryValueLeavesGameNotInstalled()
        {
            // With Distributor passed to Install as well, the game counts as not installed. Play
            // stays hidden, while the rest of the window still loads in English.
            Install("french", "Distributor");
            Main main = Open();
            Assert.False(main.buttonPlay.Visible);
            Assert.Equal("Quit", main.buttonQuit.Text);
            main.Dispose();
        }

        [Fact]
        public void PlayWithoutUpdateStartsGameFromGameDir()
        {
            Install("english");
            Main main = Open();

            string output = Started(() => Click(main.buttonPlay));

            // An empty argument line shows as "arguments " followed directly by the newline.
            Assert.Contains("arguments \n", output);
            Assert.Contains("directory " + m_strGameDir + "\n", output);
            Assert.True(main.IsDisposed);
        }

        [Fact]
        public void InternetPlayStartsHub()
        {
            // The Internet play button depends only on the GameExe and GameDir values under
            // HubKey, so no game install is needed here.
            RegistryKey key = Registry.LocalMachine.CreateSubKey(HubKey);
            key.SetValue("GameExe", "Game.exe");
            key.SetValue("GameDir", m_strGameDir);
            key.Close();
            Main main = Open();
            Assert.True(main.buttonGameCenter.Visible);

            string output = Started(() => Click(main.buttonGameCenter));

            Assert.Contains("directory " + m_strGameDir + "\n", output);
            Assert.True(main.IsDisposed);
        }

        [Fact]
        public void CustomButtonRunsLinkFromGameDirWithArgLine()
        {
            Install("english");
            Main main = Open();

            string output = Started(() => Click((AutorunButton)main.buttons[0]));

            Assert.Contains("arguments -settings\n", output);
            Assert.Contains("directory " + m_strGameDir + "\n", output);
            // Unlike Play and Internet play, a custom button leaves the window open, so it is
            // disposed by hand.
            Assert.False(main.IsDisposed);
            main.Dispose();
        }
    }
}
