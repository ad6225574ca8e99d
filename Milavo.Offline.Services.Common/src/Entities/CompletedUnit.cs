/*
 * Records that a user completed a unit of a course under an account; the composite key allows one
 * row per such combination.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
namespace Milavo.Offline.Services.Common.Entities;

[PrimaryKey(nameof(AccountUID),nameof(CourseID), nameof(UnitID),nameof(UserUID))]
public class CompletedUnit
{
    public Guid AccountUID { get; set; }
    public int CourseID { get; set; }
    public int UnitID { get; set; }
    public Guid UserUID { get; set; }
    public DateTime Created { get; set; }
    public bool FlagForDelete { get; set; }
}
