/*
 * View model for the course list, exposing the courses to show, the selected user and a no-courses
 * flag, all read live from the shared repository's account. The constructor hooks change events on
 * the repository, the account and both course collections, and each handler re-raises all four
 * derived properties. Selecting a course stores it on the account and then navigates to the
 * syllabus route.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Milavo.Offline.Shared.Communication.DTO;
using MauiClient.Repositories;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using static System.Net.Mime.MediaTypeNames;
using Image = Microsoft.Maui.Controls.Image;
using static System.Collections.Specialized.BitVector32;
using MauiClient.Views;
using Milavo.Offline.Shared.Communication;

namespace MauiClient.ViewModels;
public partial class CourseListViewModel : ViewModelBase<CourseListViewModel>
{

    #region Constructor
    public CourseListViewModel(ILogger<CourseListViewModel> logger
        , DataRepository repo)
    {
        // A null repository fails fast here, before any handler is attached.
        Repo = repo ?? throw new ArgumentNullException(nameof(repo));
        Repo.PropertyChanged += (s, e) => 
        {
            OnPropertyChanged(nameof(Repo));
            OnPropertyChanged(nameof(User));
            OnPropertyChanged(nameof(Courses));
            OnPropertyChanged(nameof(NoCourses));
        };
        // With no account at construction, only the repository's handler is attached; it relays
        // the account's arrival and later merges.
        if (Repo.Account is null) return;
        // Handlers attach to the account and collection instances present at construction; a
        // collection swapped in later is seen only through the account's or repository's own
        // change events.
        Repo.Account.PropertyChanged += (s, e) =>
        {
            OnPropertyChanged(nameof(Repo));
            OnPropertyChanged(nameof(User));
            OnPropertyChanged(nameof(Courses));
            OnPropertyChanged(nameof(NoCourses));
        };
        if (Repo.Account.Courses is not null) Repo.Account.Courses.CollectionChanged += (s, e) =>
        {
            OnPropertyChanged(nameof(Repo));
            OnPropertyChanged(nameof(User));
            OnPropertyChanged(nameof(Courses));
            OnPropertyChanged(nameof(NoCourses));
        };
        if (Repo.Account.SelectedUser is not null) Repo.Account.SelectedUser.Courses.CollectionChanged += (s, e) =>
        {
            OnPropertyChanged(nameof(Repo));
            OnPropertyChanged(nameof(User));
            OnPropertyChanged(nameof(Courses));
            OnPropertyChanged(nameof(NoCourses));    
        };

    }
    #endregion
    #region Observable Properties
    [ObservableProperty]
    DataRepository _repo;
   #endregion

    #region Bindable Properties
    public string Hero
    {
        get => TenantTools.DefaultHero;
    }
    public bool ShowHeroText
    {
        // The hero text is shown only when the tenant ID is exactly 1.
        get => TenantTools.TenantID == 1;
    }
    #endregion

    #region Bindable Commands
    [RelayCommand]
    private async Task CourseSelect(CourseDTO selectedCourse)
    {
        // With no account the course is not stored, but navigation still happens.
        if (Repo.Account is not null) Repo.Account.SelectedCourse = selectedCourse;
        await Shell.Current.GoToAsync(new ShellNavigationState($"//CourseSyllabus"));
    }
    #endregion

    #region Bindable Props
    public UserDTO User => Repo.Account?.SelectedUser;
    /// <summary>
    /// A selected user who is not a Child shows that user's own courses. Otherwise, including
    /// when no user is selected, the account's courses are shown.
    /// </summary>
    public ObservableCollection<CourseDTO> Courses => (User is not null && User!.Type != UserType.Child) ? Repo.Account?.SelectedUser?.Courses : Repo.Account?.Courses;
    /// <summary>
    /// A null collection counts as empty, so NoCourses is true both when there is no account and
    /// when the list has zero items.
    /// </summary>
    public bool NoCourses => (Courses?.Count() ?? 0) == 0;
    #endregion

    #region Methods


    #endregion
}
