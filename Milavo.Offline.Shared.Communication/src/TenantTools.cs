/*
 * Works out which tenant this install serves from a registry value keyed by the working folder,
 * then derives the tenant's port, display name, logo, hero image, API host and referer from it. A
 * negative value marks a QA install: IsQA rereads the registry on each access, while TenantID
 * keeps the absolute value read once.
 */
using Microsoft.Win32;

namespace Milavo.Offline.Shared.Communication;

public static class TenantTools
{
    private const int DEFAULT_TENANT = 4;
    public static bool IsQA => GetTenantID() < 0;

    /// <summary>
    /// Example: tenant 3 gives port 7067.
    /// </summary>
    public static int TenantPort => 7064 + TenantID;

    public static string Name => TenantID switch
    {
        1 => "Brightpath",
        2 => "Summit Academy",
        3 => "Harbor School",
        4 => "מיסטר ספיקר - Brightpath",
        _ => "No Name"
    } + (IsQA ? " ** QA ** QA ** QA ** QA ** QA ** QA ** QA **" : "");

    /// <summary>
    /// Latest tenant number from registry.
    /// </summary>
    public static int TenantID { get; } = Math.Abs(GetTenantID());

    public static string Logo => $"logo_{TenantID}.png";

    public static string DefaultHero => TenantID switch
    {
        2 => "cytavex_hero.png",
        4 => "english_hero.png",
        _ => "default_hero.png"
    };

    public static string TenantAPIHost =>
        IsQA ? "https://offline.brightpath-qa.example/v1/" : "https://offline.brightpath.example/v1/";

    public static string Referer => TenantID switch
    {
        2 => "https://summit.brightpath.example",
        3 => "https://harbor.brightpath.example",
        4 => "https://english.brightpath.example",
        _ => "https://app.brightpath.example"
    };

    private static int GetTenantID()
    {
        try
        {
            var path = Environment.CurrentDirectory;
            // A working folder ending in "server" looks up its parent folder's entry instead.
            if (path.EndsWith("server", StringComparison.InvariantCultureIgnoreCase))
            {
                path = Path.GetFullPath(Path.Combine(path, ".."));
            }

            var tenantID = 0;
            using (var key = Registry.LocalMachine.OpenSubKey(@"Software\Milavo\Tenants"))
            {
                if (key != null)
                {
                    // A missing or non-numeric value leaves tenantID at 0, which falls back to the
                    // default tenant.
                    int.TryParse(key.GetValue(path)?.ToString(), out tenantID);
                }
            }

            if (tenantID == 0)
            {
                return DEFAULT_TENANT;
            }

            return tenantID;
        }
        catch
        {
            // Any failure reading the registry also yields tenant 4.
            return DEFAULT_TENANT;
        }
    }
}
