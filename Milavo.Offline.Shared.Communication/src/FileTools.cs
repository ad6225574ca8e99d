namespace Milavo.Offline.Shared.Communication;

public static class FileTools
{
    public static string SpecialFolder { get; } =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Data3");

    /// <summary>
    /// The folder of a queue of events for the cloud (games, exams or completed) under the common
    /// application-data folder, C:\ProgramData on Windows.
    /// </summary>
    public static string GetQueueFolder(string kind) =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "Data", "tenants", TenantTools.TenantID.ToString(), kind, "event-q");

    public static string GetFullPath(string path, bool trash = false, bool common = false)
    {
        var basePath = common ? SpecialFolder : Environment.CurrentDirectory;
        // An empty segment adds nothing, so without trash the path stays under the base. A leading
        // backslash is trimmed so Combine does not treat the path as rooted.
        return Path.Combine(basePath, trash ? "trash" : "", path.TrimStart('\\'));
    }
}
