/*
 * Starts a plain station and checks that the service answers its root text, has created the
 * expected tables in a new SQLite file and has recorded exactly one Entity Framework migration.
 */
using Xunit;

namespace Milavo.Offline.Tests;

public class ServiceStartTests : IClassFixture<Station>
{
    private readonly Station _station;

    public ServiceStartTests(Station station) => _station = station;

    [Fact]
    public async Task StartFromCleanFolderMigratesAndAnswers()
    {
        Assert.Equal("SignalR endpoints are available at /authhub", await _station.Service.GetStringAsync("/"));

        var tables = _station.Query("SELECT name FROM sqlite_master WHERE type = 'table'").Select(r => (string)r[0]!).ToList();
        // Superset allows tables beyond this list, such as the migrations history table.
        Assert.Superset(new HashSet<string> { "Accounts", "Users", "Courses", "Chapters", "Units", "Attachments", "Articles",
            "Videos", "Games", "Exams", "ExamSettings", "ExamQuestions", "CompletedUnits", "TakenExams", "AccountCourses", "UserCourses" },
            tables.ToHashSet());
        Assert.Single(_station.Query("SELECT MigrationId FROM __EFMigrationsHistory"));
    }
}
