/*
 * Two static wrappers pass a screen name, or an exception description with its fatal flag,
 * unchanged to the shared MainWindow.googleAnalytics object.
 */
namespace Ixvirex
{
	/// <summary>
	/// 把每個步驟與錯誤交給 MainWindow.googleAnalytics 的 session
	/// </summary>
	public static class GunsRush_Analytics
	{
		public static void SentGoogleAnalyticScreen(string _screenName)
		{
			MainWindow.googleAnalytics.LogScreen(_screenName);
		}

		public static void SentGoogleAnalyticException(string _description, bool _isFatal)
		{
			MainWindow.googleAnalytics.LogException(_description, _isFatal);
		}
	}
}
