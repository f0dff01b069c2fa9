using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace AutorunApp
{
partial class ProgressForm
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
	
	/// <summary>
	/// This method is required for Windows Forms designer support.
	/// Do not change the method contents inside the source code editor. The Forms designer might
	/// not be able to load this method if it was changed manually.
	/// </summary>
	private void InitializeComponent()
	{
		this.DownloadProgressBar = new System.Windows.Forms.ProgressBar();
		this.buttonCancel = new System.Windows.Forms.Button();
		this.labelFile = new System.Windows.Forms.Label();
		this.labelStatus = new System.Windows.Forms.Label();
		this.SuspendLayout();
		// 
		// DownloadProgressBar
		// 
		this.DownloadProgressBar.Location = new System.Drawing.Point(12, 37);
		this.DownloadProgressBar.Name = "DownloadProgressBar";
		this.DownloadProgressBar.Size = new System.Drawing.Size(225, 23);
		this.DownloadProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
		this.DownloadProgressBar.TabIndex = 0;
		this.DownloadProgressBar.Click += new System.EventHandler(this.DownloadProgressBar_Click);
		// 
		// buttonCancel
		// 
		this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.buttonCancel.Location = new System.Drawing.Point(268, 34);
		this.buttonCancel.Name = "buttonCancel";
		this.buttonCancel.Size = new System.Drawing.Size(85, 26);
		this.buttonCancel.TabIndex = 2;
		this.buttonCancel.Text = "*Cancel*";
		this.buttonCancel.UseVisualStyleBackColor = true;
		// 
		// labelFile
		// 
		this.labelFile.AutoSize = true;
		this.labelFile.Location = new System.Drawing.Point(12, 9);
		this.labelFile.Name = "labelFile";
		this.labelFile.Size = new System.Drawing.Size(20, 13);
		this.labelFile.TabIndex = 3;
		this.labelFile.Text = "file";
		this.labelFile.Click += new System.EventHandler(this.labelFile_Click);
		// 
		// labelStatus
		// 
		this.labelStatus.AutoSize = true;
		this.labelStatus.Location = new System.Drawing.Point(12, 73);
		this.labelStatus.Name = "labelStatus";
		this.labelStatus.Size = new System.Drawing.Size(10, 13);
		this.labelStatus.TabIndex = 4;
		this.labelStatus.Text = "-";
		// 
		// ProgressForm
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.CancelButton = this.buttonCancel;
		this.ClientSize = new System.Drawing.Size(365, 95);
		this.ControlBox = false;
		this.Controls.Add(this.labelStatus);
		this.Controls.Add(this.labelFile);
		this.Controls.Add(this.buttonCancel);
		this.Controls.Add(this.DownloadProgressBar);
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "ProgressForm";
		this.ShowIcon = false;
		this.ShowInTaskbar = false;
		this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
		this.Text = "Download";
		this.ResumeLayout(false);
		this.PerformLayout();
	}
	private System.Windows.Forms.ProgressBar DownloadProgressBar;
	private System.Windows.Forms.Button buttonCancel;
	private System.Windows.Forms.Label labelFile;
	private System.Windows.Forms.Label labelStatus;
	
}
}
