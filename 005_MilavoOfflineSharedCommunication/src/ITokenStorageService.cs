namespace Milavo.Offline.Shared.Communication;
public interface ITokenStorageService
{
  /// <summary>
  /// Despite the Async name this returns void, so callers cannot await the save.
  /// </summary>
  void SaveTokenAsync(Guid accountUID);
  Task<Guid?> GetTokenAsync();
}
