/*
 * Runs the launcher window. The constructor creates seven fixed buttons and wires their clicks,
 * then LoadXML reads ../Data/Autorun.xml and the registry to decide which buttons show, which
 * language the shared string database uses and whether the game counts as installed. The load
 * handler then sets the background bitmap, cuts the window to its non-key pixels and localizes
 * every button text. The click handlers start processes from paths that LoadXML gathered, mostly
 * relative to the game directory found in the registry.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics; 

using Microsoft.Win32;

using System.IO;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

using System.Xml;

using System.Security.Principal;


namespace AutorunApp
{
    public partial class Main : Form
    {
        #region Members
        public AutorunButton buttonPlay;
        public AutorunButton buttonReadme;
        public AutorunButton buttonGameCenter;
        public AutorunButton buttonWeb;
        public AutorunButton buttonOptions;
        public AutorunButton buttonQuit;
        public AutorunButton buttonManual;
        /// <summary>
        /// Buttons built from UserInterface/Button elements, kept so Main_Load can localize them
        /// again.
        /// </summary>
        public ArrayList buttons;

        /// <summary>
        /// LoadXML fills its properties, and the constructor and Play handler call it.
        /// </summary>
        private Autopatch m_Autopatch;

        private string m_strGamePrivateName;
        private string m_strGamePublicName;
        private string m_strGameCompany;
        private string m_strGameVersion;
        private string m_strGameProtection;
        private string m_strGameMaster;
        private string m_strGameComments;

        /// <summary>
        /// Set from the registry in LoadXML; the Play, Readme, Manual and custom-button handlers
        /// build their paths from it.
        /// </summary>
        private string m_strGameDir;
        private string m_strGameExe;
        /// <summary>
        /// True only after every registry value and the executable's version have been read without
        /// an exception.
        /// </summary>
        private Boolean m_bGameIsInstalled;

        /// <summary>
        /// Web, manual and readme targets come from the language element that LoadXML chooses.
        /// </summary>
        private string m_strWebsite;
        private string m_strManual;
        private string m_strReadme;
        #endregion
        #region Contructors

        public Main()
        {
            m_bGameIsInstalled = false;
            components = new System.ComponentModel.Container();
            this.InitializeComponent();

            this.buttonPlay        = new AutorunButton("ButtonPlay");
            this.buttonGameCenter  = new AutorunButton("ButtonGameCenter");
            this.buttonWeb         = new AutorunButton("ButtonWebsite");
            this.buttonOptions     = new AutorunButton("ButtonOptions");
            this.buttonQuit        = new AutorunButton("ButtonQuit");
            this.buttonManual      = new AutorunButton("ButtonManual");
            this.buttonReadme      = new AutorunButton("ButtonReadme");
            this.buttons           = new ArrayList();
            Controls.Add(this.buttonPlay);
            Controls.Add(this.buttonGameCenter);
            Controls.Add(this.buttonWeb);
            Controls.Add(this.buttonOptions);
            Controls.Add(this.buttonQuit);
            Controls.Add(this.buttonManual);
            Controls.Add(this.buttonReadme);

            this.buttonPlay.MouseClick        += new System.Windows.Forms.MouseEventHandler(this.buttonPlay_Click);
            this.buttonGameCenter.MouseClick  += new System.Windows.Forms.MouseEventHandler(this.buttonGameCenter_Click);
            this.buttonWeb.MouseClick         += new System.Windows.Forms.MouseEventHandler(this.buttonWeb_Click);
            this.buttonOptions.MouseClick     += new System.Windows.Forms.MouseEventHandler(this.buttonOptions_Click);
            this.buttonQuit.MouseClick        += new System.Windows.Forms.MouseEventHandler(this.buttonQuit_Click);
            this.buttonManual.MouseClick      += new System.Windows.Forms.MouseEventHandler(this.buttonManual_Click);
            this.buttonReadme.MouseClick      += new System.Windows.Forms.MouseEventHandler(this.buttonReadme_Click);

            // This is the default icon; LoadXML may replace it with Icon/@File, which is resolved
            // from the current directory rather than ../Data.
            if (File.Exists("..\\Data\\autorun.ico"))
            {
                Icon = Icon.ExtractAssociatedIcon("..\\Data\\autorun.ico");
            }

            // Created before LoadXML, which writes its properties, so that QueryVersion below runs
            // with them already set.
            m_Autopatch = new Autopatch();

            LoadXML("..\\Data\\Autorun.xml");


            m_Autopatch.QueryVersion();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Builds the window region from the background bitmap: each row is scanned for runs of
        /// pixels that differ from the transparency key, and each run becomes a rectangle one pixel
        /// high. BackgroundImage must already be a Bitmap, which Main_Load sets before calling
        /// this.
        /// </summary>
        private void DefineShapedForm()
        {
            // Rebuilt from RGB because Color equality also compares the known-colour name, so
            // Color.Magenta itself would never equal a pixel read by GetPixel, even with the same
            // value.
            Color transparent = Color.FromArgb(TransparencyKey.R, TransparencyKey.G, TransparencyKey.B);

            GraphicsPath region = new GraphicsPath();
            Bitmap bitmap = (Bitmap)BackgroundImage;
            int back_w = BackgroundImage.Width;
            int back_h = BackgroundImage.Height;
            if (back_w < 0)
                back_w = 0;
            if (back_h < 0)
                back_h = 0;
            for (int y = 0; y < back_h; y++)
            {
                for (int x = 0; x < back_w; x++)
                {
                    if (bitmap.GetPixel(x, y) != transparent)
                    {
                        int left = x;
                        // Extends the run: non-key pixels at x 3, 4 and 5 followed by a key pixel
                        // at 6 give the rectangle (3, y, 3, 1), and x stops on the key pixel,
                        // which the for loop then steps past.
                        while (x < back_w && bitmap.GetPixel(x, y) != transparent)
                        {
                            x++;
                        }
                        region.AddRectangle(new Rectangle(left, y, x - left, 1));
                    }
                }
            }
            // Pixels outside the region are neither drawn nor get mouse input.
            Region = new Region(region);
        }
        #endregion

        #region Loading
        /// <summary>
        /// Reads the language the game itself saved, from an XML file in the roaming application
        /// data folder, the documents folder or the game directory. It returns null when the file
        /// can't be loaded, or when the XPath fails or matches nothing.
        /// </summary>
        private string GetGameLanguage(string strLocation, string strFile, string strXPath)
        {
            string strFolder;
            XmlDocument doc;

            if (strLocation == "Application Data")
            {
                strFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + m_strGamePrivateName;
            }
            else if (strLocation == "My Documents")
            {
                strFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "\\" + m_strGamePrivateName;
            }
            else
            {
                // Any other location string means the game directory.
                strFolder = m_strGameDir;
            }

            doc = new XmlDocument();
            try
            {
                doc.Load(strFolder + "\\" + strFile);

                XmlNode node;
                node = doc.SelectSingleNode(strXPath);
                if (node != null)
                {
                    // An attribute or text node has a Value and an element does not, so for an
                    // element its inner XML is returned: <Lang>fr</Lang> gives "fr".
                    if (node.Value != null)
                        return node.Value;
                    else
                        return node.InnerXml;
                }
                else return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the configuration in a fixed order, because the language and game directory chosen
        /// early decide later which buttons show and what they launch. Any exception stops the
        /// remaining steps and is shown in a message box.
        /// </summary>
        private void LoadXML(string strFilename)
        {
            XmlDocument doc = new XmlDocument();

            try
            {
                doc.Load(strFilename);

                string iconfile;
                if (doc.SelectSingleNode("/Autorun/Icon/@File")!=null)
                {
                    iconfile = doc.SelectSingleNode("/Autorun/Icon/@File").Value;
                    if (File.Exists(iconfile))
                        Icon = Icon.ExtractAssociatedIcon(iconfile);
                }

                // The first active Language element in document order gives the default, and its
                // Language attribute is the attribute name GetLocalized will read.
                XmlNodeList languages = doc.SelectNodes("/Autorun/Languages/descendant::Language[attribute::Active='1']");
                if (languages.Count == 0)
                    Close();
                Program.m_DB.SetLanguage(languages.Item(0).Attributes.GetNamedItem("Language").Value);


                m_strGameCompany = doc.SelectSingleNode("/Autorun/Product/@Company").Value;
                m_strGamePublicName = doc.SelectSingleNode("/Autorun/Product/@Public").Value;
                m_strGamePrivateName = doc.SelectSingleNode("/Autorun/Product/@Private").Value;

                // The title becomes "Autorun - " followed by the public name.
                Text = Text + " - " + m_strGamePublicName;

                // check if we are in debug mode: always show Manual, Readme and Website buttons
                Boolean bDebugMode = false;

                // Debug mode lets Play show without an installation and lets Web, Manual and
                // Readme show when their attribute is present but empty.
                if (doc.SelectSingleNode("/Autorun/Product/@Debug") != null)
                    bDebugMode = doc.SelectSingleNode("/Autorun/Product/@Debug").Value == "1";

                // Hide and Show run before ReadXML, so a missing ButtonGameCenter element still
                // hides the button afterwards.
                this.buttonGameCenter.Hide();
                if (doc.SelectSingleNode("/Autorun/Product/@GameCenter") != null &&
                        (doc.SelectSingleNode("/Autorun/Product/@GameCenter").Value == "1"))
                    this.buttonGameCenter.Show();

                // Each fixed button finds its own element by name, and any button without one is
                // hidden.
                this.buttonPlay.ReadXML(doc, null);
                this.buttonManual.ReadXML(doc, null);
                this.buttonWeb.ReadXML(doc, null);
                this.buttonOptions.ReadXML(doc, null);
                this.buttonQuit.ReadXML(doc, null);
                this.buttonGameCenter.ReadXML(doc, null);
                this.buttonReadme.ReadXML(doc, null);

                // read custom buttons
                XmlNodeList buttonNodes = doc.SelectNodes("/Autorun/UserInterface/Button");
                for (int i = 0; i < buttonNodes.Count; i++)
                {
                    // Names run "Button0", "Button1" and so on, but ReadXML is given the node
                    // directly, so the name is not used for lookup.
                    AutorunButton btn = new AutorunButton("Button" + i.ToString());
                    Controls.Add(btn);
                    btn.MouseClick += new System.Windows.Forms.MouseEventHandler(button_Click);
                    btn.ReadXML(doc, buttonNodes.Item(i));
                    this.buttons.Add(btn);
                }

                XmlNode gameCultureNode = null;
                m_bGameIsInstalled = false;

                // Installation is found under HKLM\Software\<Company>\<Private>, using the Product
                // attributes read above.
                RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\" + m_strGameCompany + "\\" + m_strGamePrivateName);
                if (key != null)
                {
                    try
                    {
                        m_strGameExe = key.GetValue("GameExe").ToString();
                        m_strGameDir = key.GetValue("GameDir").ToString();
                        // The version is read from the executable file itself; an exception here
                        // leaves m_bGameIsInstalled false, while the fields assigned before it
                        // keep their values.
                        FileVersionInfo info = FileVersionInfo.GetVersionInfo(m_strGameDir + "\\" + m_strGameExe);
                        m_strGameVersion = info.FileVersion;
                        m_strGameVersion = m_strGameVersion.Replace(", ", ".");
                        m_strGameComments = info.Comments;
                        m_strGameProtection = key.GetValue("Protection").ToString();
                        m_strGameMaster = key.GetValue("Distributor").ToString();
                        string lang = key.GetValue("Language").ToString();

                        // The registry language becomes the display language only if the
                        // configuration marks it Active; the matched node is kept even when
                        // inactive and still drives the Web, Manual and Readme links below.
                        gameCultureNode = doc.SelectSingleNode("/Autorun/Languages/descendant::Language[attribute::Language='" + lang + "']");
                        if (gameCultureNode != null && gameCultureNode.Attributes.GetNamedItem("Active").Value == "1")
                        {
                            Program.m_DB.SetLanguage(lang);
                        }

                        m_bGameIsInstalled = true;
                    }
                    catch { }
                    // The key is closed whether or not reading it failed.
                    key.Close();
                }

                // Not installed: Play is hidden outside debug mode, and both the link source and
                // the display language switch to the element whose Language is 'english'.
                if (!m_bGameIsInstalled)
                {
                    if (!bDebugMode)
                        buttonPlay.Hide();

                    gameCultureNode = doc.SelectSingleNode("/Autorun/Languages/descendant::Language[attribute::Language='english']");
                    // XML names are case-sensitive, so "english" and the database's initial
                    // "English" read different attributes.
                    Program.m_DB.SetLanguage("english");
                }

                // Options is always hidden, and nothing later shows it.
                buttonOptions.Hide();
                /* READ GAME LANGUAGE FROM CONFIG */
                if (m_bGameIsInstalled && doc.SelectSingleNode("/Autorun/GameLanguage") != null)
                {
                    // Once GameLanguage is present, all three of its attributes must exist.
                    string strLocation = doc.SelectSingleNode("/Autorun/GameLanguage/@Location").Value;
                    string strFile = doc.SelectSingleNode("/Autorun/GameLanguage/@File").Value;
                    string strXPath = doc.SelectSingleNode("/Autorun/GameLanguage/@XPath").Value;
                    string strGameLanguageCulture = GetGameLanguage(strLocation, strFile, strXPath);

                    if (strGameLanguageCulture != null)
                    {
                        // The game's own value is mapped to a launcher language through
                        // LanguageGame; a match replaces the node chosen earlier even when
                        // inactive, but it changes the display language only when Active is "1".
                        XmlNode node = doc.SelectSingleNode("/Autorun/Languages/descendant::Language[attribute::LanguageGame='" + strGameLanguageCulture + "']");
                        if (node != null)
                        {
                            gameCultureNode = node;
                            if (gameCultureNode.Attributes.GetNamedItem("Active").Value == "1")
                            {
                                Program.m_DB.SetLanguage(gameCultureNode.Attributes.GetNamedItem("Language").Value);
                            }
                        }
                    }
                }

                // Each link button starts hidden and shows only if the chosen language element has
                // the matching attribute. Web needs Product/@Web to be anything but "0", while
                // Manual and Readme need exactly "1", and outside debug mode an empty value keeps
                // the button hidden.
                buttonWeb.Hide();
                if (gameCultureNode != null &&
                    doc.SelectSingleNode("/Autorun/Product/@Web").Value != "0" &&
                    gameCultureNode.Attributes.GetNamedItem("Web") != null )
                {
                    m_strWebsite = gameCultureNode.Attributes.GetNamedItem("Web").Value;
                    if (m_strWebsite != "" || bDebugMode)
                        buttonWeb.Show();
                }

                buttonManual.Hide();
                if (gameCultureNode != null &&
                    doc.SelectSingleNode("/Autorun/Product/@Manual").Value == "1" &&
                    gameCultureNode.Attributes.GetNamedItem("Manual") != null)
                {
                    m_strManual = gameCultureNode.Attributes.GetNamedItem("Manual").Value;
                    if (m_strManual != "" || bDebugMode)
                        buttonManual.Show();
                }

                buttonReadme.Hide();
                if (gameCultureNode != null &&
                    doc.SelectSingleNode("/Autorun/Product/@Readme").Value == "1" &&
                    gameCultureNode.Attributes.GetNamedItem("Readme") != null)
                {
                    m_strReadme = gameCultureNode.Attributes.GetNamedItem("Readme").Value;
                    if (m_strReadme != "" || bDebugMode)
                        buttonReadme.Show();
                }

                // IsInstalled is always passed on, the other properties only when installed, so
                // Autorun/Autopatch/@URL is read only in that case.
                m_Autopatch.IsInstalled = m_bGameIsInstalled;

                if (m_bGameIsInstalled)
                {
                    m_Autopatch.URL        = doc.SelectSingleNode("/Autorun/Autopatch/@URL").Value;
                    m_Autopatch.Game       = m_strGamePrivateName;
                    m_Autopatch.Version    = m_strGameVersion;
                    m_Autopatch.Protection = m_strGameProtection;
                    m_Autopatch.Master     = m_strGameMaster;
                    m_Autopatch.Comments   = m_strGameComments;
                }
            }
            catch (Exception e)
            {
                // The message holds the full exception text, and fields already set before the
                // failure stay as they were.
                MessageBox.Show("Erreur : " + e.ToString());
            }
        }

        #endregion

        #region Message handlers (main)
        /// <summary>
        /// Runs after the constructor, so the language that LoadXML chose is in place when the
        /// texts are localized here.
        /// </summary>
        private void Main_Load(System.Object sender, System.EventArgs e)
        {
            // Without a border the client area starts at the window's origin, so the bitmap's
            // pixel coordinates line up with the region from DefineShapedForm.
            FormBorderStyle = FormBorderStyle.None;
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            TransparencyKey = Color.Magenta;
            // Fixed path relative to the current directory; it must load as a bitmap because
            // DefineShapedForm casts it.
            BackgroundImage = Image.FromFile("../Data/Autorun_Fond.bmp");


            // The window stays hidden while it is resized and reshaped, and is shown again once
            // the region is set.
            Hide();
            this.Width = this.BackgroundImage.Width;
            this.Height= this.BackgroundImage.Height;
            DefineShapedForm();
            Show();

            // localize buttons
            buttonPlay.Text = Program.m_DB.GetLocalized("Play");
            // Fixed keys are used here, which replaces any @Text that ReadXML set on the fixed
            // buttons.
            buttonGameCenter.Text = Program.m_DB.GetLocalized("InternetPlay");
            buttonManual.Text = Program.m_DB.GetLocalized("Manual");
            buttonWeb.Text = Program.m_DB.GetLocalized("Website");
            buttonOptions.Text = Program.m_DB.GetLocalized("Options");
            buttonQuit.Text = Program.m_DB.GetLocalized("Quit");
            buttonReadme.Text = Program.m_DB.GetLocalized("Readme");
            // Custom buttons resolve their @Text again because the language may have changed after
            // their ReadXML ran.
            for (int i = 0; i < buttons.Count; i++)
            {
                AutorunButton btn = ((AutorunButton)buttons[i]);
                btn.UpdateLocalized();
            }
        }
        #endregion

        #region Message handlers (buttons)
        private void buttonPlay_Click(System.Object sender, System.EventArgs e)
        {
            Process proc;

            // In debug mode Play can be visible without an installation, and the click then does
            // nothing.
            if (m_bGameIsInstalled == false)
                return;

            // The prompt text depends on whether the current Windows user is in the Administrators
            // role.
            if (!m_Autopatch.IsUpdated())
            {
                string strMsg;

                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                
                if (principal.IsInRole(WindowsBuiltInRole.Administrator))
                {
                    strMsg = Program.m_DB.GetLocalized("UpdateAvailable");
                } 
                else 
                {
                    strMsg = Program.m_DB.GetLocalized("UpdateAvailable_NotAdmin");
                }
                
                DialogResult dlgResult = MessageBox.Show(strMsg, m_strGamePublicName, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                
                if (dlgResult == DialogResult.Yes)
                {
                    // The argument string is passed unchanged to DownloadAndInstall.
                    m_Autopatch.DownloadAndInstall( "/SP- /SILENT" );
                }
            }

            // now play
            proc = new Process();
            
            ProcessStartInfo procinfo = proc.StartInfo;
            // Forward slashes in the registry paths become backslashes.
            procinfo.FileName = m_strGameDir + "\\" + m_strGameExe;
            procinfo.FileName = procinfo.FileName.Replace("/", "\\");
            // The game runs with its own directory as the working directory.
            procinfo.WorkingDirectory = m_strGameDir;
            // The game starts whether or not the update prompt was accepted; a failure to start is
            // not caught here.
            proc.Start();

            Close();
        }

        /// <summary>
        /// Opens m_strReadme and swallows any exception, so a failed start has no visible effect.
        /// </summary>
        private void buttonReadme_Click(System.Object sender, System.EventArgs e)
        {
            try
            {
                Process proc;

                proc = new Process();
                ProcessStartInfo procinfo = proc.StartInfo;

                // Values starting with http: or https: open as they are; anything else is relative
                // to the game directory.
                if (m_strReadme.StartsWith("https:") || m_strReadme.StartsWith("http:"))
                {
                    procinfo.FileName = m_strReadme;
                }
                else
                {
                    procinfo.FileName = m_strGameDir + "\\" + m_strReadme;
                    procinfo.FileName = procinfo.FileName.Replace("/", "\\");
                }

                proc.Start();
            }
            catch { }
        }

        /// <summary>
        /// Follows the same URL-or-relative-path rule as the Readme handler, applied to
        /// m_strManual.
        /// </summary>
        private void buttonManual_Click(System.Object sender, System.EventArgs e)
        {
            try
            {
                Process proc;
                proc = new Process();
                ProcessStartInfo procinfo = proc.StartInfo;

                if (m_strManual.StartsWith("https:") || m_strManual.StartsWith("http:"))
                {
                    procinfo.FileName = m_strManual;
                }
                else
                {
                    procinfo.FileName = m_strGameDir + "\\" + m_strManual;
                    procinfo.FileName = procinfo.FileName.Replace("/", "\\");
                }

                proc.Start();
            }
            catch { }
        }

        /// <summary>
        /// The website value is started as it is, with no game-directory prefix.
        /// </summary>
        private void buttonWeb_Click(System.Object sender, System.EventArgs e)
        {
            try
            {
                Process proc;

                proc = new Process();
                ProcessStartInfo procinfo = proc.StartInfo;
                procinfo.FileName = m_strWebsite;
                proc.Start();
            }
            catch { }
        }

        /// <summary>
        /// Has no action; LoadXML always hides the Options button.
        /// </summary>
        private void buttonOptions_Click(System.Object sender, System.EventArgs e)
        {
        }

        private void buttonQuit_Click(System.Object sender, System.EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Starts a separate program whose executable and directory come from a fixed HKLM key; if
        /// the key is missing or a value can't be read, nothing happens and the launcher stays
        /// open.
        /// </summary>
        private void buttonGameCenter_Click(System.Object sender, System.EventArgs e)
        {
            RegistryKey key;
            key = Registry.LocalMachine.OpenSubKey("Software\\Renvezo\\GameCenter");
            if (key != null)
            {
                try
                {
                    string strGameExe = key.GetValue("GameExe").ToString();
                    string strGameDir = key.GetValue("GameDir").ToString();
                    Process proc;

                    proc = new Process();
                    ProcessStartInfo procinfo = proc.StartInfo;
                    procinfo.FileName = strGameDir + "\\" + strGameExe;
                    procinfo.FileName = procinfo.FileName.Replace("/", "\\");
                    procinfo.WorkingDirectory = strGameDir;
                    proc.Start();
                    // Reached only after Start returns, so the launcher closes only when the
                    // program has started.
                    Close();
                }
                catch { }
            }
        }


        /// <summary>
        /// Handles clicks on buttons built from Button elements, using the link and arguments that
        /// ReadXML stored on the sender.
        /// </summary>
        private void button_Click(System.Object sender, System.EventArgs e)
        {
            AutorunButton btn = (AutorunButton)sender;
            try
            {
                Process proc = new Process();
                ProcessStartInfo procinfo = proc.StartInfo;
                procinfo.FileName = btn.m_strLink;
                if (btn.m_strArgLine != null)
                    procinfo.Arguments = btn.m_strArgLine;
                if (!procinfo.FileName.StartsWith("http://") && !procinfo.FileName.StartsWith("https://") && !procinfo.FileName.StartsWith("mailto:"))
                {
                    // Slashes are not converted here, unlike in the Play handler.
                    procinfo.FileName = m_strGameDir + "\\" + procinfo.FileName;
                    procinfo.WorkingDirectory = m_strGameDir;
                }
                proc.Start();
            }
            catch { }
        }
        #endregion
    }
}
