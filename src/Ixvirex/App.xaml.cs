/*
 * Shuts the application down at startup when another process with the same process name is already
 * running.
 */
using System.Diagnostics;
using System.Linq;
using System.Windows;

namespace Ixvirex
{
    /// <summary>
    /// App.xaml 的互動邏輯
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            IsAppAlreadyRunning();
        }
        private static void IsAppAlreadyRunning()
        {
            Process currentProcess = Process.GetCurrentProcess();

            // The current process always matches its own name, so only processes with a different
            // Id count as another instance.
            if (Process.GetProcessesByName(currentProcess.ProcessName).Any(p => p.Id != currentProcess.Id))
            {
                Application.Current.Shutdown();
            }
        }
    }
}
