using System;
using System.Diagnostics;

namespace Ixvirex
{
	/// <summary>
	/// 檢查 GRUpdater.exe 的版本
	/// </summary>
	public static class GRUpdater_Version
	{
		// 這個 Launcher 需要的最低 GRUpdater 版本
		private static readonly Version RequiredVersion = new Version(1, 0, 0, 0);

		/// <summary>
		/// MainWindow.FullGRUpdaterEXEPath 的檔案版本夠新時回傳 true;沒有版本資訊時為 0.0.0.0,回傳 false
		/// </summary>
		public static bool CheckVersion()
		{
			FileVersionInfo info = FileVersionInfo.GetVersionInfo(MainWindow.FullGRUpdaterEXEPath);
			Version version = new Version(info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart);

			return version >= RequiredVersion;
		}
	}
}
