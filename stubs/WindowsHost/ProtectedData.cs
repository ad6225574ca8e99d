// Stand-in for DPAPI (ProtectedData) off Windows, compiled into the common part there: the calls
// that AESKeyManager makes. Data is encrypted with AES under a key derived from this machine's id,
// so, as with the machine scope of DPAPI, any process on this machine can unprotect it.
namespace System.Security.Cryptography;

internal enum DataProtectionScope
{
    CurrentUser,
    LocalMachine
}

internal static class ProtectedData
{
    public static byte[] Protect(byte[] userData, byte[]? optionalEntropy, DataProtectionScope scope)
    {
        using var aes = Aes.Create();
        aes.Key = MachineKey(optionalEntropy);
        return [.. aes.IV, .. aes.EncryptCbc(userData, aes.IV)];
    }

    public static byte[] Unprotect(byte[] encryptedData, byte[]? optionalEntropy, DataProtectionScope scope)
    {
        using var aes = Aes.Create();
        aes.Key = MachineKey(optionalEntropy);
        return aes.DecryptCbc(encryptedData.AsSpan(16), encryptedData.AsSpan(0, 16));
    }

    private static byte[] MachineKey(byte[]? entropy)
    {
        var machine = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
        return SHA256.HashData([.. System.Text.Encoding.UTF8.GetBytes(machine), .. entropy ?? []]);
    }
}
