#pragma warning disable 1591
namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Versioning;

    /// <summary>
    /// Runs once when the module loads, before any app code, so the Windows App SDK runtime is
    /// ready before the first WinUI type is touched.
    /// </summary>
    class AutoInitialize
    {
        [global::System.Runtime.CompilerServices.ModuleInitializer]
        internal static void AccessWindowsAppSDK()
        {
            // The native DLL Microsoft.ui.xaml.dll looks for a directory
            // called 'WinUI3' and subdirectory 'Assets' relative to the current
            // process executable location. There are WindowsAppSDK image assets
            // in the 'Assets' directory that are used by the XAML Framework.
            // The variable MICROSOFT_WINDOWSAPPRUNTIME_BASE_DIRECTORY
            // is used by Microsoft.ui.xaml.dll to look for that WinUI3\\Assets
            // directory.
            Environment.SetEnvironmentVariable("MICROSOFT_WINDOWSAPPRUNTIME_BASE_DIRECTORY", AppContext.BaseDirectory);
            // The base-directory variable is set first so the runtime can find its assets once it
            // loads.
            NativeMethods.WindowsAppRuntime_EnsureIsLoaded();
        }
    }
}

#pragma warning restore 1591
