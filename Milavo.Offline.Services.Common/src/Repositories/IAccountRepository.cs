/*
 * Asynchronous contract for Account records: fetch one by Guid, list all, add, update, delete, and
 * a separate SaveChangesAsync call.
 */
using Milavo.Offline.Services.Common.Entities;

namespace Milavo.Offline.Services.Common.Repositories;

public interface IAccountRepository
{
    Task<Account> GetAccountAsync(Guid accountId);
    Task<IEnumerable<Account>> GetAllAccountsAsync();
    Task AddAccountAsync(Account account);
    Task UpdateAccountAsync(Account account);
    Task DeleteAccountAsync(Account account);
    Task SaveChangesAsync();
}
