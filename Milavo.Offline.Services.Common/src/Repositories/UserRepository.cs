/*
 * Reads, stages and saves User entities on one Entity Framework Core context. Getters return null
 * when nothing matches, and staged adds, updates and deletes reach the database only when
 * SaveChangesAsync runs.
 */
using Milavo.Offline.Services.Common.Contexts;
using Milavo.Offline.Services.Common.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Milavo.Offline.Services.Common.Repositories
{
    public class UserRepository : IUserRepository
    {
        private readonly MainDbContext _context;

        public UserRepository(MainDbContext context)
        {
            _context = context;
        }

        public async Task<User> GetUserAsync(Guid userId)
        {
            // Loads the user's Courses eagerly, but not the courses' chapters or units.
            return await _context.Users.Include(u => u.Courses).FirstOrDefaultAsync(u=>u.UID == userId);
        }

        public async Task<IEnumerable<User>> GetAllUsersAsync()
        {
            return await _context.Users.Include(u => u.Courses).ToListAsync();
        }

        public async Task AddUserAsync(User user)
        {
            // The check queries the database by UID, so a stored user is updated instead of added
            // a second time; users staged but not yet saved are not seen by it.
            if (await _context.Users.AnyAsync(u => u.UID == user.UID))
            {
                _context.Users.Update(user);
            }
            else
            {
                await _context.Users.AddAsync(user);
            }
        }

        public async Task UpdateUserAsync(User user)
        {
            _context.Users.Update(user);
        }

        public async Task DeleteUserAsync(User user)
        {
            _context.Users.Remove(user);
        }

        public async Task SaveChangesAsync()
        {
            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Returns null when no user holds the token.
        /// </summary>
        public async Task<User?> GetUserByTokenAsync(string token)
        {
            // Matches on Token equality and returns the first user the database yields.
            return await _context.Users.FirstOrDefaultAsync(u => u.Token == token);
        }
    }
}
