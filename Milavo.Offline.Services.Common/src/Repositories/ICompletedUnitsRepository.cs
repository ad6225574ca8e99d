/*
 * Asynchronous contract for completed-unit records. They can be listed for an account and course,
 * or fetched one at a time by account, unit and user. The single lookup takes no course id, so the
 * unit id alone identifies the unit there.
 */
using Milavo.Offline.Services.Common.Entities;

namespace Milavo.Offline.Services.Common.Repositories;

public interface ICompletedUnitsRepository
{
    Task<IEnumerable<CompletedUnit>> GetCompletedUnitsAsync(Guid accountUID, int courseID);
    Task<CompletedUnit> GetCompletedUnitAsync(Guid accountUID, int unitId, Guid userUID);
    Task AddCompletedUnitAsync(CompletedUnit completedUnit);
    Task UpdateCompletedUnitAsync(CompletedUnit completedUnit);
    Task DeleteCompletedUnitAsync(CompletedUnit completedUnit);
    Task SaveChangesAsync();
}
