/*
 * Checks the game's version against an update server and, when a newer build is offered, downloads
 * it and runs it. QueryVersion starts a background thread. That thread builds a query string,
 * parses the XML reply, sets m_eVersion and then marks m_eUpdateStatus as DONE. IsUpdated waits up
 * to 10 seconds for that thread and then reads the outcome. DownloadAndInstall relies on
 * m_strDownloadURL, which only a query that found a download sets. It runs an HTTP or FTP download
 * thread that reports to a modal ProgressForm through Invoke, and on success it starts the
 * downloaded file and exits the process.
 */
using System;
using System.Xml;
using System.Net;
using System.Threading;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;

namespace AutorunApp
{
	/// <summary>
	/// Description of Autopatch.
	/// </summary>
	class Autopatch
	{
		/// <summary>
		/// Outcome of the version query. Any failure ends as UNKNOWN, which IsUpdated treats like
		/// UPDATED, so a server that can't be reached never reports the game as out of date.
		/// </summary>
		private enum EVersion
		{
			UNKNOWN = 0,
			UPDATED,
			OBSOLETE_FACULTATIVE,
			OBSOLETE_MANDATORY
		};
		/// <summary>
		/// Lifecycle of the query. NONE is the only state from which QueryVersion starts a thread,
		/// so a second call does nothing. NOT_INSTALLED is only set through IsInstalled.
		/// </summary>
		private enum EUpdateStatus
		{
			NONE = 0,
			UPDATING,
			DONE,
			NOT_INSTALLED
		}


        public Autopatch()
		{
			m_eVersion = EVersion.UNKNOWN;
			m_QueryVersionThread = null;
			m_eUpdateStatus = EUpdateStatus.NONE;
			m_bDownloadedFileSuccess=false;

			// Init properties with default value
			// Isn't an valid update server, used to simulate when the server is 
			// down
			this.m_strURL = "http://updates.example/patch_test.php";
			this.m_strGame = "Default";
			this.m_strVersion = "0.0.0.1";
		    this.m_strProtection = "noprotec";
		    this.m_strMaster = "examplestudio";
		    this.m_strComments = "";
		}

        /// <summary>
        /// Setting false marks NOT_INSTALLED, which makes IsUpdated return true without touching
        /// the query thread. Setting true is ignored, so the mark can't be cleared.
        /// </summary>
        public bool IsInstalled
		{
			get
			{
				return (m_eUpdateStatus != EUpdateStatus.NOT_INSTALLED);
			}
			set
			{
				if(!value)
				{
					m_eUpdateStatus = EUpdateStatus.NOT_INSTALLED;
				}
			}
		}
		public string URL
		{
			get
			{
				return m_strURL;
			}
			set
			{
				m_strURL = value;
			}
		}
		public string Game
		{
			get
			{
				return m_strGame;
			}
			set
			{
				m_strGame = value;
			}
		}
		public string Version
		{
			get
			{
				return m_strVersion;
			}
			set
			{
				m_strVersion = value;
			}
		}
		public string Protection
		{
			get
			{
				return m_strProtection;
			}
			set
			{
				m_strProtection = value;
			}
		}
		public string Master
		{
			get
			{
				return m_strMaster;
			}
			set
			{
				m_strMaster = value;
			}
		}
		public string Comments
		{
			get
			{
				return m_strComments;
			}
			set
			{
				m_strComments = value;
			}
		}

		/// <summary>
		/// The thread field is assigned before Start, so IsUpdated always has a thread to wait on
		/// once this has run.
		/// </summary>
		public void QueryVersion()
		{
			if(m_eUpdateStatus == EUpdateStatus.NONE)
			{
				m_eUpdateStatus = EUpdateStatus.UPDATING;
				m_QueryVersionThread = new Thread(this.QueryVersionCallback);
				m_QueryVersionThread.Start();
			}
		}

		private void QueryVersionCallback()
		{
			// Each value is escaped with Uri.EscapeDataString and joined with & when the URL
			// already has a query, otherwise with ?. So a base of "x.php?a=1" gets "&game=..."
			// appended. The comments argument is only sent when it is not empty.
			string strRequest = m_strURL;
			

			// Has arguments queries?
			if(m_strURL.Contains("?"))
				strRequest+="&";
			else
				strRequest+="?";


			// Write mandatory args
			strRequest+= "game="+Uri.EscapeDataString(m_strGame);
			strRequest+= "&protection="+Uri.EscapeDataString(m_strProtection);
			strRequest+= "&version="+Uri.EscapeDataString(m_strVersion);
			strRequest+= "&master="+Uri.EscapeDataString(m_strMaster);

            // Optionnal args
            if (m_strComments != "")
				strRequest += "&comments=" + Uri.EscapeDataString(m_strComments);

			// A failure in the request, the read or the XML parse lands in the outer catch, which
			// leaves the version UNKNOWN.
			try
			{
				HttpWebRequest req = (HttpWebRequest)WebRequest.Create(strRequest);  
				HttpWebResponse resp = (HttpWebResponse)req.GetResponse();  
				
				// Read response stream
				Stream respStream = resp.GetResponseStream();
				// The reply is decoded as ASCII and the response is closed before the text is
				// parsed.
				StreamReader sr = new StreamReader(respStream, System.Text.Encoding.ASCII);
				string strXML = sr.ReadToEnd();
				resp.Close();
		
		
				// Parse XML
				XmlDocument xmlDown = new XmlDocument();
				Console.Write(strXML);
				xmlDown.LoadXml(strXML);
				
				// Get download XML data
				if(xmlDown.SelectSingleNode("autopatch/download") != null)
				{
					// Obsolete!
					bool bMandatory = xmlDown.SelectSingleNode("autopatch/download/@mandatory").Value == "1";
					// A download element means a newer build exists. mandatory="1" gives
					// OBSOLETE_MANDATORY and any other value gives OBSOLETE_FACULTATIVE. If either
					// attribute is absent, reading .Value on the null node throws and the outer
					// catch sets UNKNOWN.
					m_strDownloadURL = xmlDown.SelectSingleNode("autopatch/download/@file").Value;
		
					if(bMandatory)
					{
						m_eVersion = EVersion.OBSOLETE_MANDATORY;
					}
					else
					{
						m_eVersion = EVersion.OBSOLETE_FACULTATIVE;
					}
		
					try
					{
						// Check if the online to download file exist
						if(m_strDownloadURL.Contains("ftp://"))
						{
							FtpWebRequest requestFile = (FtpWebRequest) HttpWebRequest.Create(m_strDownloadURL);
							FtpWebResponse respFile = (FtpWebResponse) requestFile.GetResponse();
							respFile.Close();
						}
						else
						{
							HttpWebRequest requestFile = (HttpWebRequest) HttpWebRequest.Create(m_strDownloadURL);
							HttpWebResponse respFile = (HttpWebResponse) requestFile.GetResponse();
							respFile.Close();
						}
					}
					catch
					{
						m_eVersion = EVersion.UNKNOWN;
					}
				}
				else
				{
					// No download element in the reply means the server considers this version
					// current.
					m_eVersion = EVersion.UPDATED;
				}
			}
			catch(System.Exception)
			{
				m_eVersion = EVersion.UNKNOWN;
			}
			// Set on every path and only after m_eVersion, so DONE always comes with a final
			// version value.
			m_eUpdateStatus = EUpdateStatus.DONE;
		}

		/// <summary>
		/// Busy-waits on the query thread with Sleep(0). After 10 seconds it forces UNKNOWN and
		/// stops waiting, but the thread keeps running and may still overwrite m_eVersion later.
		/// Only an OBSOLETE result makes this return false.
		/// </summary>
		public bool IsUpdated()
		{
			// If not installed , original file is already updated
			if(m_eUpdateStatus == EUpdateStatus.NOT_INSTALLED)
				return true;

			// Wait for the thread to finish
			System.DateTime timeStart = System.DateTime.Now;
			while(m_QueryVersionThread.IsAlive)
			{
				Thread.Sleep(0);

				// No reponse in 10 seconds ?
				if(System.DateTime.Now.Subtract(timeStart).TotalSeconds > 10)
				{
					m_eVersion = EVersion.UNKNOWN;
					break;
				}
			}			
			
			return (m_eVersion == EVersion.UPDATED) 
					|| (m_eVersion == EVersion.UNKNOWN);
		}
		/// <summary>
		/// Blocks the caller in ShowDialog while a worker thread downloads into the user's Personal
		/// folder. The dialog returns Cancel from its button, or from the worker's cancel delegate
		/// when the request fails. It returns OK when the form closes itself at full progress. On
		/// success the method never returns, because the process exits with code 0 after starting
		/// the download with strArgs.
		/// </summary>
		public void DownloadAndInstall(string strArgs)
		{
			m_bDownloadedFileSuccess = false;
			m_kProgressForm = new ProgressForm();
			// The download thread invokes the form at once: its handle must exist before ShowDialog
			IntPtr hWnd = m_kProgressForm.Handle;

			// Start by downloading the file
			if(m_strDownloadURL.Contains("ftp://"))
				m_DownloadThread = new Thread(this.DownloadCallbackFTP);
			else
				m_DownloadThread = new Thread(this.DownloadCallbackHTTP);

			// Start the thread of download
			m_DownloadThread.Start();

			// Show the progression form
			DialogResult result = m_kProgressForm.ShowDialog();
			
			// Handle cancel (user cancel or file doesn't exist)
			if(result == DialogResult.Cancel)
			{		
				// Abort the thread
				if(m_DownloadThread.IsAlive)
				{
					// Abort raises ThreadAbortException in the worker, whose catch closes the
					// streams and clears the success flag. Join waits for that cleanup, so the
					// file is no longer open when it is deleted below.
					m_DownloadThread.Abort();
					m_DownloadThread.Join();
				}

				// Remove the downloaded file if exist
				if(File.Exists(m_strDownloadedFile))
				{
					File.Delete(m_strDownloadedFile);					
				}
			}
			else
			{
				// The last write follows the last progress: wait for it before trusting the result
				m_DownloadThread.Join();
				// The flag stays true only if the download loop ended without an exception.
				if(m_bDownloadedFileSuccess)
				{
					// Launch the auto-downloaded file
					Process runUpdate = new Process();
					ProcessStartInfo StartInfo = runUpdate.StartInfo;
					StartInfo.FileName = m_strDownloadedFile;
					StartInfo.Arguments = strArgs;
					runUpdate.Start();

					// Quit current application					
					System.Environment.Exit(0);
				}
			}
		}
		/// <summary>
		/// If the request fails, the form is cancelled through its delegate and no file is created.
		/// Otherwise the worker reads chunks of up to 8192 bytes, writing each one and reporting
		/// progress against Content-Length. It stops when the count reaches that length or a read
		/// returns 0. For example, 20000 bytes might arrive as 8192, 8192 and 3616.
		/// </summary>
		private void DownloadCallbackHTTP()
		{

            // Create the request's URI.
			HttpWebRequest req;
			HttpWebResponse response;
			try
			{
            	req = (HttpWebRequest) HttpWebRequest.Create(m_strDownloadURL);
				response = (HttpWebResponse) req.GetResponse();
			}
			catch
			{
				// Cancel
				m_bDownloadedFileSuccess = false;
				m_kProgressForm.Invoke(m_kProgressForm.m_DelegateCancel);
				return;
			}
			// Send messsage to progress bar
            FileInfo file= new FileInfo(req.Address.LocalPath);
            // req.Address is the URI that actually answered, after any redirects, so the local
            // name comes from its last path segment.
            string filename = file.Name;

			m_kProgressForm.Invoke(m_kProgressForm.m_DelegateProgress, filename, 0, response.ContentLength);

			// Read the file from the server & write to a local file
		
			Byte[] buf = new Byte[8192];
			long recv = 0;
			long to_recv = 0;
			Stream stream = response.GetResponseStream();
			
			BinaryReader binrecv = new BinaryReader(stream);
		
			
			// Open the file to save
			m_strDownloadedFile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal)+"\\"+filename;
			// FileMode.Create overwrites any file of the same name. The path is kept so
			// DownloadAndInstall can later launch it or delete it.
			FileStream fs= new FileStream(m_strDownloadedFile, FileMode.Create);
			BinaryWriter binfile= new BinaryWriter(fs);
			
			try
			{
				// Download
				m_bDownloadedFileSuccess = true;
				// The flag is set before the loop and only cleared by the catch, which also runs
				// when a cancel aborts the thread.
				do
				{
					to_recv = stream.Read(buf, 0, 8192);
					recv += to_recv;
					
					try
					{
						// The report where recv equals Content-Length makes the form close itself
						// with OK. Invoke exceptions, such as those after the form has closed, are
						// swallowed so they don't abort the download.
						m_kProgressForm.Invoke(m_kProgressForm.m_DelegateProgress, filename, recv, response.ContentLength);
					}
					catch
					{
						;
					}
					if(to_recv != 0)
					{
						binfile.Write(buf, 0, (int)to_recv);
					}
					
				} while(recv != response.ContentLength && to_recv > 0);
	
				// Close!
				stream.Close();
				binrecv.Close();
				fs.Close();
				binfile.Close();
			}
			catch
			{
				// Aborted!
				m_bDownloadedFileSuccess = false;
				stream.Close();
				binrecv.Close();
				fs.Close();
				binfile.Close();			
			} 
		}

		/// <summary>
		/// Follows the HTTP callback, but names the file after the text following the last '/' of
		/// the URL. During the loop it reports against a total of recv+1024000, which always
		/// exceeds recv, so the form can't complete mid-download. After the loop, a report with
		/// total equal to recv closes the form with OK.
		/// </summary>
		private void DownloadCallbackFTP()
		{
			
            // Create the request's URI.
			FtpWebRequest req;
			FtpWebResponse response;
			try
			{
            	req = (FtpWebRequest) HttpWebRequest.Create(m_strDownloadURL);
				response = (FtpWebResponse) req.GetResponse();
			}
			catch
			{
				// Cancel
				m_bDownloadedFileSuccess = false;
				m_kProgressForm.Invoke(m_kProgressForm.m_DelegateCancel);
				return;
			}

            // Send messsage to progress bar
			
            
           
            string filename = m_strDownloadURL.Substring(m_strDownloadURL.LastIndexOf("/")+1);
			
			m_kProgressForm.Invoke(m_kProgressForm.m_DelegateProgress, filename, 0, 1024000);

			// Read the file from the server & write to a local file
		
			Byte[] buf = new Byte[8192];
			long recv = 0;
			long to_recv = 0;
			Stream stream = response.GetResponseStream();
			
			BinaryReader binrecv = new BinaryReader(stream);
			
			// Open the file to save
			m_strDownloadedFile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal)+"\\"+filename;

			FileStream fs= new FileStream(m_strDownloadedFile, FileMode.Create);
			BinaryWriter binfile= new BinaryWriter(fs);


			try
			{
				// Download
				m_bDownloadedFileSuccess = true;
				do
				{
					to_recv = stream.Read(buf, 0, 8192);
					recv += to_recv;
					
					try
					{
						m_kProgressForm.Invoke(m_kProgressForm.m_DelegateProgress, filename, recv, recv+1024000);
					}
					catch(System.InvalidOperationException)
					{
						; // Event process cancel if progressbar reach 0
					}
					catch
					{
						;
					}
					if(to_recv != 0)
					{
						binfile.Write(buf, 0, (int)to_recv);
					}
					
				} while(recv != response.ContentLength &&  to_recv>0);
	
				// Set to 100%
				m_kProgressForm.Invoke(m_kProgressForm.m_DelegateProgress, filename, recv, recv);
							
				// Close!
				stream.Close();
				binrecv.Close();
				fs.Close();
				binfile.Close();
			}
			catch
			{
				// Aborted!
				m_bDownloadedFileSuccess = false;
				stream.Close();
				binrecv.Close();
				fs.Close();
				binfile.Close();			
			} 
		}

        public void InstallPatch()
        {
        }

        public void CancelDownload()
        {
        }

		/// <summary>
		/// Written by the query thread and by IsUpdated's timeout, and read by IsUpdated.
		/// </summary>
		private EVersion m_eVersion;
		/// <summary>
		/// Only set when the server reply has a download element. Both download callbacks and
		/// DownloadAndInstall read it.
		/// </summary>
		private string m_strDownloadURL;
		
		private Thread m_QueryVersionThread;
		private Thread m_DownloadThread;
		private EUpdateStatus m_eUpdateStatus;
		/// <summary>
		/// A new form is created on each DownloadAndInstall call. Worker threads reach it only
		/// through Invoke.
		/// </summary>
		private ProgressForm m_kProgressForm;

		private string m_strURL;
		private string m_strGame;
		private string m_strVersion;
		private string m_strProtection;
		private string m_strMaster;
		private string m_strComments;
				
		/// <summary>
		/// Set by the download thread before writing begins. Read on the calling thread after the
		/// dialog closes, to delete or launch the file.
		/// </summary>
		private string m_strDownloadedFile;
		private bool m_bDownloadedFileSuccess;
		

	}
}
