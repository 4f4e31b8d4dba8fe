using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace Mu.Tests
{
    // Starts Mu.exe under mono, as start.sh does, in a home of its own.
    public class StartTests
    {
        [Fact]
        public void CorruptSettingsFileIsRemovedAndMuRestarts()
        {
            string token = Guid.NewGuid().ToString("N"), home = Path.Combine(Path.GetTempPath(), "mu-start-" + token);
            string exe = typeof(Core).Assembly.Location;
            // Mono keeps the user's settings under the SHA-1 of the program's address.
            string hash = string.Concat(SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(new Uri(exe).AbsoluteUri)).Select(b => b.ToString("x2")));
            string config = Path.Combine(Directory.CreateDirectory(Path.Combine(home, "Mu", "Mu.exe_Url_" + hash)).FullName, "user.config");
            const string corrupt = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n  <configSections>\n    <sectionGroup name=\"userSet";
            File.WriteAllText(config, corrupt);

            var psi = new ProcessStartInfo("mono", string.Format("\"{0}\" {1}", exe, token));
            psi.UseShellExecute = false;
            psi.EnvironmentVariables["HOME"] = home;
            psi.EnvironmentVariables["XDG_DATA_HOME"] = home;
            try
            {
                using (var p = Process.Start(psi))
                {
                    if (!p.WaitForExit(30000)) p.Kill();
                }
                Assert.True(!File.Exists(config) || File.ReadAllText(config) != corrupt);
                // The restart is a new process with the same arguments.
                using (var pgrep = Process.Start(new ProcessStartInfo("pgrep", "-f " + token) { UseShellExecute = false, RedirectStandardOutput = true }))
                    Assert.NotEqual("", pgrep.StandardOutput.ReadToEnd().Trim());
            }
            finally
            {
                Process.Start("pkill", "-f " + token).WaitForExit();
            }
        }
    }
}
