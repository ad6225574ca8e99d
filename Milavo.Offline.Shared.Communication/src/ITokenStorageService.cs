/*
 * Async contract for storing an account Guid and reading it back.
 */
namespace Milavo.Offline.Shared.Communication;
public interface ITokenStorageService
{
  Task SaveTokenAsync(Guid accountUID);
  /// <summary>
  /// Nullable result, so callers must handle no stored value.
  /// </summary>
  Task<Guid?> GetTokenAsync();
}
