using System;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Timers;
using Mu.View;

namespace Mu
{
	class SysTray : Form
	{
		private NotifyIcon m_TrayIcon;
		private ContextMenu m_TrayMenu;

		private Core m_Core;
		private AutoUpdate m_AutoUpdate;

		private SettingsForm m_SettingsForm;
		private Form m_AboutForm;

		private ConcurrentQueue<string> m_Log = new ConcurrentQueue<string>();
		private List<string> m_LogList = new List<string>();
		private System.Timers.Timer logUpdateTimer = new System.Timers.Timer(200);

		public SysTray()
		{
			m_TrayMenu = new ContextMenu();

			// Create menu item for rescanning directories
			m_TrayMenu.MenuItems.Add("Open", OnSettings);
			m_TrayMenu.MenuItems.Add("Rescan", OnRescan);
			m_TrayMenu.MenuItems.Add("About", OnAbout);
			m_TrayMenu.MenuItems.Add("-");

			// Create menu item for manually checking for updates
			m_TrayMenu.MenuItems.Add("Check For Update", OnUpdateCheck);
			m_TrayMenu.MenuItems.Add("-");

			// Create menu item to exit application
			m_TrayMenu.MenuItems.Add("Exit", OnExit);

			// Create tray icon, assign text, icon and menu
			m_TrayIcon = new NotifyIcon();
			m_TrayIcon.Text = GetTrayText();
			m_TrayIcon.Icon = GetTrayIcon();
			m_TrayIcon.MouseDoubleClick += new MouseEventHandler(OnTrayIconDoubleClick);
			m_TrayIcon.ContextMenu = m_TrayMenu;
			m_TrayIcon.Visible = true;

			logUpdateTimer.Elapsed += OnLogTimerEvent;
			logUpdateTimer.AutoReset = false;
			logUpdateTimer.Enabled = false;

			// Set before the handle exists: changed in OnLoad, it makes the handle anew, and the
			// update check's Invoke can fall between the two.
			ShowInTaskbar = false;
		}

		private String GetTrayText()
		{
			return ("μ");
		}

		private Icon GetTrayIcon()
		{
			string iconResource = Assembly.GetExecutingAssembly().GetName().Name + ".resources.Mu.ico";
			return new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream(iconResource), 40, 40);
		}

		private void OnLogEvent(string entry)
		{
			m_Log.Enqueue(entry);
			while (m_Log.Count > 5000)
			{
				string _;
				m_Log.TryDequeue(out _);
			}

			logUpdateTimer.Start();
		}

		private void OnLogTimerEvent(object sender, ElapsedEventArgs e)
		{
			if (m_SettingsForm != null && !m_SettingsForm.IsDisposed && m_SettingsForm.Visible)
			{
				m_SettingsForm.LogUpdated(() =>
				{
					m_LogList.Clear();
					m_LogList.AddRange(m_Log);
				});
			}
		}

		private void OnTrayIconDoubleClick(object sender, EventArgs e)
		{
			OnSettings(sender, e);
		}

		protected override void OnLoad(EventArgs e)
		{
			this.Visible = false;       // Hide form window.
			this.ShowInTaskbar = false; // Remove from taskbar.

			m_AutoUpdate = new AutoUpdate(this);

			m_Core = new Core();
			m_Core.LogEntry += OnLogEvent;
			m_Core.Run();

			m_AutoUpdate.CheckForUpdate(false);

			if (Mu.Properties.Settings.Default.ShowSettingsOnStartup)
			{
				OnSettings(this, new EventArgs());
			}

			base.OnLoad(e);
		}

		private void OnSettings(object sender, EventArgs e)
		{
			if (m_SettingsForm == null || m_SettingsForm.IsDisposed)
			{
				// The timer fills the list only while the window is open: what came before is added here.
				m_LogList.Clear();
				m_LogList.AddRange(m_Log);
				m_SettingsForm = new SettingsForm(m_LogList);
				m_SettingsForm.Show();
			}
		}

		private void OnRescan(object sender, EventArgs e)
		{
			m_Core.Rescan();
		}

		private void OnUpdateCheck(object sender, EventArgs e)
		{
			m_AutoUpdate.CheckForUpdate(true);
		}

		private void OnAbout(object sender, System.EventArgs e)
		{
			if (m_AboutForm == null || m_AboutForm.IsDisposed)
			{
				m_AboutForm = new AboutForm();
				m_AboutForm.Show();
			}
		}

		private void OnExit(object sender, EventArgs e)
		{
			Application.Exit();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Release the icon resource.
				// Mono's Application.Exit disposes the form twice, from the update's thread too.
				lock (m_TrayMenu)
				{
					if (m_Core != null)
						m_Core.Dispose();
					m_Core = null;
				}
				m_TrayIcon.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
