/*
 * Starts the dxdiag tool with fixed arguments from a static method, without waiting for it to
 * finish.
 */
using System;
using System.Diagnostics;
	
namespace AutorunApp
{

	/// <summary>
	/// Description of UserReport.
	/// </summary>
	class UserReport
	{
		
		public UserReport()
		{
		}
		static void Do()
		{
			System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);

			Process proc = new System.Diagnostics.Process();

			ProcessStartInfo StartInfo = proc.StartInfo;

			StartInfo.FileName = "dxdiag";
			StartInfo.Arguments = "/x ''";
			proc.Start();
			
		}
	}
}
