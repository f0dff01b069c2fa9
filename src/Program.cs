using System;
using System.Windows.Forms;
using System.Threading;
using System.IO;


namespace AutorunApp
{
    static class Program
    {
        public static DB m_DB;

        /// <summary>
        /// Point d'entrée principal de l'application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            /* Analyse args */
            for (int i = 0; i < args.Length; i++ )
            {
                // "-path dir" changes the current directory, which every relative "..\\Data" path
                // resolves against. It must come before DB and Main are created.
                if ( args[i] == "-path" && i + 1 < args.Length ) 
                {
                    i++;
                    string argPath = args[i];
                    Directory.SetCurrentDirectory( argPath );
                }
            }

            // verify mutex
            Boolean isFirst;
            // A named mutex keeps a second instance from opening any window.
            System.Threading.Mutex mutex = new System.Threading.Mutex(false, "{Renvezo - Launcher - Autorun}", out isFirst);
            if (isFirst)
            {
                m_DB = new DB("..\\Data\\Strings.xml");
                Application.Run(new Main());
                // The mutex must live as long as the window, or a collection releases it
                GC.KeepAlive(mutex);

                Environment.Exit(-1);
            }
        }
    }
}
