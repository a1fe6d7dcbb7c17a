// Stand-in for the Google Analytics client: no analytics server can be had, so each hit is written as
// one line with System.Diagnostics.Trace and nothing is sent.
using System.Diagnostics;

public class GoogleAnalyticsV3
{
	public void Awake()
	{
		Trace.WriteLine("GoogleAnalyticsV3: awake");
	}

	public void StartSession()
	{
		Trace.WriteLine("GoogleAnalyticsV3: session start");
	}

	public void LogScreen(string title)
	{
		Trace.WriteLine("GoogleAnalyticsV3: screen " + title);
	}

	public void LogException(string description, bool isFatal)
	{
		Trace.WriteLine("GoogleAnalyticsV3: exception (fatal " + isFatal + ") " + description);
	}
}
