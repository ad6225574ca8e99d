/*
 * Reads completed-unit rows and stages changes to them in MainDbContext; add, update and delete
 * only mark entities in the change tracker, so nothing is written until SaveChangesAsync runs.
 */
using Milavo.Offline.Services.Common.Contexts;
using Milavo.Offline.Services.Common.Entities;
using Microsoft.EntityFrameworkCore;

namespace Milavo.Offline.Services.Common.Repositories
{
	public class CompletedUnitsRepository : ICompletedUnitsRepository
	{
		private readonly MainDbContext _context;

		public CompletedUnitsRepository(MainDbContext context)
		{
			_context = context;
		}

		/// <summary>
		/// Filters on account and course only, so rows for every user in that account come back;
		/// the list is empty when none match.
		/// </summary>
		public async Task<IEnumerable<CompletedUnit>> GetCompletedUnitsAsync(Guid accountUID, int courseID)
		{
			return await _context.CompletedUnits
				.Where(cu => cu.AccountUID == accountUID && cu.CourseID == courseID)
				.ToListAsync();
		}

		/// <summary>
		/// Returns null when no row matches all three keys.
		/// </summary>
		public async Task<CompletedUnit> GetCompletedUnitAsync(Guid accountUID, int unitId, Guid userUID)
		{
			return await _context.CompletedUnits
				.FirstOrDefaultAsync(cu => cu.AccountUID == accountUID && cu.UnitID == unitId && cu.UserUID == userUID);
		}

		public async Task AddCompletedUnitAsync(CompletedUnit completedUnit)
		{
			await _context.CompletedUnits.AddAsync(completedUnit);
		}

		public async Task UpdateCompletedUnitAsync(CompletedUnit completedUnit)
		{
			_context.CompletedUnits.Update(completedUnit);
		}

		public async Task DeleteCompletedUnitAsync(CompletedUnit completedUnit)
		{
			_context.CompletedUnits.Remove(completedUnit);
		}

		/// <summary>
		/// Writes all staged adds, updates and deletes in one call.
		/// </summary>
		public async Task SaveChangesAsync()
		{
			await _context.SaveChangesAsync();
		}
	}
}
