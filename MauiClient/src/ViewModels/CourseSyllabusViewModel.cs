/*
 * View model for one course's syllabus, reading the course from the account's SelectedCourse and
 * deriving its name, description, chapters, background and audience label. Each unit's Completed
 * flag is kept in step with Client.CompletedUnits and is recomputed when the account changes, when
 * that collection changes, or when Initialize is called. Tapping a unit records it as the
 * account's selected unit, marks it alone as selected and opens the course route.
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
public partial class CourseSyllabusViewModel : ViewModelBase<CourseSyllabusViewModel>
{

    #region Constructor
    public CourseSyllabusViewModel(ILogger<CourseSyllabusViewModel> logger
        , DataRepository repo)
    {
        Repo = repo ?? throw new ArgumentNullException(nameof(repo));
        Repo.PropertyChanged += (s, e) =>
        {
            OnPropertyChanged(nameof(Course));
            OnPropertyChanged(nameof(CourseName));
            OnPropertyChanged(nameof(CourseDescription));
            OnPropertyChanged(nameof(Chapters));
            OnPropertyChanged(nameof(CourseGender));
            OnPropertyChanged(nameof(Background));
        };

        // Unlike the repository handler, this one also refreshes Completed flags, because those
        // depend on the current course and the selected user's Uid.
        if (Repo.Account is not null)
        {
            Repo.Account.PropertyChanged += (s, e) =>
            {
                OnPropertyChanged(nameof(Course));
                OnPropertyChanged(nameof(CourseName));
                OnPropertyChanged(nameof(CourseDescription));
                OnPropertyChanged(nameof(Chapters));
                OnPropertyChanged(nameof(CourseGender));
                OnPropertyChanged(nameof(Background));
                if (Course?.Chapters is not null)
                {
                    foreach (var chapter in Course?.Chapters!)
                    {
                        if (chapter.Units is not null)
                        {
                            foreach (var unit in chapter.Units)
                            {
                                // A unit counts as completed only if some record matches both its
                                // Id and the selected user's Uid; for example, a record for unit 7
                                // left by another user leaves unit 7 uncompleted.
                                unit.Completed =
                                    Client.CompletedUnits.Any(c =>
                                        c.UserUID == Repo.Account?.SelectedUser?.Uid && c.UnitID == unit.Id);
                            }
                        }
                    }
                }
            };

        }

        // Any change to the completion list re-marks every unit of the current course; there is no
        // per-item update.
        Client.CompletedUnits.CollectionChanged += (s, e) =>
        {
            if (Course?.Chapters is not null)
            {
                foreach (var chapter in Course?.Chapters!)
                {
                    if (chapter.Units is not null)
                    {
                        foreach (var unit in chapter.Units)
                        {
                            unit.Completed = Client.CompletedUnits.Any(c => c.UserUID == Repo.Account?.SelectedUser?.Uid && c.UnitID == unit.Id);
                        }
                    }
                }
            }
        };
    }
    #endregion
    #region Observable Properties
    [ObservableProperty]
    DataRepository _repo;
   #endregion

    #region Bindable Properties
    public CourseDTO Course => Repo.Account?.SelectedCourse;
    public string CourseName => Course?.Name ?? "";      
    public string CourseDescription => Course?.Description ?? "";
    public ObservableCollection<ChapterDTO> Chapters => Course?.Chapters;
    /// <summary>
    /// Falls back to TenantTools.DefaultHero when there is no course or it has no background.
    /// </summary>
    public string Background => Course?.Background ?? TenantTools.DefaultHero;
    public string CourseGender
    {
        get
        {
            // Gender 1 maps to the label for boys, 2 to girls and 3 to boys and girls; a null
            // course or any other value gives the "unknown" label.
            switch (Course?.Gender)
            {
                case 1: return "בנים";
                case 2: return "בנות";
                case 3: return "בנים ובנות";
                default: return "לא ידוע";
            }
        }
    }


    #endregion

    #region Bindable Commands
    [RelayCommand]
    private async Task BackTapped()
    {
        // A fresh GUID in the ref query makes each back navigation request a distinct URI.
        await Shell.Current.GoToAsync(new ShellNavigationState($"//CourseList?ref={Guid.NewGuid()}"), true);
    }

    [RelayCommand]
    private async Task UnitTapped(UnitDTO unit)
    {
        // Requires an account with a selected course to be present.
        Repo.Account!.SelectedUnit = unit;
        foreach(UnitDTO u in Repo.Account!.SelectedCourse!.Chapters.SelectMany(c => c.Units))
        {
            // Every unit across all chapters is updated, so only the tapped unit ends up Selected
            // and any earlier selection is cleared.
            u.Selected = u == unit;
        }
        await Shell.Current.GoToAsync(new ShellNavigationState($"//Course"), true);
    }
    #endregion

    #region Methods
    public void Initialize()
    {
        // Runs the same Completed recomputation as the event handlers on demand, without waiting
        // for a change event.
        if (Course?.Chapters is not null)
        {
            foreach (var chapter in Course?.Chapters!)
            {
                if (chapter.Units is not null)
                {
                    foreach (var unit in chapter.Units)
                    {
                        unit.Completed =
                            Client.CompletedUnits.Any(c =>
                                c.UserUID == Repo.Account?.SelectedUser?.Uid && c.UnitID == unit.Id);
                    }
                }
            }
        }
    }

    #endregion
}
