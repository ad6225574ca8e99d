/*
 * Asynchronous contract for taken-exam records. GetTakenExamsAsync has three overloads: filter by
 * account, course, unit, exam and user; filter by account and course; or fetch by int id.
 * GetNextLocalID returns an int asynchronously.
 */
using Milavo.Offline.Services.Common.Entities;

namespace Milavo.Offline.Services.Common.Repositories;

public interface ITakenExamsRepository
{
    Task<IEnumerable<TakenExam>> GetTakenExamsAsync(Guid accountUID, int courseID, int unitId, int examId, Guid userUID);
    /// <summary>
    /// Despite the plural name, this overload returns a single TakenExam for one int id.
    /// </summary>
    Task<TakenExam> GetTakenExamsAsync(int id);
	Task<IEnumerable<TakenExam>> GetTakenExamsAsync(Guid accountUID, int courseID);
	
    Task AddTakenExamAsync(TakenExam takenExam);
    Task UpdateTakenExamAsync(TakenExam takenExam);
    Task DeleteTakenExamAsync(TakenExam takenExam);
    Task SaveChangesAsync();
	
	Task<int> GetNextLocalID();
}
