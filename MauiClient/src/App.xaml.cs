namespace MauiClient;

using System;
using System.IO;
using System.Threading.Tasks;
using Milavo.Offline.Shared.Communication;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
#if WINDOWS
using WinRT;
#endif

/// <summary>
/// Provides application-specific behavior to supplement the default Application class.
/// </summary>
public partial class App : Application
{
    /// <summary>
    /// Initializes the singleton application object.  This is the first line of authored code
    /// executed, and as such is the logical equivalent of main() or WinMain().
    /// </summary>
    public App()
    {
        InitializeComponent();

        // Forces the light theme whatever the system setting is.
        UserAppTheme = AppTheme.Light;

        AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
        TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;

#if WINDOWS
        if (DeviceInfo.Platform == DevicePlatform.WinUI)
        {
            // Runs each time a window handler maps its window, so every MAUI window gets the icon,
            // not only the first.
            Microsoft.Maui.Handlers.WindowHandler.Mapper.AppendToMapping(nameof(IWindow), (handler, view) =>
            {
                var window = handler.PlatformView;
                IntPtr hWnd = WinRT.Interop.WindowNative.GetWindowHandle(window);
                Microsoft.UI.WindowId wndId = Microsoft.UI.Win32Interop.GetWindowIdFromWindow(hWnd);
                Microsoft.UI.Windowing.AppWindow wnd = Microsoft.UI.Windowing.AppWindow.GetFromWindowId(wndId);
                // Resolved against the current working directory, not the executable folder, so a
                // different start directory changes which file is read.
                wnd.SetIcon(Path.Combine(Environment.CurrentDirectory, "main.ico"));
            });
        }
#endif

        MainPage = new AppShell();
    }
    protected override Microsoft.Maui.Controls.Window CreateWindow(IActivationState activationState)
    {
        var window = base.CreateWindow(activationState);
        // Size in device-independent units, applied before the window is shown.
        window.Width = 1000;
        window.Height = 750;
        return window;
    }
    private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        // Log unhandled exceptions
        if (e.ExceptionObject is Exception ex)
        {
            ExceptionLogger.LogException(ex);
        }
    }
    private void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
    {
        // Log unobserved task exceptions
        ExceptionLogger.LogException(e.Exception);
        // Marking the exception observed keeps it from being raised again when the task is
        // finalized.
        e.SetObserved(); // Mark as handled to prevent app crashes
    }
}

public static class ExceptionLogger
{
    public static void LogException(Exception ex)
    {
        // Logging must never throw from inside an unhandled-exception handler, so any failure here
        // is swallowed.
        try
        {
            string logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "error.log");
            // Appends, so the file grows without limit across runs.
            File.AppendAllText(logPath, $"{DateTime.Now}: {ex.ToString()}\n");
        }
        catch
        {
            // Ignore logging errors
        }
    }
}
