using Milavo.Offline.Shared.Communication.DTO;
using Milavo.Offline.Shared.Communication.DTO.Exams;

namespace Milavo.Offline.Shared.Communication;

/// <summary>
/// The client side of the service's hub. Calls act for the account that logged in, else for the
/// one the token storage holds.
/// </summary>
public interface IClient
{
    event Action<AccountDTO> UpdateAccount;
    event Action<string> FileSyncUpdate;
    event Action<bool> OnlineStatus;

    Task<AccountDTO?> AccountLoginAsync(string username, string password);
    Task<AccountDTO?> GetAccountAsync();
    Task DeleteAccountAsync();
    Task Completed(int courseId, int unitId, Guid userUid, bool value);
    Task SetUnitSync(int unitId, bool synced);
    Task ExamEnded(UserExamFromLocalApp exam);
}
