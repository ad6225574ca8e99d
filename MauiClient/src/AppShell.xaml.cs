/*
 * Builds the app's shell, fixing left-to-right layout and titling it with the tenant name and a
 * three-part app version.
 */
namespace MauiClient;
using Milavo.Offline.Shared.Communication;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

public partial class AppShell : Shell
{
    public AppShell()
    {
        InitializeComponent();
        FlowDirection = Microsoft.Maui.FlowDirection.LeftToRight;
        Title = TenantTools.Name + " - " + AppInfo.Version.ToString(3);
    }
}
