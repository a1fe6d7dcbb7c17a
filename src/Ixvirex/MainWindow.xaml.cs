/*
 * Launcher window that makes sure an updater executable is present and passes its version check,
 * fetching and extracting it when not, then starts it and closes. On load it checks connectivity,
 * opens one analytics session per process and starts a background thread that drives the getfile
 * iterator, where yielding 0 means "poll again" and -1 means "close the window". The iterator
 * either runs the existing updater at once, or reads a JSON setup document, downloads an archive
 * (falling back to the listed domains), extracts it on a second thread and waits for mGZipResult.
 * Fields such as grUpdater_Url, DownloadKeyName and mGZipResult are shared between these threads
 * and the UI thread.
 */
#define GRLR_LOG


using System;
using System.IO;
using System.Net;
using System.Diagnostics;
using System.Windows;
using System.Collections.Generic;
using System.Threading;
using CompressProject;
using System.Windows.Threading;

using System.Net.NetworkInformation;

namespace Ixvirex
{
	/// <summary>
	/// MainWindow.xaml 的互動邏輯
	/// </summary>
	public partial class MainWindow : Window
	{
		#region==================【主程式！】========================

		/// <summary>
		/// Points at the most recently constructed window; the constructor assigns it.
		/// </summary>
		public static MainWindow MyWindow = null;
		/// <summary>
		/// Static so the analytics session is created once per process, in Window_Loaded.
		/// </summary>
		public static GoogleAnalyticsV3 googleAnalytics = null;
        #endregion


        static string fullLogPath = string.Empty;

        #region====== About Get DeviceID  ======================
        /// <summary>
        /// Base of the updater path: getfile appends GameFolderName, ApplicationName and
        /// FileExtend, giving the base folder, then GunsRushGame\, then GRUpdater.exe.
        /// </summary>
        private static readonly string FOLDER_PATH_PERSISTENT = AppDomain.CurrentDomain.BaseDirectory + "\\";
		/// <summary>
		/// Set at the start of getfile and read by ExecuteApplication when starting the updater.
		/// </summary>
		public static string FullGRUpdaterEXEPath = string.Empty;
		private static string mCommercialArgument = "<ENCRYPTION_KEY>";
		#endregion


		#region==== 私有屬性 ===========================================================================
		/// <summary>
		/// Read with GET in getfile; the JSON is expected to carry "domain", "path" and the
		/// DownloadKeyName field.
		/// </summary>
		private string SETUP_URL = "https://www.launcher-host.example/gunsrush/exe_url.php";
		/// <summary>
		/// Relative name, so the archive is saved in the current working directory, which
		/// ExecuteDecompress passes as the source folder.
		/// </summary>
		private string DownloadFileName = "StreamFile";
		private string ApplicationName = "GRUpdater";
		private string FileExtend = ".exe";
		private string grUpdater_Url = string.Empty;
		/// <summary>
		/// Overwritten in getfile; also the key looked up in AllFilePaths when retrying.
		/// </summary>
		private string DownloadKeyName = "update";//指定哪個key的下載檔案
        private string GameFolderName = "GunsRushGame\\";

        private JSONObject DownloadPathInfo;
        private string[] downloadDomainLists;
        private Dictionary<string, string> AllFilePaths;
        /// <summary>
        /// Keeps WorkThreadActivate from starting a second work thread.
        /// </summary>
        private bool isActived = false;
		private Thread m_WorkThread;
		private IEnumerator<int> m_routine;
		/// <summary>
		/// Decompression thread; Window_Closed aborts it if it is still set.
		/// </summary>
		private Thread m_thread;
		/// <summary>
		/// Stays null until the decompression thread finishes; getfile polls it.
		/// </summary>
		private GZipResult mGZipResult;

        #endregion
        #region==============[C#] Setup JSON file with exe url ========================

        /// <summary>
        /// 解析DownloadPath屬性
        /// </summary>
        private void ParseDownloadPathData()
        {
            // DownloadPathInfo must be assigned before this runs; getfile does so just before
            // calling it.
            if (DownloadPathInfo != null)
            {
                if (DownloadPathInfo.HasField("domain"))
                {
                    JSONObject DomainList = DownloadPathInfo.GetField("domain");
                    if (DomainList != null && DomainList.Count > 0)
                    {
                        // Domains keep their JSON order; RetryDownloadFile walks them from the
                        // last to the first.
                        downloadDomainLists = new string[DomainList.Count];
                        for (int i = 0; i < DomainList.Count; i++)
                        {
                            downloadDomainLists[i] = DomainList.list[i].str;
                        }
                    }
                }

                if (DownloadPathInfo.HasField("path"))
                {
                    JSONObject PathList = DownloadPathInfo.GetField("path");
                    if (PathList != null)
                    {
                        // When "path" is absent, AllFilePaths keeps whatever it held before.
                        AllFilePaths = PathList.ToDictionary();
                    }
                }


            }
        }

        /// <summary>
        /// 重新嘗試下載檔案.從下到上開始下載
        /// </summary>
        /// <returns></returns>
        private bool RetryDownloadFile(string _key)
        {
            // With no domains there is nothing to retry, so the caller treats this as a failed
            // download.
            if (downloadDomainLists == null || downloadDomainLists.Length == 0)
                return false;

            if (string.IsNullOrEmpty(_key))
                return false;
            
            //_key是 update 或是 update_NETFramework45


            bool IsErr = false;

           

            // Tries the last domain first and returns true on the first success, e.g. for domains
            // [a, b, c] the order is c, b, a.
            for (int i = downloadDomainLists.Length - 1; i >= 0; i--)
            {
                try
                {
                    IsErr = false;


                    WebClient client = new WebClient();
                    grUpdater_Url = ToHttpsUrl(downloadDomainLists[i] + AllFilePaths[_key]);
                    // Each attempt saves to the same file, so a later success replaces any partial
                    // file.
                    client.DownloadFile(grUpdater_Url, DownloadFileName);


                }
                catch (WebException wex)
                {
                    // Only WebException is caught; any other exception, such as a missing key in
                    // AllFilePaths, leaves this method.
                    GunsRush_Analytics.SentGoogleAnalyticException(string.Format("Download {0} GRUpdater file ERROR! : ", grUpdater_Url) + wex.Message, false);
                    IsErr = true;
                }


                if (!IsErr)
                    return true;
            }

            // Reaching this point means every domain failed, so IsErr is true.
            if (IsErr)
                return false;

            return true;
        }

        /// <summary>
        /// 更新檔只透過 https 下載: http 網址改成 https
        /// </summary>
        private static string ToHttpsUrl(string _url)
        {
            if (_url.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                return "https://" + _url.Substring("http://".Length);

            return _url;
        }

        /// <summary>
        /// Calls compile away unless GRLR_LOG is defined, which it is at the top of this file; at
        /// run time nothing is written while fullLogPath is empty.
        /// </summary>
        [Conditional("GRLR_LOG")]
        public static void LogTxtFile(string _content)
        {
			if (string.IsNullOrEmpty(fullLogPath))
				return;
                
            // AppendText creates the file if needed, and the file is opened and closed on every
            // call.
            using (StreamWriter txtwriter = File.AppendText(fullLogPath))
            {
                txtwriter.WriteLine(_content);

            }
        }

        #endregion


        #region Check os version
        private void CheckOSVersion()
        {
           
        }
        #endregion



        #region==========主介面操作=================

        public MainWindow()
		{
			InitializeComponent();

			MyWindow = this;

            
        }

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
            //Check network available
            if(!IsNetworkAvailable())
            {
                if (MessageBoxResult.OK == MessageBox.Show("目前沒有網路連線，請確認連線正常後再啟動", this.Title, MessageBoxButton.OK))
                {
                    this.Close();
                    return;
                }
            }

            if (googleAnalytics == null)
			{
				googleAnalytics = new GoogleAnalyticsV3();

				googleAnalytics.Awake();
				googleAnalytics.StartSession();
			}

            GunsRush_Analytics.SentGoogleAnalyticScreen("Launcher點擊執行檔");

            // The download and extraction run off the UI thread so the window stays responsive.
            WorkThreadActivate();
        }

        void WorkThreadActivate()
		{
			// isActived is set even if starting the thread throws, so no second start is
			// attempted.
			if (!isActived)
			{

				try
				{

					m_WorkThread = new Thread(() => {
						this.StartWork();
					});
					// A background thread does not keep the process alive once the window closes.
					m_WorkThread.IsBackground = true;
					m_WorkThread.Start();
				}
				catch (Exception e)
				{
					GunsRush_Analytics.SentGoogleAnalyticException("Work Thread Activate Exception! : " + e.Message, true);
				}

				isActived = true;
			}
		}

		//===================================
		//此routine內呼叫ExecuteApplication()
		//===================================
		void StartWork()
		{
			// Each 0 is resumed at once with no pause, so waiting for decompression spins on this
			// thread.
			m_routine = getfile();
			while (m_routine.MoveNext())
			{
				// Close has to run on the UI thread, hence the Dispatcher; returning here means
				// code after any "yield return -1" in getfile never runs.
				if (m_routine.Current == -1)
				{
					this.Dispatcher.Invoke(new Action(this.Close));
					return;
				}
			}
		}

		IEnumerator<int> getfile()
		{
			bool isError = false;
            FullGRUpdaterEXEPath = FOLDER_PATH_PERSISTENT + GameFolderName + ApplicationName + FileExtend;
            try
			{

				GunsRush_Analytics.SentGoogleAnalyticScreen("Launcher流程1");

				// Fast path: an existing updater that passes the version check is started without
				// any download.
				if (File.Exists(FullGRUpdaterEXEPath))
				{

					//GRUpdater.exe存在的話,檢查裡面的版本
					if (GRUpdater_Version.CheckVersion())
					{
						// Invoke runs ExecuteApplication on the UI thread and waits for it; that
						// method closes the window itself, so yield break only ends the loop.
						this.Dispatcher.Invoke(new Action(this.ExecuteApplication));
						yield break;
					}
				}

			}
			catch (Exception e)
			{
				// Any exception in the check starts a new elevated launcher, then yields -1 so
				// this instance closes.
				isError = true;
				GunsRush_Analytics.SentGoogleAnalyticException(e.Message, false);
				this.ReStartLauncher();
			}

			if (isError)
			{
				yield return -1;
			}

			GunsRush_Analytics.SentGoogleAnalyticScreen("Launcher流程2");

			//====JSON file...
			HttpWebRequest request = null;

			try
			{
				// A SecurityException leaves request null, which skips the setup read and goes
				// straight to the download with the current grUpdater_Url.
				request = WebRequest.Create(SETUP_URL) as HttpWebRequest;
			}
			catch (System.Security.SecurityException e)
			{
				GunsRush_Analytics.SentGoogleAnalyticException(e.Message, false);
			}

			if (request != null)
			{
				request.Method = "GET";
				WebResponse response = null;
				try
				{
					response = request.GetResponse();
				}
				catch (WebException we)
				{
					GunsRush_Analytics.SentGoogleAnalyticException(string.Format("Read {0} ERROR! : ", SETUP_URL) + we.Message, false);
				}

				// A failed setup request closes the window.
				if (response == null)
				{
					yield return -1;
				}

				using (var wr = response)
				{
					var content_reader = new StreamReader(wr.GetResponseStream());
					var content = content_reader.ReadToEnd();
					Console.WriteLine(content);

                    // The field is assigned first because ParseDownloadPathData reads
                    // DownloadPathInfo rather than a parameter.
                    JSONObject jo = DownloadPathInfo = new JSONObject(content);
                    ParseDownloadPathData();
					DownloadKeyName = "update";
					// The second assignment wins, so "update_NETFramework45" is used both for the
					// direct URL and for the retry path lookup.
					DownloadKeyName = "update_NETFramework45";



					if (!jo.HasField(DownloadKeyName))
					{
						content_reader.Close();
						wr.Close();
						yield return -1;
					}

					// The key's value is taken as the full archive URL.
					grUpdater_Url = ToHttpsUrl(jo[DownloadKeyName].str);

					content_reader.Close();
					wr.Close();
				}
			}
			bool bIsError = false;

			GunsRush_Analytics.SentGoogleAnalyticScreen("Launcher流程3");

            try
			{
				// The direct URL is tried first; on a WebException the domain list from the setup
				// document is tried.
				WebClient client = new WebClient();
				client.DownloadFile(grUpdater_Url, DownloadFileName);

			}
			catch (WebException we)
			{
				GunsRush_Analytics.SentGoogleAnalyticException(string.Format("Download {0} GRUpdater file ERROR! : ", grUpdater_Url) + we.Message, false);

                if (!this.RetryDownloadFile(DownloadKeyName)) //重試都失敗.
                    bIsError = true;
            }

			// When every source fails, an elevated launcher is started and this one closes.
			if (bIsError)
			{
				ReStartLauncher();
				yield return -1;
			}

			GunsRush_Analytics.SentGoogleAnalyticScreen("Launcher流程4");

			//解壓縮
			ExecuteDecompress();

			GunsRush_Analytics.SentGoogleAnalyticScreen("Launcher流程5");

			// Only the decompression thread sets mGZipResult, so this loop waits until that thread
			// finishes.
			while (mGZipResult == null)
			{
				yield return 0;
			}

			if (mGZipResult.Errors)
			{
				GunsRush_Analytics.SentGoogleAnalyticException("解壓縮失敗", true);
				yield return -1;
			}

			// The archive is deleted after a successful extraction.
			if (File.Exists(DownloadFileName))
			{
				File.Delete(DownloadFileName);
			}


			// The updater is checked again after extraction so that a bad extract is never
			// executed.
			if (File.Exists(FullGRUpdaterEXEPath) && GRUpdater_Version.CheckVersion())
			{
				this.Dispatcher.Invoke(new Action(this.ExecuteApplication));
			}
			else
			{
				GunsRush_Analytics.SentGoogleAnalyticException("解壓縮後,執行GRUpdater.exe時檔案不存在或CRC有誤! : ", true);
				yield return -1;
			}

		}
		private void ExecuteDecompress()
        {
            try
            {
                m_thread = new Thread(() =>
                {
					// Extracts from the working directory, where DownloadFileName was saved, into
					// the game folder under the base directory.
					mGZipResult = GZip.Decompress(System.Environment.CurrentDirectory, FOLDER_PATH_PERSISTENT + GameFolderName, DownloadFileName);
				});

                // This is a foreground thread, so Window_Closed aborts it.
                m_thread.Start();
            }
            catch (Exception e)
            {
            }
        }
        private void ReStartLauncher()
        {
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
            // CodeBase is the file URI of this assembly, so the launcher starts another copy of
            // itself.
            startInfo.FileName = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
            // Shell execution is required for the "runas" verb, which asks for elevation; if that
            // is declined, Process.Start throws and the catch reports it.
            startInfo.UseShellExecute = true;
            startInfo.Verb = "runas";

            try
            {
                System.Diagnostics.Process.Start(startInfo);
            }
            catch (Exception exc)
            {
                GunsRush_Analytics.SentGoogleAnalyticException("<GRLauncher>ReStart Error: " + exc.Message,true);
            }
   
        }

		
		void ExecuteApplication()
		{
			GunsRush_Analytics.SentGoogleAnalyticScreen("Launcher流程6");
			try
			{
				// args[0] is the launcher's own path, so for "Launcher.exe -x" the updater
				// receives "Launcher.exe -x RunMD5Check".
				string[] args = Environment.GetCommandLineArgs();

                string strCMDArgs = string.Empty;
				
				for (int i = 0; i < args.Length; i++)
				{
					strCMDArgs += args[i] + " ";
				}

                strCMDArgs += "RunMD5Check";

				System.Diagnostics.Process.Start( FullGRUpdaterEXEPath , strCMDArgs);
				// The window closes whether or not the updater started, since the catch also
				// closes it.
				this.Close();
			}
			catch (Exception e)
			{
				GunsRush_Analytics.SentGoogleAnalyticException("執行GRUpdater ERROR: " + e.Message + ", " + e.StackTrace, true);
				this.Close();
			}
		}


		private void Window_Closed(object sender, EventArgs e)
		{
            try
            {
                if (m_thread != null)
                {
                    // Stops an extraction still running when the window closes.
                    m_thread.Abort();
                    m_thread = null;
                }
            }
            catch (ThreadAbortException exc)
            {
            }
		}
        #endregion

        private static bool IsNetworkAvailable()
        {
            // A quick system-wide check comes first; only if it passes are the interfaces
            // inspected.
            if (!NetworkInterface.GetIsNetworkAvailable())
                return false;

            
            foreach (NetworkInterface n in NetworkInterface.GetAllNetworkInterfaces())
            {

                // Tunnel and loopback interfaces are skipped because they can be up without
                // reaching any outside network.
                if (n.OperationalStatus == OperationalStatus.Up
                && n.NetworkInterfaceType != NetworkInterfaceType.Tunnel
                && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                {
                    IPv4InterfaceStatistics s = n.GetIPv4Statistics();
                    // An interface counts only if it has both received and sent data, e.g. an
                    // adapter with 0 bytes received is ignored.
                    if (s.BytesReceived > 0 && s.BytesSent > 0)
                    {
                        return true;
                    }
                }
            }
            

            return false;

        }

    } // end of MainWindow class
} // end of namespace
