/*
 * Modal download dialog driven from a worker thread through the two public delegates, which
 * callers run with Invoke so updates happen on the UI thread. UpdateProgress fills the bar and a
 * localized status line and closes the form with OK when the byte count reaches the total. Cancel
 * closes it with Cancel.
 */
using System;
using System.Windows.Forms;
using System.Windows;
	
namespace AutorunApp
{
	/// <summary>
	/// Description of ProgressForm.
	/// </summary>
	public partial class ProgressForm : System.Windows.Forms.Form
	{
		public ProgressForm()
		{
			m_DelegateProgress = new DelegateProgress(UpdateProgress);
			m_DelegateCancel = new DelegateCancel(Cancel);
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			m_BeginTime = DateTime.Now;
			InitializeComponent();
			
			this.buttonCancel.Text = AutorunApp.Program.m_DB.GetLocalized("Cancel");
		}
		public void Cancel()
		{
			this.DialogResult = DialogResult.Cancel;
			Close();
		}
		/// <summary>
		/// Works in whole kilobytes and whole elapsed seconds. For example, 1048576 of 3145728
		/// bytes after 5 s gives 1024 of 3072 KB. That yields a bar value of 33, an estimated total
		/// of 3072*5/1024 = 15 s, a speed of 1024/5 = 204, and 10 s remaining. Speed shows 0 during
		/// the first second.
		/// </summary>
		public void UpdateProgress(string strFile, long downloaded, long total)
		{
			this.labelFile.Text = strFile;
			// Complete only at the last byte: whole kilobytes match early, and never under 1 KB
			bool bComplete = (total > 0 && downloaded == total);
			downloaded /= 1024;
			total /= 1024;
			if(total > 0)
			{
				this.DownloadProgressBar.Value = (int)(100 * downloaded / total);
				if(downloaded>0)
				{
					TimeSpan span = DateTime.Now - m_BeginTime;
					long estimatedTotalTime = total * (long)span.TotalSeconds / downloaded;
					long currentTime = (long)span.TotalSeconds;
					long dlSpeed = (currentTime > 0) ? downloaded / currentTime : 0;
					long time = estimatedTotalTime - currentTime;

					// Update status
					this.labelStatus.Text = AutorunApp.Program.m_DB.GetLocalized("DownloadStatus");
					this.labelStatus.Text = this.labelStatus.Text.Replace("${DOWNLOADED}", downloaded.ToString());
					this.labelStatus.Text = this.labelStatus.Text.Replace("${TOTAL}", total.ToString());
					this.labelStatus.Text = this.labelStatus.Text.Replace("${SPEED}", dlSpeed.ToString());
					this.labelStatus.Text = this.labelStatus.Text.Replace("${TIME}",time.ToString());
				}
			}

			if(bComplete)
			{
				this.DialogResult = DialogResult.OK;
				Close();
			}

		}
		public DelegateProgress m_DelegateProgress;
		public DelegateCancel m_DelegateCancel;
		void labelFile_Click(object sender, EventArgs e)
		{
		
		}
		void DownloadProgressBar_Click(object sender, EventArgs e)
		{
		
		}
		
		DateTime m_BeginTime;
	}
}
