using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Mu.View
{
	/// <summary>
	/// Shows the program's name and version.
	/// </summary>
	public class AboutForm : Form
	{
		public AboutForm()
		{
			Label label = new Label();
			label.Dock = DockStyle.Fill;
			label.TextAlign = ContentAlignment.MiddleCenter;
			label.Text = "μ\nVersion " + Assembly.GetExecutingAssembly().GetName().Version;

			Text = "About μ";
			ClientSize = new Size(240, 100);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			Controls.Add(label);
		}
	}
}
