// Stand-in for Mu's installer, which stubs/update_server.py offers: it records that it ran in
// mu-stubs/installed.txt in the temp folder (/tmp), and installs nothing.
using System;
using System.IO;

static class Installer
{
    static void Main()
    {
        string folder = Path.Combine(Path.GetTempPath(), "mu-stubs");
        Directory.CreateDirectory(folder);
        File.AppendAllText(Path.Combine(folder, "installed.txt"), DateTime.Now + " installer ran\n");
    }
}
