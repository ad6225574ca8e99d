/*
 * Starts the headless client from the shared "client" fixture and checks that its first page is
 * the login page, under an AppShell built from the same provider that MauiProgram exposes. It then
 * logs in, waits for course 101 to sync and visits every shell route, checking that each shown
 * page and its binding context are the container's own instances.
 */
using MauiClient;
using MauiClient.Repositories;
using MauiClient.ViewModels;
using MauiClient.Views;
using Xunit;

namespace Milavo.Offline.Tests;

[Collection("client")]
public class ClientStartTests
{
    private readonly Headless _client;

    public ClientStartTests(Headless client) => _client = client;

    [Fact]
    public async Task TheAppBuildsItsShellAndMakesEveryRoutesPageFromItsServices()
    {
        Assert.IsType<LoginPage>(_client.StartApp());
        Assert.IsType<AppShell>(Shell.Current);
        Assert.Same(_client.App.Services, MauiProgram.ServiceProvider);

        // SyncedAsync waits until course 101 has chapters; without it the Single lookups below
        // could find no course or unit and throw.
        await _client.StartLoggedInAsync();
        await _client.SyncedAsync(101);
        var account = _client.Repo.Account!;
        account.SelectedUser = account.Users[0];
        account.SelectedCourse = account.Courses.Single(c => c.Id == 101);
        account.SelectedUnit = account.SelectedCourse.Chapters.SelectMany(c => c.Units).Single(u => u.Id == 10122);

        foreach (var (route, page, viewModel) in new (string, Type, Type)[]
                 {
                     ("Login", typeof(LoginPage), typeof(LoginViewModel)),
                     ("SecondPage", typeof(SecondPage), typeof(SecondPageViewModel)),
                     ("CourseList", typeof(CourseListPage), typeof(CourseListViewModel)),
                     ("CourseSyllabus", typeof(CourseSyllabus), typeof(CourseSyllabusViewModel)),
                     ("Course", typeof(CourseView), typeof(CourseViewModel)),
                     ("Exam", typeof(Exam), typeof(ExamViewModel))
                 })
        {
            var shown = await _client.GoToAsync(route);
            Assert.Equal("//" + route, _client.Location);
            // Same, not Equal: the container must hand out one shared instance of each page type,
            // and the shell must show that instance.
            Assert.Same(_client.App.Services.GetService(page), shown);
            Assert.Same(_client.App.Services.GetService(viewModel), shown.BindingContext);
        }
        // The course view model must hold the container's DataRepository, the one the fixture's
        // Repo reads.
        Assert.Same(_client.Get<DataRepository>(), _client.Get<CourseViewModel>().Repo);
    }
}
