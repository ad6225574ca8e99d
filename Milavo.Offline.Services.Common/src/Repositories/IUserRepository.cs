/*
 * Asynchronous contract for User records keyed by Guid: fetch, list, add, update, delete and save.
 * It also looks up a user by a string token.
 */
using Milavo.Offline.Services.Common.Entities;

namespace Milavo.Offline.Services.Common.Repositories;

public interface IUserRepository
{
    Task<User> GetUserAsync(Guid userId);
    Task<IEnumerable<User>> GetAllUsersAsync();
    Task AddUserAsync(User user);
    Task UpdateUserAsync(User user);
    Task DeleteUserAsync(User user);
    Task SaveChangesAsync();
	Task<User> GetUserByTokenAsync(string token);
}
