// Stand-in for the Windows registry off Windows, compiled into the common part there: the members
// that AESKeyManager calls. A key is a folder and a binary value a file, under the user's local
// application-data folder, so a value written once comes back after a restart.
namespace Microsoft.Win32;

internal static class Registry
{
    public static RegistryKey CurrentUser { get; } = new(Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "registry", "HKEY_CURRENT_USER"));
}

internal sealed class RegistryKey : IDisposable
{
    private readonly string _folder;

    internal RegistryKey(string folder) => _folder = folder;

    public RegistryKey? OpenSubKey(string name) => Directory.Exists(SubFolder(name)) ? new RegistryKey(SubFolder(name)) : null;

    public RegistryKey CreateSubKey(string subkey) => new(Directory.CreateDirectory(SubFolder(subkey)).FullName);

    public object? GetValue(string? name) => File.Exists(ValueFile(name)) ? File.ReadAllBytes(ValueFile(name)) : null;

    public void SetValue(string? name, object value, RegistryValueKind valueKind) => File.WriteAllBytes(ValueFile(name), (byte[])value);

    public void Dispose()
    {
    }

    private string SubFolder(string name) => Path.Combine([_folder, .. name.Split('\\')]);

    private string ValueFile(string? name) => Path.Combine(_folder, name ?? "(default)");
}
