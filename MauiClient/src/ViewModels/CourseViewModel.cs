/*
 * Backs a course page: it exposes the account's selected course and unit from the repository,
 * decides what the embedded web view shows, and tracks unit completion for the selected user. The
 * constructor wires three flows. Account changes re-announce every derived property. Changes to
 * the client's completed-unit records refresh each unit's Completed flag. Changes to PercentViewed
 * can report completion on their own. Commands move between units, open attachments, toggle sync
 * and navigate away, and Initialize stamps the completion flags from the records already present.
 */
using CommunityToolkit.Maui;
using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Milavo.Offline.Shared.Communication;
using Milavo.Offline.Shared.Communication.DTO;
using MauiClient.Repositories;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;
using System.Diagnostics;


namespace MauiClient.ViewModels
{
    public partial class CourseViewModel : ViewModelBase<CourseViewModel>
    {
        /// <summary>
        /// When this folder exists on the machine it replaces the bundled Server folder, both for
        /// attachments and for article files.
        /// </summary>
        const string DebugServerPath = "D:\\Projects\\MilavoOffline\\Services\\Server\\bin\\Debug\\net8.0-windows\\win-x64";

        [ObservableProperty]
        DataRepository _repo;
        /// <summary>
        /// Writes such as completion and sync go through this field, while completion and exam
        /// records are read through Client.
        /// </summary>
        readonly IClient _client;

        /// <summary>
        /// CanMarkComplete depends on this value, so it is re-announced too; the constructor's
        /// PercentViewed handler also watches it for automatic completion.
        /// </summary>
        [ObservableProperty, NotifyPropertyChangedFor(nameof(CanMarkComplete))]
        double percentViewed;

        public CourseViewModel(ILogger<CourseViewModel> logger, DataRepository repo, IClient client)
            : base()
        {
            Repo = repo ?? throw new ArgumentNullException(nameof(repo));
            _client = client ?? throw new ArgumentNullException(nameof(client));

            // Every derived property reads through Repo.Account, so any account change
            // re-announces them all, whichever property changed.
            Repo.Account.PropertyChanged += (s, e) =>
            {
                OnPropertyChanged(nameof(Course));
                OnPropertyChanged(nameof(CourseName));
                OnPropertyChanged(nameof(Chapters));
                OnPropertyChanged(nameof(Unit));
                OnPropertyChanged(nameof(NotLastUnit));
                OnPropertyChanged(nameof(NotFirstUnit));
                OnPropertyChanged(nameof(IsVideoUnit));
                OnPropertyChanged(nameof(IsExamUnit));
                OnPropertyChanged(nameof(CanMarkComplete));
                OnPropertyChanged(nameof(CurrentUnitArticlePath));
                OnPropertyChanged(nameof(UnitIsArticle));
                OnPropertyChanged(nameof(ShowWebView));
                OnPropertyChanged(nameof(Completed));
                OnPropertyChanged(nameof(NotCompleted));
                OnPropertyChanged(nameof(ExamResults));

            };


            // Flags are recomputed for the selected user only, matching by unit id alone. Example:
            // a record with UnitID 12 for this user marks unit 12 Completed, and records of other
            // users leave it false.
            Client.CompletedUnits.CollectionChanged += (s, e) =>
            {
                OnPropertyChanged(nameof(Completed));
                OnPropertyChanged(nameof(NotCompleted));
                if (Course?.Chapters != null)
                    foreach (ChapterDTO chapter in Course?.Chapters)
                    {
                        if (chapter.Units != null)
                            foreach (UnitDTO unit in chapter.Units)
                            {
                                unit.Completed = Client.CompletedUnits.Any(c =>
                                     c.UserUID == Repo.Account?.SelectedUser?.Uid &&
                                     c.UnitID == unit.Id);
                            }
                    }


            };


            Client.TakenExams.CollectionChanged += (s, e) =>
            {
                OnPropertyChanged(nameof(ExamResults));
            };




            // Completion is sent once the value reaches Course.ViewMax. Example: with ViewMax 90,
            // 89.5 sends nothing and 90 sends. With no course the lifted comparison is false. Once
            // a matching record is in CompletedUnits, Completed is true and nothing more is sent.
            PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName != nameof(PercentViewed)) return;

                if (!Completed && PercentViewed >= Course?.ViewMax)
                {
                    _ = _client.Completed(Course.Id, Unit.Id, Repo.Account.SelectedUser.Uid, true);

                }


            };


        }

        /// <summary>
        /// This is a lazy query, so each enumeration re-filters by selected unit and user, newest
        /// first.
        /// </summary>
        public IEnumerable<TakenExamDTO> ExamResults =>

            Client.TakenExams.Where(te => te.UnitID == Repo?.Account?.SelectedUnit?.Id && te.UserUID == _repo.Account?.SelectedUser?.Uid).OrderByDescending(x => x.Created);
   


        /// <summary>
        /// Neither value is cached; both always reflect the account's current selection.
        /// </summary>
        public CourseDTO Course => Repo.Account.SelectedCourse;
        public UnitDTO Unit => Repo.Account.SelectedUnit;

        [RelayCommand]
        void AttachmentTapped(AttachmentDTO attachment)
        {
            string serverPath = Path.Combine(AppContext.BaseDirectory, "Server");
            if (Directory.Exists(DebugServerPath))
            {
                serverPath = DebugServerPath;
            }
            // The resolver returns null for paths that leave the server folder, and a missing file
            // just ends the command.
            var filePath = ResolveServerFile(serverPath, attachment.Path);

            if (filePath is null || !File.Exists(filePath))
            {
                return;
            }


            StartDetachedProcess(filePath);


        }

        /// <summary>
        /// Both checks compare references against the flattened units in stored order, not the
        /// SortID order used by Chapters.
        /// </summary>
        public bool NotLastUnit => Unit != Course?.Chapters.SelectMany(c => c.Units)?.LastOrDefault();
        public bool NotFirstUnit => Unit != Course?.Chapters.SelectMany(c => c.Units)?.FirstOrDefault();
        /// <summary>
        /// The result is an int, not a bool: 1 when the unit has an article path, else 0.
        /// </summary>
        public int UnitIsArticle => (Unit?.Article is null || string.IsNullOrWhiteSpace(Unit.Article.Path)) ? 0 : 1;
        /// <summary>
        /// This yields 0 when there is no unit, or when it has no article path, no text and no game
        /// path. Example: a unit with only Text yields 1.
        /// </summary>
        public int ShowWebView =>
        (Unit is null || (Unit?.Article is null || string.IsNullOrWhiteSpace(Unit.Article.Path))
        && string.IsNullOrWhiteSpace(Unit?.Text)
        && (Unit?.Game is null || string.IsNullOrWhiteSpace(Unit.Game.Path))) ? 0 : 1;


        /// <summary>
        /// Content is chosen in priority order: game, then article file, then inline text, then a
        /// blank page.
        /// </summary>
        public WebViewSource CurrentUnitArticlePath
        {
            get
            {
                try
                {
                    if (Unit is null)
                    {
                        return "about:blank";
                    }

                    if (Unit?.Game is not null && !string.IsNullOrWhiteSpace(Unit.Game.Path))
                    {
                        // A fresh playId is generated on every read, so each re-evaluation gives a
                        // different URL. The player id falls back to Guid.Empty when no user is
                        // selected.
                        var gameUrl = $"http://localhost:{Milavo.Offline.Shared.Communication.TenantTools.TenantPort}/games/{Unit.Game.Uid}/{Unit.Game.Source}&playId={Guid.NewGuid()}&gameId={Unit.Id}&playerId={Repo.Account?.SelectedUser?.Uid ?? Guid.Empty}";
                        return gameUrl;
                    }



                    if (Unit?.Article is not null && !string.IsNullOrWhiteSpace(Unit.Article.Path))
                    {
                        string serverPath = Path.Combine(AppContext.BaseDirectory, "Server");
                        if (Directory.Exists(DebugServerPath))
                        {
                            serverPath = DebugServerPath;
                        }
                        var filePath = ResolveServerFile(serverPath, Unit.Article.Path);

                        if (filePath is null || !File.Exists(filePath))
                        {
                            return "about:blank";
                        }

                        // The string converts implicitly to a URL-based WebViewSource.
                        return filePath;
                    }
                    if (!string.IsNullOrWhiteSpace(Unit?.Text))
                    {
                        // Text is inserted as raw HTML inside a right-to-left body.
                        return new HtmlWebViewSource { Html = "<html><body style=\"direction:rtl;font-family: system-ui, -apple-system, 'Segoe UI', Roboto, 'Helvetica Neue', Arial, 'Noto Sans', 'Liberation Sans', sans-serif, 'Apple Color Emoji', 'Segoe UI Emoji', 'Segoe UI Symbol', 'Noto Color Emoji';\">" + Unit?.Text + "</body></html>" };
                    }
                }
                catch
                {

                }
                // Both thrown exceptions and units with no content end here.
                return "about:blank";
            }

        }

        /// <summary>
        /// Leading backslashes are trimmed so Path.Combine keeps the base. Example: base
        /// C:\App\Server with "\docs\a.pdf" gives C:\App\Server\docs\a.pdf. "..\..\x" resolves
        /// outside the base and gives null. The appended separator stops C:\App\ServerOld from
        /// matching, and the comparison ignores case.
        /// </summary>
        private static string? ResolveServerFile(string serverPath, string relativePath)
        {
            var basePath = Path.GetFullPath(serverPath);
            var fullPath = Path.GetFullPath(Path.Combine(basePath, relativePath.TrimStart('\\')));
            var baseWithSeparator = Path.EndsInDirectorySeparator(basePath) ? basePath : basePath + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(baseWithSeparator, StringComparison.OrdinalIgnoreCase) ? fullPath : null;
        }

        /// <summary>
        /// Shell execute opens the file with its associated program. The Process object is disposed
        /// right after starting, without waiting.
        /// </summary>
        public void StartDetachedProcess(string path)
        {
            var startInfo = new ProcessStartInfo
            {
                FileName = path,
                UseShellExecute = true,
                WindowStyle = ProcessWindowStyle.Hidden // optional, for fully hidden launch
            };

            using var process = new Process { StartInfo = startInfo };
            process.Start();
        }

        /// <summary>
        /// A new sorted collection is built on each read; it is null when there is no course.
        /// </summary>
        public ObservableCollection<ChapterDTO> Chapters =>
        Course?.Chapters.OrderBy(t => t.SortID).ToObservableCollection();

        /// <summary>
        /// This is the fallback text shown when the course or its name is missing.
        /// </summary>
        public string CourseName => Course?.Name ?? "שם חסר";
        public bool IsVideoUnit => Unit?.TypeId == 1;
        public bool IsExamUnit => Unit?.TypeId == 5;
        /// <summary>
        /// Only type 1 units that are not yet completed qualify, once PercentViewed exceeds
        /// ViewMin, or 30 when ViewMin is null. Example: 31 gives true and 30 gives false.
        /// </summary>
        public bool CanMarkComplete => (!Unit?.Completed ?? false) && (Unit?.TypeId != 5 && Unit.TypeId != 7) && (Unit?.TypeId == 1 ? (PercentViewed > (Course?.ViewMin ?? 30)) : false);


        /// <summary>
        /// Unlike the unit flags, this also requires the course id to match; any exception reads as
        /// not completed.
        /// </summary>
        public bool Completed
        {
            get
            {
                try
                {
                    return Client.CompletedUnits.Any(c =>
                                   c.UserUID == Repo.Account?.SelectedUser?.Uid &&
                                   c.UnitID == Unit?.Id && c.CourseID == Course?.Id);
                }
                catch
                {

                    return false;
                }
            }
        }

        public bool NotCompleted => !Completed;

        [RelayCommand]
        public async Task MarkCompleted()
        {
            try
            {
                if (!Completed)
                {
                    // Inside this branch !Completed is true, so true is sent. The call is not
                    // awaited.
                    _ = _client.Completed(_repo.Account.SelectedCourse.Id, Unit.Id, _repo.Account.SelectedUser.Uid, !Completed);
                }

            }
            catch
            {

            }

        }

        [RelayCommand]
        async Task SyncUnit(UnitDTO unit)
        {

            // The local flag is flipped before the client is told; the alert appears only when a
            // unit is added.
            unit.Synced = !unit.Synced;
            _client.SetUnitSync(unit.Id, unit.Synced);

            if (unit.Synced)
            {
                await Application.Current.MainPage.DisplayAlert("סנכרון", $"יחידה \"{unit.Title}\" נוסף לרשימת הסנכרון", "אישור", FlowDirection.RightToLeft);
            }
        }

        [RelayCommand]
        async Task BackTapped()
        {
            await Shell.Current.GoToAsync($"//{nameof(CourseSyllabus)}", true);
        }

        [RelayCommand]
        void UnitTapped(UnitDTO selectedUnit)
        {
            Repo.Account.SelectedUnit = selectedUnit;

            // Exactly one unit ends up Selected, matched by reference.
            foreach (var unit in Course.Chapters.SelectMany(c => c.Units))
            {
                unit.Selected = unit == selectedUnit;
            }

        }

        [RelayCommand]
        async void OpenExam()
        {
            Repo.Account.SelectedUnit = Unit;
            await Shell.Current.GoToAsync($"//{nameof(Exam)}", true);

        }

        [RelayCommand]
        void NextUnit()
        {
            var units = Repo.Account.SelectedCourse.Chapters.SelectMany(c => c.Units);
            // Example: ids [3,7,9] with current 7 gives 9. On the last unit this gives null, which
            // clears the selection.
            var matchedUnit = units.SkipWhile(u => u.Id != Unit.Id).Skip(1).FirstOrDefault();
            Repo.Account.SelectedUnit = matchedUnit;
            foreach (var unit in Course.Chapters.SelectMany(c => c.Units))
            {
                unit.Selected = unit == matchedUnit;
            }
        }

        [RelayCommand]
        void PrevUnit()
        {
            var units = Repo.Account.SelectedCourse.Chapters.SelectMany(c => c.Units);
            // Example: ids [3,7,9] with current 7 gives 3. On the first unit this gives null.
            var matchedUnit = units.TakeWhile(u => u.Id != Unit.Id).LastOrDefault();
            Repo.Account.SelectedUnit = matchedUnit;
            foreach (var unit in Course.Chapters.SelectMany(c => c.Units))
            {
                unit.Selected = unit == matchedUnit;
            }
        }



        /// <summary>
        /// This sets the same flags as the CompletedUnits handler, using the records present now,
        /// without waiting for a collection change.
        /// </summary>
        public void Initialize()
        {
            if (Course?.Chapters != null)
                foreach (ChapterDTO chapter in Course?.Chapters)
                {
                    if (chapter.Units != null)
                        foreach (UnitDTO unit in chapter.Units)
                        {
                            unit.Completed = Client.CompletedUnits.Any(c =>
                                    c.UserUID == Repo.Account?.SelectedUser?.Uid &&
                                    c.UnitID == unit.Id);
                        }
                }

        }
    }
}
