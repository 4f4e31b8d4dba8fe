using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Mu;
using Xunit;
using Settings = Mu.Properties.Settings;

namespace Mu.Tests
{
    // Each test runs Mu's Core over the engine, as SysTray does, on stints made by stubs/simulator.py.
    public class CoreTests : IDisposable
    {
        readonly string m_Import, m_Export;
        readonly List<string> m_Log = new List<string>();
        Core m_Core;

        public CoreTests()
        {
            string root = Path.Combine(Path.GetTempPath(), "mu-tests-" + Guid.NewGuid().ToString("N"));
            m_Import = Directory.CreateDirectory(Path.Combine(root, "in")).FullName;
            m_Export = Directory.CreateDirectory(Path.Combine(root, "out")).FullName;
            Settings.Default.Reset();
            Settings.Default.ImportDirectory = m_Import;
            Settings.Default.ExportDirectory = m_Export;
            Settings.Default.AutoEnableTelemetry = false;
            Environment.SetEnvironmentVariable("IRSDK_MEMMAP_FILE", Path.Combine(root, "memmap"));
            Environment.SetEnvironmentVariable("IRSDK_BROADCAST_FILE", Path.Combine(root, "broadcast"));
        }

        public void Dispose()
        {
            if (m_Core != null) m_Core.Dispose();
        }

        void Start()
        {
            m_Core = new Core();
            m_Core.LogEntry += entry => { lock (m_Log) m_Log.Add(entry); };
            m_Core.Run();
        }

        string Log
        {
            get { lock (m_Log) return string.Join("\n", m_Log); }
        }

        static string Repo
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(dir, "stubs", "simulator.py"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
                return dir;
            }
        }

        static string Stint(string dir, string name, int laps, string lapTimes = "20 18.5 19.2")
        {
            var psi = new ProcessStartInfo("python3", string.Format("\"{0}/stubs/simulator.py\" record \"{1}\" --name {2} --laps {3} --lap-time {4}", Repo, dir, name, laps, lapTimes));
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            using (var p = Process.Start(psi)) p.StandardOutput.ReadToEnd();
            return Path.Combine(dir, name + ".ibt");
        }

        static void WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 200 && !done(); ++i) Thread.Sleep(100);
            Assert.True(done());
        }

        static string[][] Csv(string path)
        {
            return File.ReadAllLines(path).Select(l => l.Split(',')).ToArray();
        }

        static double Value(string[][] csv, int row, string column)
        {
            return double.Parse(csv[row][Array.IndexOf(csv[0], column)], CultureInfo.InvariantCulture);
        }

        [Fact]
        public void ScanExportsCsvAndAUnitsChangeReachesTheEngine()
        {
            Stint(m_Import, "a", 3);
            Start();
            WaitFor(() => File.Exists(Path.Combine(m_Export, "a.csv")) && Log.Contains("Exported a.ibt"));
            var metric = Csv(Path.Combine(m_Export, "a.csv"));
            Assert.Equal(new[] { "SessionTime", "Lap", "LapDist", "Speed", "RPM", "Throttle", "Brake", "Gear", "FuelLevel", "LapCurrentLapTime" }, metric[0]);
            Assert.Equal("m/s", metric[1][3]);
            Assert.Equal(3, Value(metric, metric.Length - 1, "Lap"));

            string english = Directory.CreateDirectory(Path.Combine(m_Export, "english")).FullName;
            Settings.Default.Units = (int)Core.Units.English;
            Settings.Default.ExportDirectory = english;
            WaitFor(() => File.Exists(Path.Combine(english, "a.csv")));
            var converted = Csv(Path.Combine(english, "a.csv"));
            Assert.Equal(new[] { "s", "", "ft", "mph", "revs/min", "%", "%", "", "gal", "s" }, converted[1]);
            Assert.Equal(Value(metric, 100, "Speed") * 2.23693629, Value(converted, 100, "Speed"), 3);
            Assert.Equal(Value(metric, 100, "LapDist") * 3.2808399, Value(converted, 100, "LapDist"), 2);
            Assert.Equal(Value(metric, 100, "RPM"), Value(converted, 100, "RPM"));
        }

        [Fact]
        public void MotecExportReadsBack()
        {
            Settings.Default.Exporter = Exporter.Motec;
            Stint(m_Import, "a", 2);
            Start();
            string ld = Path.Combine(m_Export, "a.ld");
            WaitFor(() => Log.Contains("Exported a.ibt"));
            byte[] b = File.ReadAllBytes(ld);
            Func<int, int, string> text = (at, len) => Encoding.ASCII.GetString(b, at, len).TrimEnd('\0');
            Assert.Equal(0x40, BitConverter.ToInt32(b, 0));
            Assert.Equal("Test Driver", text(0x9E, 64));
            Assert.Equal("Stand-in GT", text(0xDE, 64));
            Assert.Equal("Stand-in Ring", text(0x15E, 64));
            var channels = new Dictionary<string, float[]>();
            for (int p = BitConverter.ToInt32(b, 8); p != 0; p = BitConverter.ToInt32(b, p + 4))
            {
                int data = BitConverter.ToInt32(b, p + 8), count = BitConverter.ToInt32(b, p + 12);
                Assert.Equal(60, BitConverter.ToUInt16(b, p + 22));
                channels[text(p + 32, 32) + " " + text(p + 72, 12)] = Enumerable.Range(0, count).Select(i => BitConverter.ToSingle(b, data + 4 * i)).ToArray();
            }
            Assert.Equal(10, channels.Count);
            Assert.Equal(1f / 60, channels["SessionTime s"][1], 5);
            Assert.Equal(2f, channels["Lap "].Last());
            Assert.True(channels["Speed m/s"].All(v => v > 20 && v < 80));
        }

        [Fact]
        public void NewFileIsExportedOnceTheSimulatorHasWrittenIt()
        {
            string made = Stint(Path.GetDirectoryName(m_Export), "b", 2);
            Start();
            string target = Path.Combine(m_Import, "b.ibt");
            byte[] bytes = File.ReadAllBytes(made);
            using (var f = new FileStream(target, FileMode.Create))
            {
                for (int at = 0; at < bytes.Length; at += 8192)
                {
                    f.Write(bytes, at, Math.Min(8192, bytes.Length - at));
                    f.Flush();
                    Thread.Sleep(60);
                    Assert.False(File.Exists(Path.Combine(m_Export, "b.csv")));
                }
            }
            WaitFor(() => Log.Contains("Exported b.ibt"));
            Assert.Equal(BitConverter.ToInt32(bytes, 140) + 2, File.ReadAllLines(Path.Combine(m_Export, "b.csv")).Length);
        }

        [Fact]
        public void BadFileIsLoggedAndTheOthersAreExported()
        {
            File.WriteAllText(Path.Combine(m_Import, "broken.ibt"), "not telemetry");
            Stint(m_Import, "good", 2);
            Start();
            WaitFor(() => Log.Contains("Exported good.ibt"));
            Assert.Contains("Failed to export broken.ibt", Log);
            Assert.False(File.Exists(Path.Combine(m_Export, "broken.csv")));
        }

        [Fact]
        public void UnderThresholdIsNeitherExportedNorKept()
        {
            Settings.Default.ExportLapThreshold = 2;
            Settings.Default.RemoveImportTelemetry = TelemetryDeleteOption.UnderThreshold;
            string shortStint = Stint(m_Import, "short", 1), longStint = Stint(m_Import, "long", 2);
            Start();
            WaitFor(() => Log.Contains("Exported long.ibt") && !File.Exists(shortStint));
            Assert.Contains("Skipped short.ibt: 1 laps, under the threshold of 2", Log);
            Assert.False(File.Exists(Path.Combine(m_Export, "short.csv")));
            Assert.True(File.Exists(longStint));
        }

        [Fact]
        public void AlwaysRemovesEachHandledFile()
        {
            Settings.Default.RemoveImportTelemetry = TelemetryDeleteOption.Always;
            string stint = Stint(m_Import, "a", 2);
            Start();
            WaitFor(() => !File.Exists(stint));
            Assert.True(File.Exists(Path.Combine(m_Export, "a.csv")));
        }

        [Fact]
        public void FastestLapIsExtractedToAValidTelemetryFile()
        {
            Settings.Default.ExtractFastLap = true;
            Stint(m_Import, "a", 4, "20 19.5 18.5 19");
            Stint(m_Import, "one", 1);
            Start();
            string lap = Path.Combine(m_Export, "a_fastest.ibt");
            WaitFor(() => Log.Contains("Extracted the fastest lap (18.500 s) of a.ibt") && Log.Contains("No completed lap to extract from one.ibt"));
            byte[] b = File.ReadAllBytes(lap);
            int bufLen = BitConverter.ToInt32(b, 36), bufOffset = BitConverter.ToInt32(b, 52), records = BitConverter.ToInt32(b, 140);
            Assert.Equal(1110, records);
            Assert.Equal(bufOffset + records * bufLen, b.Length);
            Assert.Equal(1, BitConverter.ToInt32(b, 136));
            Assert.Equal(18.5 - 1.0 / 60, BitConverter.ToDouble(b, 128) - BitConverter.ToDouble(b, 120), 6);
        }

        [Fact]
        public void SetupIsSavedBesideTheExport()
        {
            Settings.Default.SaveSetup = true;
            Stint(m_Import, "a", 2);
            Start();
            string setup = Path.Combine(m_Export, "a_setup.yaml");
            WaitFor(() => Log.Contains("Saved the setup of a.ibt"));
            string text = File.ReadAllText(setup);
            Assert.StartsWith("CarSetup:", text);
            Assert.Contains("ColdPressure: 165 kPa", text);
            Assert.DoesNotContain("...", text);
        }

        [Fact]
        public void SimulatorConnectTurnsTelemetryOnAndDisconnectIsLogged()
        {
            string memmap = Environment.GetEnvironmentVariable("IRSDK_MEMMAP_FILE"), broadcast = Environment.GetEnvironmentVariable("IRSDK_BROADCAST_FILE");
            Settings.Default.AutoEnableTelemetry = true;
            byte[] header = new byte[112];
            header[4] = 1;  // connected
            File.WriteAllBytes(memmap, header);
            Start();
            WaitFor(() => Log.Contains("Simulator connected") && Log.Contains("Telemetry enabled"));
            Assert.Equal("10 1 0 0", File.ReadAllText(broadcast).Trim());
            using (var f = new FileStream(memmap, FileMode.Open)) { f.Position = 4; f.WriteByte(0); }
            WaitFor(() => Log.Contains("Simulator disconnected"));
        }
    }
}
