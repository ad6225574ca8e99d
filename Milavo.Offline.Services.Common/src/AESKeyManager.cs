/*
 * Keeps one AES key and IV per registry location: the first call generates them with Aes.Create,
 * stores each DPAPI-protected as a binary value under a current-user registry key, and later calls
 * read the stored values back and unprotect them. Callers get plaintext arrays and never touch the
 * registry or DPAPI themselves.
 */
using Microsoft.Win32;
using System.Security.Cryptography;

namespace Milavo.Offline.Services.Common
{
    public class AESKeyManager
    {
        private const string RegistryPath = @"SOFTWARE\{F911B3B8-04BB-491C-873A-4D8B0777C957}\{44C255AD-6931-4187-9BEE-49F2E36BF491}";

        public static (byte[] Key, byte[] IV) GetOrCreateKeyAndIV()
        {
            // Check if the key and IV are already stored for FILES
            byte[]? key = GetRegistryValue("{F449F7A1-EA2C-4AA5-B7CB-008B1F5172A0}");
            byte[]? iv = GetRegistryValue("{E1750432-5EA8-4FE8-9CDE-BB1AA8801B47}");

            // If not found, generate new key and IV
            if (key == null || iv == null)
            {
                using Aes aes = Aes.Create();
                // If only one of the two values was present, both are regenerated and overwritten,
                // so a key is never paired with an IV from an earlier generation.
                key = aes.Key;
                iv = aes.IV;                

                // Store key and IV in encrypted form in the registry
                SetRegistryValue("{F449F7A1-EA2C-4AA5-B7CB-008B1F5172A0}", Protect(key));
                SetRegistryValue("{E1750432-5EA8-4FE8-9CDE-BB1AA8801B47}", Protect(iv));
            }
            else
            {
                // Decrypt key and IV from the registry
                key = Unprotect(key);
                iv = Unprotect(iv);
            }

            return (key, iv);
        }


        private static byte[]? GetRegistryValue(string name)
        {
            using RegistryKey? baseKey = Registry.CurrentUser.OpenSubKey(RegistryPath);
            // Yields null when the subkey or value is missing or the value is not binary, which
            // sends the caller into generation.
            return baseKey?.GetValue(name) as byte[];
        }

        private static void SetRegistryValue(string name, byte[] data)
        {
            using RegistryKey baseKey = Registry.CurrentUser.CreateSubKey(RegistryPath);
            baseKey.SetValue(name, data, RegistryValueKind.Binary);
        }

        /// <summary>
        /// LocalMachine scope ties the blobs to this machine, so Unprotect throws for values copied
        /// from another machine.
        /// </summary>
        private static byte[] Protect(byte[] data) => ProtectedData.Protect(data, null, DataProtectionScope.LocalMachine);
        private static byte[] Unprotect(byte[] data) => ProtectedData.Unprotect(data, null, DataProtectionScope.LocalMachine);
    }
}
