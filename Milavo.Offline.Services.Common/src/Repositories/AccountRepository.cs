/*
 * Reads and writes Account records through a MainDbContext that is injected once and held for the
 * repository's lifetime. The single-account read eagerly loads the full course tree (chapters,
 * units and each unit's content), both under the account itself and under each of its users. The
 * list read loads only one level of courses. Add, update and delete only stage changes in the
 * context's change tracker, so callers must call SaveChangesAsync afterwards to write them to the
 * database.
 */
using Milavo.Offline.Services.Common.Contexts;
using Milavo.Offline.Services.Common.Entities;
using Microsoft.EntityFrameworkCore;

namespace Milavo.Offline.Services.Common.Repositories
{
	public class AccountRepository : IAccountRepository
	{
		private readonly MainDbContext _context;
		public AccountRepository(MainDbContext context)
		{
			_context = context;
		}

		public async Task<Account> GetAccountAsync(Guid accountId)
		{
			// Each Include chain can end at only one leaf, so the Courses, Chapters, Units path is
			// repeated once per unit navigation, and Exam appears twice to load both Settings and
			// Questions. Returns null when no account has the given UID.
			return await _context.Accounts
				.Include(a => a.Courses)
				.ThenInclude(c => c.Chapters)
				.ThenInclude(ch => ch.Units)
				.ThenInclude(u => u.Video)

				.Include(a => a.Courses)
				.ThenInclude(c => c.Chapters)
				.ThenInclude(ch => ch.Units)
				.ThenInclude(u => u.Article)

				.Include(a => a.Courses)
				.ThenInclude(c => c.Chapters)
				.ThenInclude(ch => ch.Units)
				.ThenInclude(u => u.Attachments)

				.Include(a => a.Courses)
				.ThenInclude(c => c.Chapters)
				.ThenInclude(ch => ch.Units)
				.ThenInclude(u => u.Game)

				.Include(a => a.Courses)
				.ThenInclude(c => c.Chapters)
				.ThenInclude(ch => ch.Units)
				.ThenInclude(u => u.Exam)
				.ThenInclude(e => e.Settings)

				.Include(a => a.Courses)
				.ThenInclude(c => c.Chapters)
				.ThenInclude(ch => ch.Units)
				.ThenInclude(u => u.Exam)
				.ThenInclude(e => e.Questions)


				.Include(a => a.Users)
				.ThenInclude(u => u.Courses)
				.ThenInclude(c => c.Chapters)
				.ThenInclude(ch => ch.Units)
				.ThenInclude(u => u.Video)

				.Include(a => a.Users)
				.ThenInclude(u => u.Courses)
				.ThenInclude(c => c.Chapters)
				.ThenInclude(ch => ch.Units)
				.ThenInclude(u => u.Article)

				.Include(a => a.Users)
				.ThenInclude(u => u.Courses)
				.ThenInclude(c => c.Chapters)
				.ThenInclude(ch => ch.Units)
				.ThenInclude(u => u.Attachments)

				.Include(a => a.Users)
				.ThenInclude(u => u.Courses)
				.ThenInclude(c => c.Chapters)
				.ThenInclude(ch => ch.Units)
				.ThenInclude(u => u.Game)

				.Include(a => a.Users)
				.ThenInclude(u => u.Courses)
				.ThenInclude(c => c.Chapters)
				.ThenInclude(ch => ch.Units)
				.ThenInclude(u => u.Exam)
				.ThenInclude(e => e.Settings)

				.Include(a => a.Users)
				.ThenInclude(u => u.Courses)
				.ThenInclude(c => c.Chapters)
				.ThenInclude(ch => ch.Units)
				.ThenInclude(u => u.Exam)
				.ThenInclude(e => e.Questions)

				.FirstOrDefaultAsync(a => a.UID == accountId);
		}

		public async Task<IEnumerable<Account>> GetAllAccountsAsync()
		{
			// Chapters and units are not loaded here, so callers that need unit content must use
			// GetAccountAsync.
			return await _context.Accounts
				.Include(a => a.Users)
				.ThenInclude(u => u.Courses)
				.Include(a => a.Courses)
				.ToListAsync();
		}

		public async Task AddAccountAsync(Account account)
		{
			// Staged only; the account gets no database row until SaveChangesAsync runs.
			await _context.Accounts.AddAsync(account);
		}

		public async Task UpdateAccountAsync(Account account)
		{
			_context.Accounts.Update(account);
		}

		public async Task DeleteAccountAsync(Account account)
		{
			_context.Accounts.Remove(account);
		}

		public async Task SaveChangesAsync()
		{
			await _context.SaveChangesAsync();
		}
	}
}
