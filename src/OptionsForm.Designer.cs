using System.Windows.Forms;

namespace AutorunApp
{
	partial class OptionsForm
	{
		/// <summary>
		/// Designer variable used to keep track of non-visual components.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		
		/// <summary>
		/// Disposes resources used by the form.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		private System.Windows.Forms.TabControl OptionsTabControl;
		private System.Windows.Forms.TabPage GraphicsTabPage;
		private System.Windows.Forms.TabPage tabPage2;
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
			this.OptionsTabControl = new System.Windows.Forms.TabControl();
			this.GraphicsTabPage = new System.Windows.Forms.TabPage();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			this.OptionsTabControl.SuspendLayout();
			this.SuspendLayout();
			// 
			// OptionsTabControl
			// 
			this.OptionsTabControl.Controls.Add(this.GraphicsTabPage);
			this.OptionsTabControl.Controls.Add(this.tabPage2);
			this.OptionsTabControl.Location = new System.Drawing.Point(12, 12);
			this.OptionsTabControl.Name = "OptionsTabControl";
			this.OptionsTabControl.SelectedIndex = 0;
			this.OptionsTabControl.Size = new System.Drawing.Size(454, 258);
			this.OptionsTabControl.TabIndex = 0;
			// 
			// GraphicsTabPage
			// 
			this.GraphicsTabPage.Location = new System.Drawing.Point(4, 22);
			this.GraphicsTabPage.Name = "GraphicsTabPage";
			this.GraphicsTabPage.Padding = new System.Windows.Forms.Padding(3);
			this.GraphicsTabPage.Size = new System.Drawing.Size(446, 232);
			this.GraphicsTabPage.TabIndex = 0;
			this.GraphicsTabPage.Text = "*Graphiques*";
			this.GraphicsTabPage.UseVisualStyleBackColor = true;
			this.GraphicsTabPage.Click += new System.EventHandler(this.GraphicsTabPage_Click);
			// 
			// tabPage2
			// 
			this.tabPage2.Location = new System.Drawing.Point(4, 22);
			this.tabPage2.Name = "tabPage2";
			this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage2.Size = new System.Drawing.Size(433, 234);
			this.tabPage2.TabIndex = 1;
			this.tabPage2.Text = "tabPage2";
			this.tabPage2.UseVisualStyleBackColor = true;
			// 
			// OptionsForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(478, 329);
			this.Controls.Add(this.OptionsTabControl);
			this.Name = "OptionsForm";
			this.Text = "OptionsForm";
			this.OptionsTabControl.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
