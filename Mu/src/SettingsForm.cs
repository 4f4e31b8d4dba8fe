using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;

using Microsoft.Win32;

namespace Mu
{
	class SettingsPropertyDescriptor
	{
		public SettingsPropertyDescriptor()
		{

		}

		private class OnOffConverter : StringConverter
		{
			public static bool ConvertToBoolean(string value)
			{
				return (value == "On");
			}

			public static string ConvertFromBoolean(bool value)
			{
				return (value == true ? "On" : "Off");
			}

			public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
			{
				return true;
			}

			public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
			{
				return new StandardValuesCollection(new string[] { "On", "Off" });
			}
		}

		private class TelemetryDeleteOptionConverter : StringConverter
		{
			private string[] options = new string[] { "Never", "Under Threshold", "Always" };

			public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
			{
				return true;
			}


			public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
			{
				return new StandardValuesCollection(options);
			} 
		}

		[DisplayName("Exporter")]
		[Description("Specifies the export format of the telemetry files.")]
		[Category("Settings")]
		public Exporter Exporter
		{
			get { return Mu.Properties.Settings.Default.Exporter; }
			set { Mu.Properties.Settings.Default.Exporter = value; }
		}
		[DisplayName("Units")]
		[Description("Specifies the system of measurement for the exported data.")]
		[Category("Settings")]
		public Core.Units Units
		{
			get { return (Core.Units)Mu.Properties.Settings.Default.Units; }
			set { Mu.Properties.Settings.Default.Units = (int)value; }
		}

		private string _importDirectory = Mu.Properties.Settings.Default.ImportDirectory;
		[DisplayName("Import Directory")]
		[Description("Specifies the directory to use for searching for telemetry files to import.")]
		[Editor(typeof(System.Windows.Forms.Design.FolderNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[Category("Settings")]
		public string ImportDirectory
		{
			get { return _importDirectory; }
			set { _importDirectory = value; }
		}

		private string _exportDirectory = Mu.Properties.Settings.Default.ExportDirectory;
		[DisplayName("Export Directory")]
		[Description("Specifies the directory for the exported telemetry files.")]
		[Editor(typeof(System.Windows.Forms.Design.FolderNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[Category("Settings")]
		public string ExportDirectory
		{
			get { return _exportDirectory; }
			set { _exportDirectory = value; }
		}

		[DisplayName("Auto Enable Telemetry")]
		[Description("Automatically turns on telemetry in iRacing when the simulation is started.")]
		[TypeConverter(typeof(OnOffConverter))]
		[Category("Settings")]
		public string AutoEnableTelemetry
		{
			get { return OnOffConverter.ConvertFromBoolean(Mu.Properties.Settings.Default.AutoEnableTelemetry); }
			set { Mu.Properties.Settings.Default.AutoEnableTelemetry = OnOffConverter.ConvertToBoolean(value); }
		}

		[DisplayName("Export Lap Threshold")]
		[Description("Only exports telemetry if the laps in the stint are over the threshold value.")]
		[Category("Settings")]
		public int ExportLapThreshold
		{
			get { return Mu.Properties.Settings.Default.ExportLapThreshold; }
			set { Mu.Properties.Settings.Default.ExportLapThreshold = value; }
		}

		[DisplayName("Remove iRacing Telemetry")]
		[Description("Deletes the iRacing telemetry file after it is exported.")]
		[TypeConverter(typeof(TelemetryDeleteOptionConverter))]
		[Category("Settings")]
		public string RemoveImportTelemetry
		{
			get { return EnumUtils.stringValueOf(Mu.Properties.Settings.Default.RemoveImportTelemetry); }
			set { Mu.Properties.Settings.Default.RemoveImportTelemetry = (TelemetryDeleteOption)EnumUtils.enumValueOf(value, typeof(TelemetryDeleteOption)); }
		}

		[DisplayName("Extract Fastest Lap")]
		[Description("Extracts the fastest lap in the iRacing telemetry file to another iRacing telemetry file.")]
		[TypeConverter(typeof(OnOffConverter))]
		[Category("Settings")]
		public string ExtractFastLap
		{
			get { return OnOffConverter.ConvertFromBoolean(Mu.Properties.Settings.Default.ExtractFastLap); }
			set { Mu.Properties.Settings.Default.ExtractFastLap = OnOffConverter.ConvertToBoolean(value); }
		}

		[DisplayName("Show Settings on Startup")]
		[Description("Displays the Settings Dialog when Mu starts")]
		[TypeConverter(typeof(OnOffConverter))]
		[Category("Settings")]
		public string ShowSettingsOnStartup
		{
			get { return OnOffConverter.ConvertFromBoolean(Mu.Properties.Settings.Default.ShowSettingsOnStartup); }
			set { Mu.Properties.Settings.Default.ShowSettingsOnStartup = OnOffConverter.ConvertToBoolean(value); }
		}

		[DisplayName("Save Current Setup")]
		[Description("Saves a copy of the current setup into the export directory when at the end of a stint.")]
		[TypeConverter(typeof(OnOffConverter))]
		[Category("Settings")]
		public string SaveSetup
		{
			get { return OnOffConverter.ConvertFromBoolean(Mu.Properties.Settings.Default.SaveSetup); }
			set { Mu.Properties.Settings.Default.SaveSetup = OnOffConverter.ConvertToBoolean(value); }
		}

	}

	public partial class SettingsForm : Form
	{
		[DllImport("user32.dll")] 
		static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, UIntPtr dwExtraInfo);

		public SettingsForm(IList<string> log)
		{
			InitializeComponent();
			SettingsGrid.SelectedObject = new SettingsPropertyDescriptor();
			SettingsGrid.PropertyValueChanged += SettingsGridPropertyValueChanged;

			Shown += OnShown;

			BindingSource bindingSource = new BindingSource();
			bindingSource.DataSource = log;
			LogBox.DataSource = bindingSource;
			
			LogBox.ContextMenuStrip = LogBoxContextMenuStrip;
		}

		private void OnShown(object sender, EventArgs e)
		{
			const byte VK_CONTROL = 0x11;
			const byte VK_LEFT = 0x25;
			const byte SCANCODE_CONTROL = 0x9d;
			const byte SCANCODE_LEFT = 0x9e;
			const uint KEYEVENTF_KEYUP = 0x0002;

			keybd_event(VK_CONTROL, SCANCODE_CONTROL, 0, UIntPtr.Zero);

			for (var i = 0; i < 30; ++i)
			{
				keybd_event(VK_LEFT, SCANCODE_LEFT, 0, UIntPtr.Zero);
				keybd_event(VK_LEFT, SCANCODE_LEFT, KEYEVENTF_KEYUP, UIntPtr.Zero);
			}

			keybd_event(VK_CONTROL, SCANCODE_CONTROL, KEYEVENTF_KEYUP, UIntPtr.Zero);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing == true)
			{
				SettingsGrid.PropertyValueChanged -= SettingsGridPropertyValueChanged;
			}
			
			BaseDispose(disposing);
		}

		private void SettingsGridPropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
		{
			switch (e.ChangedItem.Label)
			{
				case "Import Directory":
					if (e.ChangedItem.Value.ToString().Length == 0 || !Directory.Exists(e.ChangedItem.Value.ToString()))
					{
						MessageBox.Show("Directory does not exist.");
						e.ChangedItem.PropertyDescriptor.SetValue(SettingsGrid.SelectedObject, Mu.Properties.Settings.Default.ImportDirectory);
					}
					else if (Mu.Properties.Settings.Default.ImportDirectory != e.ChangedItem.Value.ToString())
					{
						Mu.Properties.Settings.Default.ImportDirectory = e.ChangedItem.Value.ToString();
					}
					break;
				case "Export Directory":
					if (e.ChangedItem.Value.ToString().Length == 0)
					{
						MessageBox.Show("Invalid Directory");
						e.ChangedItem.PropertyDescriptor.SetValue(SettingsGrid.SelectedObject, Mu.Properties.Settings.Default.ExportDirectory);
					}
					else if (Mu.Properties.Settings.Default.ExportDirectory != e.ChangedItem.Value.ToString())
					{
						Mu.Properties.Settings.Default.ExportDirectory = e.ChangedItem.Value.ToString();
					}
					break;
			}
			// Mono gives the new value as OldValue, hence the setting above, and keeps showing the
			// refused value until the grid is refreshed.
			SettingsGrid.Refresh();
		}

		public void LogUpdated(Action code)
		{
			this.UIThread(() =>
			{
				var bindingManager = LogBox.BindingContext[LogBox.DataSource];
				bindingManager.SuspendBinding();

				code();

				bindingManager.ResumeBinding();
				// Mono's ResumeBinding does not reload the list's items: the binding source is reset.
				((BindingSource)LogBox.DataSource).ResetBindings(false);

				int visibleItems = LogBox.ClientSize.Height / LogBox.ItemHeight;
				LogBox.TopIndex = Math.Max(LogBox.Items.Count - visibleItems + 1, 0);
			});
		}

		public void OnCopyLog(object sender, EventArgs e)
		{
			var items = new StringBuilder();

			if (LogBox.SelectedItems.Count > 0)
			{
				foreach (var item in LogBox.SelectedItems)
				{
					items.Append(item.ToString());
					items.AppendLine();
				}
			}
			else if (LogBox.Items.Count > 0)
			{
				foreach (var item in LogBox.Items)
				{
					items.Append(item.ToString());
					items.AppendLine();
				}
			}

			if (items.Length > 0)
			{
				Clipboard.SetText(items.ToString());
			}
		}

		private void DonateButton_Click(object sender, EventArgs e)
		{
			string defaultBrowser = getDefaultBrowser();

			Process p = new Process();
			p.EnableRaisingEvents = true;
			p.StartInfo.FileName = defaultBrowser;
			p.StartInfo.Arguments = "https://www.paypal.com/cgi-bin/webscr?cmd=_donations&business=donate%40telemetry-tool%2eexample&lc=US&no_note=0&currency_code=USD&bn=PP%2dDonationsBF%3abtn_donate_SM%2egif%3aNonHostedGuest";
			p.Start();
		}

		string getDefaultBrowser()
		{
			string browser = string.Empty;
			RegistryKey key = null;
			try
			{
				key = Registry.ClassesRoot.OpenSubKey(@"HTTP\shell\open\command", false);

				//trim off quotes
				browser = key.GetValue(null).ToString().ToLower(CultureInfo.CurrentCulture).Replace("\"", "");
				if (!browser.EndsWith("exe", StringComparison.OrdinalIgnoreCase))
				{
					//get rid of everything after the ".exe"
					browser = browser.Substring(0, browser.LastIndexOf(".exe", StringComparison.OrdinalIgnoreCase) + 4);
				}
			}
			finally
			{
				if (key != null) key.Close();
			}

			return browser;
		}

		private void DonateButton_MouseEnter(object sender, EventArgs e)
		{
			DonateButton.Cursor = Cursors.Hand;
		}

		private void DonateButton_MouseLeave(object sender, EventArgs e)
		{
			DonateButton.Cursor = Cursors.Default;
		}

		private void SettingsForm_Load(object sender, EventArgs e)
		{
			if (!Mu.Properties.Settings.Default.SettingsFormSize.IsEmpty)
			{
				this.Size = Mu.Properties.Settings.Default.SettingsFormSize;
			}
			if (!Mu.Properties.Settings.Default.SettingsFormLocation.IsEmpty)
			{
				this.Location = Mu.Properties.Settings.Default.SettingsFormLocation;
			}
			this.WindowState = Mu.Properties.Settings.Default.SettingsFormWindowState;
		}

		private void SettingsForm_FormClosing(object sender, FormClosingEventArgs e)
		{
             Mu.Properties.Settings.Default.SettingsFormWindowState = this.WindowState;
             if (this.WindowState == FormWindowState.Normal)
             {
                 Mu.Properties.Settings.Default.SettingsFormSize = this.Size;
                 Mu.Properties.Settings.Default.SettingsFormLocation = this.Location;
             }
             else
             {
                 Mu.Properties.Settings.Default.SettingsFormSize = this.RestoreBounds.Size;
                 Mu.Properties.Settings.Default.SettingsFormLocation = this.RestoreBounds.Location;
             }
		}
	}
}
