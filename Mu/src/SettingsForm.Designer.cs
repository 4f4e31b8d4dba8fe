namespace Mu
{
	partial class SettingsForm
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected void BaseDispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SettingsForm));
			this.SettingsGrid = new System.Windows.Forms.PropertyGrid();
			this.LogBox = new System.Windows.Forms.ListBox();
			this.DonateButton = new System.Windows.Forms.PictureBox();
			this.DonateLabel = new System.Windows.Forms.Label();
			this.SettingsLabel = new System.Windows.Forms.Label();
			this.LogLabel = new System.Windows.Forms.Label();
			this.LogBoxContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.LogBoxCopyMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			((System.ComponentModel.ISupportInitialize)(this.DonateButton)).BeginInit();
			this.LogBoxContextMenuStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// SettingsGrid
			// 
			this.SettingsGrid.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.SettingsGrid.Location = new System.Drawing.Point(12, 27);
			this.SettingsGrid.Name = "SettingsGrid";
			this.SettingsGrid.PropertySort = System.Windows.Forms.PropertySort.NoSort;
			this.SettingsGrid.Size = new System.Drawing.Size(649, 242);
			this.SettingsGrid.TabIndex = 0;
			this.SettingsGrid.ToolbarVisible = false;
			// 
			// LogBox
			// 
			this.LogBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.LogBox.FormattingEnabled = true;
			this.LogBox.HorizontalScrollbar = true;
			this.LogBox.Location = new System.Drawing.Point(12, 301);
			this.LogBox.Name = "LogBox";
			this.LogBox.ScrollAlwaysVisible = true;
			this.LogBox.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.LogBox.Size = new System.Drawing.Size(649, 238);
			this.LogBox.TabIndex = 1;
			// 
			// DonateButton
			// 
			this.DonateButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.DonateButton.Image = ((System.Drawing.Image)(resources.GetObject("DonateButton.Image")));
			this.DonateButton.Location = new System.Drawing.Point(587, 551);
			this.DonateButton.Name = "DonateButton";
			this.DonateButton.Size = new System.Drawing.Size(74, 21);
			this.DonateButton.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.DonateButton.TabIndex = 2;
			this.DonateButton.TabStop = false;
			this.DonateButton.Click += new System.EventHandler(this.DonateButton_Click);
			this.DonateButton.MouseEnter += new System.EventHandler(this.DonateButton_MouseEnter);
			this.DonateButton.MouseLeave += new System.EventHandler(this.DonateButton_MouseLeave);
			// 
			// DonateLabel
			// 
			this.DonateLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.DonateLabel.AutoSize = true;
			this.DonateLabel.Location = new System.Drawing.Point(297, 546);
			this.DonateLabel.MaximumSize = new System.Drawing.Size(300, 0);
			this.DonateLabel.Name = "DonateLabel";
			this.DonateLabel.Size = new System.Drawing.Size(284, 26);
			this.DonateLabel.TabIndex = 3;
			this.DonateLabel.Text = "This program is completely free, but if you find it useful and wish to support fu" +
				"rther development, please donate.";
			this.DonateLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// SettingsLabel
			// 
			this.SettingsLabel.AutoSize = true;
			this.SettingsLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.SettingsLabel.Location = new System.Drawing.Point(12, 9);
			this.SettingsLabel.Name = "SettingsLabel";
			this.SettingsLabel.Size = new System.Drawing.Size(51, 15);
			this.SettingsLabel.TabIndex = 4;
			this.SettingsLabel.Text = "Settings";
			// 
			// LogLabel
			// 
			this.LogLabel.AutoSize = true;
			this.LogLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.LogLabel.Location = new System.Drawing.Point(9, 284);
			this.LogLabel.Name = "LogLabel";
			this.LogLabel.Size = new System.Drawing.Size(28, 15);
			this.LogLabel.TabIndex = 5;
			this.LogLabel.Text = "Log";
			// 
			// LogBoxContextMenuStrip
			// 
			this.LogBoxContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.LogBoxCopyMenuItem});
			this.LogBoxContextMenuStrip.Name = "LogBoxContextMenuStrip";
			this.LogBoxContextMenuStrip.Size = new System.Drawing.Size(103, 26);
			// 
			// LogBoxCopyMenuItem
			// 
			this.LogBoxCopyMenuItem.Name = "LogBoxCopyMenuItem";
			this.LogBoxCopyMenuItem.Size = new System.Drawing.Size(102, 22);
			this.LogBoxCopyMenuItem.Text = "Copy";
			this.LogBoxCopyMenuItem.Click += new System.EventHandler(this.OnCopyLog);
			// 
			// SettingsForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(673, 594);
			this.Controls.Add(this.LogLabel);
			this.Controls.Add(this.SettingsLabel);
			this.Controls.Add(this.DonateLabel);
			this.Controls.Add(this.DonateButton);
			this.Controls.Add(this.LogBox);
			this.Controls.Add(this.SettingsGrid);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SettingsForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "μ";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SettingsForm_FormClosing);
			this.Load += new System.EventHandler(this.SettingsForm_Load);
			((System.ComponentModel.ISupportInitialize)(this.DonateButton)).EndInit();
			this.LogBoxContextMenuStrip.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.PropertyGrid SettingsGrid;
		private System.Windows.Forms.ListBox LogBox;
		private System.Windows.Forms.PictureBox DonateButton;
		private System.Windows.Forms.Label DonateLabel;
		private System.Windows.Forms.Label SettingsLabel;
		private System.Windows.Forms.Label LogLabel;
		private System.Windows.Forms.ContextMenuStrip LogBoxContextMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem LogBoxCopyMenuItem;

	}
}
