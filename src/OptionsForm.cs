/*
 * Options dialog whose two tabs are laid out entirely by the designer. Its graphics tab click
 * handler does nothing.
 */
using System;
using System.Windows.Forms;

namespace AutorunApp
{
	/// <summary>
	/// Description of Options.
	/// </summary>
	public partial class OptionsForm : System.Windows.Forms.Form
	{
		public OptionsForm()
		{
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();
		}
		
		void GraphicsTabPage_Click(object sender, EventArgs e)
		{
		
		}
	}
}
