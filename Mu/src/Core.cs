/*
 * Owns the PelneFen Daq object, feeds it options taken from user settings at startup and again
 * whenever one of those settings changes, and forwards its log events, timestamped, to LogEntry
 * subscribers. A FileSystemWatcher on the import directory passes the full path of each newly
 * created .ibt file to Daq. Run hands control to Daq, and Dispose unhooks every subscription
 * before disposing Daq and the sound player. EnumUtils turns enum values into their Description
 * text and back.
 */
using System;
using System.IO;
using System.Media;
using System.Reflection;
using System.Globalization;
using PelneFen;

namespace Mu
{
    class Core : IDisposable
    {
        Daq m_Daq;
        SoundPlayer m_SoundPlayer;
        /// <summary>
        /// Lets only one LogEntry call run at a time, whichever thread raised the Daq event.
        /// </summary>
        object locker = new object();

        FileSystemWatcher m_Watcher = new FileSystemWatcher();

        /// <summary>
        /// Fallback for import and export folders, under the user's Documents folder.
        /// </summary>
        string DefaultTelemetryDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar +
                                           "iRacing" + Path.DirectorySeparatorChar +
                                           "Telemetry";

		/// <summary>
		/// Settings store Units as an integer: 0 casts to Metric and 1 to English, and Daq receives
		/// that name as text.
		/// </summary>
		public enum Units { Metric, English };
        public delegate void LogEventHandler(string entry);
        public event LogEventHandler LogEntry;

        public Core()
        {
            m_SoundPlayer = new SoundPlayer();

			// Done before the PropertyChanged subscription, since m_Daq does not exist yet and a
			// handler call would fail; it also makes sure the watcher path below exists.
			Properties.Settings.Default.ImportDirectory = SetDefaultDirectory(Properties.Settings.Default.ImportDirectory);
			Properties.Settings.Default.ExportDirectory = SetDefaultDirectory(Properties.Settings.Default.ExportDirectory);
			Properties.Settings.Default.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(PropertyChangedEvent);

            m_Daq = new Daq();
            m_Daq.DaqLogEvent += LogEvent;
            m_Daq.DaqConnectEvent += ConnectEvent;
            m_Daq.DaqExportEvent += ExportEvent;

            m_Daq.SetOption("Exporter", Enum.GetName(typeof(Exporter), Properties.Settings.Default.Exporter));
            m_Daq.SetOption("Units", ((Units)Properties.Settings.Default.Units).ToString());
            m_Daq.SetOption("ExportDirectory", Properties.Settings.Default.ExportDirectory);
            m_Daq.SetOption("ImportDirectory", Properties.Settings.Default.ImportDirectory);
            m_Daq.SetOption("AutoEnableTelemetry", Properties.Settings.Default.AutoEnableTelemetry);
            // Daq receives the Description text of the enum value, or its name when it has none.
            m_Daq.SetOption("RemoveImportTelemetry", EnumUtils.stringValueOf(Properties.Settings.Default.RemoveImportTelemetry));
            m_Daq.SetOption("ExportLapThreshold", Properties.Settings.Default.ExportLapThreshold);
            m_Daq.SetOption("ExtractFastLap", Properties.Settings.Default.ExtractFastLap);
            // Asks Daq for a scan of the import directory; the same option is set again whenever a
            // change affects which files are exported.
            m_Daq.SetOption("ScanImportDirectory", true);
            m_Daq.SetOption("SaveSetup", Properties.Settings.Default.SaveSetup);

            /* Setup our watcher */
            m_Watcher.NotifyFilter = NotifyFilters.LastAccess | NotifyFilters.LastWrite
                                   | NotifyFilters.FileName | NotifyFilters.DirectoryName;
            // Only Created is handled, so renamed or modified .ibt files are not passed on.
            m_Watcher.Filter = "*.ibt";
            m_Watcher.Created += new FileSystemEventHandler(NewTelemetryFileEvent);
            m_Watcher.Path = Properties.Settings.Default.ImportDirectory;
            // Events can fire from here on, on thread-pool threads, even before Run is called.
            m_Watcher.EnableRaisingEvents = true;
        }

		public void Run()
		{
			m_Daq.Run();
		}

        public String SetDefaultDirectory(String dir)
        {
            // Exists returns false for null or "", so missing, null and empty values all take the
            // default, and the short-circuit keeps Length from running on null.
            if (Directory.Exists(dir) == false || dir.Length == 0)
            {
                if (Directory.Exists(DefaultTelemetryDirectory) == false)
                {
                    Directory.CreateDirectory(DefaultTelemetryDirectory);
                }
                dir = DefaultTelemetryDirectory;
            }
            return dir;
        }

        public void LogEvent(object sender, DaqEventArgs da)
        {
            // A fixed culture is used, so the "T" time stamp does not follow the user's locale.
            var culture = new CultureInfo("hr-HR");
            DateTimeFormatInfo dtfInfo = culture.DateTimeFormat;
            string logEntry = "[" + DateTime.Now.ToString("T", dtfInfo) + "] " + da.data;

            lock (locker)
            {
                // Runs under the lock, so a slow handler holds up every other log entry.
                LogEntry(logEntry);
            }

        }

        public void ConnectEvent(object sender, DaqEventArgs da)
        {
        }

        public void ExportEvent(object sender, DaqEventArgs da)
        {
        }

        public void NewTelemetryFileEvent(Object source, FileSystemEventArgs e)
        {
            m_Daq.NewTelemetryFileEvent(e.FullPath);
        }

        public void Dispose()
        {
            // Stops the watcher first so no file event reaches a disposed Daq; removing a new
            // delegate works because delegates for the same target and method compare equal.
            m_Watcher.EnableRaisingEvents = false;
            m_Watcher.Created -= new FileSystemEventHandler(NewTelemetryFileEvent);

			Properties.Settings.Default.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(PropertyChangedEvent);
            m_Daq.DaqLogEvent -= LogEvent;
            m_Daq.DaqConnectEvent -= ConnectEvent;
            m_Daq.DaqExportEvent -= ExportEvent;
            m_Daq.Dispose();

            m_SoundPlayer.Dispose();
            GC.SuppressFinalize(this);
        }

        public void PropertyChangedEvent(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Pushes the changed setting into Daq; changes that alter exported output (exporter,
            // folders, fast lap) also request a rescan, and other property names are ignored.
            switch (e.PropertyName)
            {
                case "Exporter":
                    m_Daq.SetOption("Exporter", Enum.GetName(typeof(Exporter), Properties.Settings.Default.Exporter));
                    m_Daq.SetOption("ScanImportDirectory", true);
                    break;
                case "Units":
                    m_Daq.SetOption("Units", ((Units)Properties.Settings.Default.Units).ToString());
                    break;
                case "ExportDirectory":
                    m_Daq.SetOption("ExportDirectory", Properties.Settings.Default.ExportDirectory);
                    m_Daq.SetOption("ScanImportDirectory", true);
                    break;
                case "ImportDirectory":
                    m_Daq.SetOption("ImportDirectory", Properties.Settings.Default.ImportDirectory);
                    m_Daq.SetOption("ScanImportDirectory", true);
                    // Keeps the watcher on the new import folder; assigning a path that does not
                    // exist throws.
                    m_Watcher.Path = Properties.Settings.Default.ImportDirectory;
                    break;
                case "AutoEnableTelemetry":
                    m_Daq.SetOption("AutoEnableTelemetry", Properties.Settings.Default.AutoEnableTelemetry);
                    break;
                case "RemoveImportTelemetry":
                    m_Daq.SetOption("RemoveImportTelemetry", EnumUtils.stringValueOf(Properties.Settings.Default.RemoveImportTelemetry));
                    break;
                case "ExportLapThreshold":
                    m_Daq.SetOption("ExportLapThreshold", Properties.Settings.Default.ExportLapThreshold);
                    break;
                case "ExtractFastLap":
                    m_Daq.SetOption("ExtractFastLap", Properties.Settings.Default.ExtractFastLap);
                    m_Daq.SetOption("ScanImportDirectory", true);
                    break;
                case "SaveSetup":
                    m_Daq.SetOption("SaveSetup", Properties.Settings.Default.SaveSetup);
                    break;

                default:
                    break;
            }
        }

        private void PlayWavResource(string wav)
        {
            string file = Assembly.GetExecutingAssembly().GetName().Name;
            // The resource name is the assembly name plus ".resources." plus wav; an unknown name
            // yields a null stream.
            Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(file + ".resources." + wav);

            m_SoundPlayer.Stream = s;
            m_SoundPlayer.Play();
        }

        public void Rescan()
        {
            m_Daq.SetOption("ScanImportDirectory", true);
        }
    }

    /// <summary>
    /// Maps enum values to their Description attribute text and back, falling back to the value's
    /// name.
    /// </summary>
    class EnumUtils
    {
        public static string stringValueOf(System.Enum value)
        {
            // Looks up the field named after the value, so this works for defined single values.
            System.Reflection.FieldInfo fi = value.GetType().GetField(value.ToString());
            System.ComponentModel.DescriptionAttribute[] attributes =
                    (System.ComponentModel.DescriptionAttribute[])fi.GetCustomAttributes(
                    typeof(System.ComponentModel.DescriptionAttribute),
                    false);

            if (attributes.Length > 0)
            {
                return attributes[0].Description;
            }
            else
            {
                return value.ToString();
            }
        }

        /// <summary>
        /// Linear search over the names, comparing description text (or name) case-sensitively; the
        /// first match wins, and no match throws ArgumentException.
        /// </summary>
        public static object enumValueOf(string value, System.Type enumType)
        {
            string[] names = System.Enum.GetNames(enumType);
            foreach (string name in names)
            {
                if (stringValueOf((System.Enum)System.Enum.Parse(enumType, name)).Equals(value))
                {
                    return System.Enum.Parse(enumType, name);
                }
            }

            throw new System.ArgumentException("The string is not a description or value of the specified enum.");
        }
    }
}
