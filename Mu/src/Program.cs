/*
 * Entry point: allows one running instance through a named global mutex, repairs a corrupt user
 * settings file by deleting it and restarting, runs the tray form until exit, and saves settings
 * when the application exits.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Configuration;

namespace Mu
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            /* Setup event handlers */
            Application.ApplicationExit += new EventHandler(ApplicationExitEvent);

            /* Do some 'first time' initializations */
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // The Global prefix shares the mutex across all user sessions on the machine.
            Mutex mutex = new Mutex(false, "Global\\{20665091-9ac8-457a-a4b7-6a00643fb98d}");
            try
            {
                // A still-held mutex after 200 ms means another instance owns it; an abandoned
                // mutex still hands ownership to this process, so startup continues.
                if (!mutex.WaitOne(200, false))
                {
                    MessageBox.Show("Mu is already running.");
                    return;
                }
            }
            catch (AbandonedMutexException)
            {
            }

            try
            {
                // Reading a setting loads the user's settings file, which throws here when it is corrupt.
                String settingsVersion = Properties.Settings.Default.ApplicationVersion;
            }
            catch (ConfigurationErrorsException exc)
            {
                // Same repair as AutoUpdate: delete the bad file named by the inner exception,
                // restart and kill this process.
                String badFile = (exc.InnerException as ConfigurationErrorsException ?? exc).Filename;

                File.Delete(badFile);
                Application.Restart();
                Process.GetCurrentProcess().Kill();

                return;
            }

            // Blocks until the application exits.
            Application.Run(new SysTray());
            
            try
            {
                mutex.ReleaseMutex();
            }
            catch
            {
                // No obj to release.
            }
        }

        static private void ApplicationExitEvent(object sender, EventArgs e)
        {
			// Runs on every Application.Exit, including the one requested by the updater.
			Properties.Settings.Default.Save();
        }
    }
}
