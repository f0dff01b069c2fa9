// Stand-in for programs outside this project: the installed game, the GameCenter hub and a
// downloaded patch installer. "Game.exe register [language]" writes the registry values that the
// launcher reads, pointing at this exe; any other run prints what was started and how.
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

static class Game
{
    static void Main(string[] args)
    {
        string exe = Assembly.GetExecutingAssembly().Location;
        if (args.Length > 0 && args[0] == "register")
        {
            // Company and Private as in Data/Autorun.xml.
            RegistryKey key = Registry.LocalMachine.CreateSubKey("Software\\ExampleStudio\\ExampleGame");
            key.SetValue("GameExe", Path.GetFileName(exe));
            key.SetValue("GameDir", Path.GetDirectoryName(exe));
            key.SetValue("Protection", "none");
            key.SetValue("Distributor", "example");
            key.SetValue("Language", args.Length > 1 ? args[1] : "english");
            key.Close();

            // The fixed key that the launcher's Internet play reads.
            key = Registry.LocalMachine.CreateSubKey("Software\\Renvezo\\GameCenter");
            key.SetValue("GameExe", Path.GetFileName(exe));
            key.SetValue("GameDir", Path.GetDirectoryName(exe));
            key.Close();
            return;
        }

        // Started through Process.Start, Location may keep the launcher's backslashes: the version
        // comes from the attribute instead of the file.
        Console.WriteLine("version " + Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyFileVersionAttribute>().Version);
        Console.WriteLine("arguments " + string.Join(" ", args));
        Console.WriteLine("directory " + Environment.CurrentDirectory);
    }
}
