/*
 * Keeps one account GUID in a per-user file, encrypted with ASP.NET Core Data Protection and
 * stored as Base64 text. The constructor creates the protector and the file's folder. Saving
 * overwrites the file. Reading returns null when the file is missing or its text cannot be decoded
 * or unprotected.
 */
using Microsoft.AspNetCore.DataProtection;

namespace Milavo.Offline.Shared.Communication;

public class TokenStorageService : ITokenStorageService
{
    private readonly IDataProtector _protector;
    private readonly string _tokenFilePath;

    public TokenStorageService(IDataProtectionProvider dataProtectionProvider)
    {
        // The purpose string must stay the same or earlier saved tokens can no longer be
        // unprotected.
        _protector = dataProtectionProvider.CreateProtector("JWTTokenProtector");
        _tokenFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Milavo Client", "token.dat");
        Directory.CreateDirectory(Path.GetDirectoryName(_tokenFilePath) ?? "");
    }

    public async Task SaveTokenAsync(Guid accountUID)
    {
        // The GUID's 16 raw bytes are protected, not its string form, so reading rebuilds it with
        // the byte-array constructor.
        var protectedToken = _protector.Protect(accountUID.ToByteArray());
        await File.WriteAllTextAsync(_tokenFilePath, Convert.ToBase64String(protectedToken));
    }

    public async Task<Guid?> GetTokenAsync()
    {
        // A missing file means no stored account.
        if (!File.Exists(_tokenFilePath)) return null;

        try
        {
            var protectedToken = await File.ReadAllTextAsync(_tokenFilePath);
            return new Guid(_protector.Unprotect(Convert.FromBase64String(protectedToken)));
        }
        catch
        {
            return null;
        }
    }
}
