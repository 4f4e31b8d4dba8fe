/*
 * Checks a remote XML manifest for a newer build, asks the user on the parent form's UI thread,
 * downloads the installer into a per-user temp folder, starts it and exits the application.
 * CheckForUpdate starts one background thread running Run, which chains DownloadManifest,
 * GetLatestVersionInfo, DownloadUpdate and ExecuteInstaller. Every dialog is marshalled through
 * m_parent.Invoke, because Run is never on the UI thread. The constructor first clears any
 * leftover download folder and migrates user settings when the assembly version has changed.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Mu
{
    class AutoUpdate
    {
        /// <summary>
        /// CleanInstall deletes this whole folder recursively, so nothing else should be stored in
        /// it.
        /// </summary>
        private string TempDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\temp\\Mu";

        public class VersionInfo
        {
            public string Version { get; set; }
            public string Url { get; set; }

            public VersionInfo()
            {
                Version = "0";
                Url = "";
            }
        }

        /// <summary>
        /// Has the same signature as ShowMessage, so Control.Invoke can run it on the UI thread and
        /// hand back the DialogResult as an object.
        /// </summary>
        private delegate DialogResult MessageBoxDelegate(string msg, string title, MessageBoxButtons buttons, MessageBoxIcon icon);

        bool m_verbose;
        Thread m_autoUpdateThread;
        Form m_parent;

        public AutoUpdate(Form parent)
        {
            m_parent = parent;
            CleanInstall();
            UpdateSettings();
        }

        void Run()
        {
            try
            {
                string manifest = DownloadManifest();
                VersionInfo vi = GetLatestVersionInfo(manifest);

                // The string needs at least a major.minor form such as "1.2"; a malformed value
                // throws and ends in the error dialog below.
                Version latestVersion = new Version(vi.Version);

                if (latestVersion > Assembly.GetExecutingAssembly().GetName().Version)
                {
                    string title = "μ Update";
                    string caption = String.Format("Do you wish to download and install version {0}?", vi.Version);
                    // Invoke blocks this worker thread until the user closes the dialog.
                    bool answer = ((DialogResult)m_parent.Invoke(new MessageBoxDelegate(ShowMessage), new object[] { caption, title, MessageBoxButtons.YesNo, MessageBoxIcon.Information })) == DialogResult.Yes;

                    if (answer)
                    {
                        int index = vi.Url.LastIndexOf("/", StringComparison.OrdinalIgnoreCase);

                        // Takes everything after the last '/', e.g. "a/b/Setup.exe" gives
                        // "Setup.exe"; with no slash the index is -1 and the whole string is used.
                        string file = vi.Url.Substring(index + 1, vi.Url.Length - index - 1);
                        string updateExe = String.Format(CultureInfo.CurrentCulture, @"{0}\{1}", TempDirectory, file);

                        DownloadUpdate(vi.Url, updateExe);
                        ExecuteInstaller(updateExe);
                    }
                }
                else if (m_verbose)
                {
                    // Only manual checks (verbose) report that nothing newer exists; background
                    // checks stay silent.
                    m_parent.Invoke(new MessageBoxDelegate(ShowMessage), new object[] { "No updates available.", "μ", MessageBoxButtons.OK, MessageBoxIcon.Information });
                }

            }
            catch (System.Exception err)
            {
                // Any failure from network, XML, version parsing or process start ends here, so no
                // exception leaves the thread.
                String err_msg = String.Format("There was an error downloading and installing the update.\n\n{0}", err.Message);
                m_parent.Invoke(new MessageBoxDelegate(ShowMessage), new object[] { err_msg, "μ", MessageBoxButtons.OK, MessageBoxIcon.Exclamation });
            }
        }

        private DialogResult ShowMessage(string msg, string title, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(msg, title, buttons, icon);
        }

        public void CheckForUpdate(bool verbose)
        {
            // A check already running is not restarted, and the verbose flag of this call is
            // discarded.
            if (m_autoUpdateThread != null && m_autoUpdateThread.IsAlive == true)
                return;

            // Set before Start so the new thread reads the right value.
            m_verbose = verbose;
            m_autoUpdateThread = new Thread(Run);
            // A background thread does not keep the process alive after the UI exits.
            m_autoUpdateThread.IsBackground = true;
            m_autoUpdateThread.Start();
        }

        private string DownloadManifest()
        {
            using (WebClient client = new WebClient())
            {
                // A null proxy makes the request connect directly, without a proxy.
                client.Proxy = null;
                using (Stream stream = client.OpenRead(Properties.Resources.UpdateManifestUrl))
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
        }

        private VersionInfo GetLatestVersionInfo(string manifest)
        {
            XDocument doc = XDocument.Parse(manifest);
            // Expects "Mu" elements anywhere in the document with "version" and "url" children; a
            // missing child throws.
            IEnumerable<VersionInfo> versions = from vi in doc.Descendants("Mu")
                                                select new VersionInfo
                                                {
                                                    Version = vi.Element("version").Value,
                                                    Url = vi.Element("url").Value
                                                };

            // The first entry in document order is taken as the latest; an empty manifest throws.
            return versions.First();
        }

        private void DownloadUpdate(string location, string updateExe)
        {
            // Wipes earlier downloads first; CreateDirectory does nothing if the folder still
            // exists.
            CleanInstall();
            Directory.CreateDirectory(TempDirectory);
            using (WebClient client = new WebClient())
            {
                client.Proxy = null;
                client.DownloadFile(new Uri(location), updateExe);
            }
        }

        private void ExecuteInstaller(string file)
        {
            ProcessStartInfo psi = new ProcessStartInfo(file);
            psi.WorkingDirectory = TempDirectory;
            Process p = new Process();
            p.StartInfo = psi;
            p.Start();
            // Exit is run on the UI thread once the installer has started, leaving the installer
            // running on its own.
            m_parent.Invoke(new MethodInvoker(Application.Exit));
        }

        /// <summary>
        /// Failures such as files still locked by a running installer are ignored, so startup
        /// carries on.
        /// </summary>
        private void CleanInstall()
        {
            try
            {
                if (Directory.Exists(TempDirectory))
                {
                    Directory.Delete(TempDirectory, true);
                }
            }
            catch (Exception)
            { }
        }

        private void UpdateSettings()
        {
            try
            {
                String currentVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                // Upgrade copies settings saved by the previous version; storing the current
                // version means this runs once per new version.
                if (Properties.Settings.Default.ApplicationVersion != currentVersion)
                {
                    Properties.Settings.Default.Upgrade();
                    Properties.Settings.Default.ApplicationVersion = currentVersion;
                    Properties.Settings.Default.Save();
                }
            }
            catch (ConfigurationErrorsException exc)
            {
                // The loader wraps the real error, so the inner exception's file name is used when
                // there is one; the corrupt user config is deleted and the process restarts.
                String badFile = (exc.InnerException as ConfigurationErrorsException ?? exc).Filename;
                File.Delete(badFile);
                Application.Restart();
                Process.GetCurrentProcess().Kill();
            }
        }
    }
}
