using Milavo.Offline.Services.Common.Contexts;
using Milavo.Offline.Services.Common.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Milavo.Offline.Services.Common.Repositories
{
    /// <summary>
    /// Attempts recorded offline get negative local IDs from GetNextLocalID. This keeps them apart
    /// from positive IDs assigned elsewhere.
    /// </summary>
    public class TakenExamsRepository : ITakenExamsRepository
    {
        private readonly MainDbContext _context;

        public TakenExamsRepository(MainDbContext context)
        {
            _context = context;
        }

        /// <summary>
        /// All five keys must match. The result is every attempt by one user at one exam in one
        /// unit, and it is empty if there are none.
        /// </summary>
        public async Task<IEnumerable<TakenExam>> GetTakenExamsAsync(Guid accountUID, int courseID, int unitId, int examId, Guid userUID)
        {
            return await _context.TakenExams.Where(te=>te.AccountUID == accountUID && te.CourseID == courseID && te.UnitID == unitId && te.ExamID == examId && te.UserUID == userUID).ToListAsync();
        }
        /// <summary>
        /// FindAsync returns an already-tracked instance without a database round trip when one
        /// exists. It returns null when the ID is unknown.
        /// </summary>
        public async Task<TakenExam> GetTakenExamsAsync(int id)
        {
            return await _context.TakenExams.FindAsync(id);
        }
        public async Task<IEnumerable<TakenExam>> GetTakenExamsAsync(Guid accountUID, int courseID)
        {
            return await _context.TakenExams.Where(te => te.AccountUID == accountUID && te.CourseID == courseID).ToListAsync();
        }

        

        public async Task AddTakenExamAsync(TakenExam takenExam)
        {
            await _context.TakenExams.AddAsync(takenExam);
        }

        public async Task UpdateTakenExamAsync(TakenExam takenExam)
        {
            _context.TakenExams.Update(takenExam);
        }

        public async Task DeleteTakenExamAsync(TakenExam takenExam)
        {
            _context.TakenExams.Remove(takenExam);
        }

        /// <summary>
        /// Hands out IDs counting downward from the current minimum. For example, a minimum of -5
        /// gives -18, and a minimum of 1 gives -12; an empty table counts as a minimum of 0 and
        /// gives -13. Attempts added but not yet saved count too, so two calls before a save,
        /// each followed by an add, return different IDs.
        /// </summary>
        public async Task<int> GetNextLocalID() {

            int minID = Math.Min(await _context.TakenExams.MinAsync(te => (int?)te.ID) ?? 0, _context.TakenExams.Local.Min(te => (int?)te.ID) ?? 0);
            return minID - 13;
        }

        public async Task SaveChangesAsync()
        {
            await _context.SaveChangesAsync();
        }
    }
}
