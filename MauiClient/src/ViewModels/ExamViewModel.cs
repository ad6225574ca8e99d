/*
 * Runs an exam in the UI. ExamViewModel builds a UIExam from the exam of the account's selected
 * unit. UIExam wraps each question in a UIQuestion and steps through them, while each UIQuestion
 * tracks selection, answered state, timing and score. Moving past the last question marks the exam
 * ended and sends a report of every question and answer through the client. InitializeExam must
 * run before the commands, since they read Exam. PassedTextConverter turns a taken-exam DTO into a
 * pass or fail label.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Milavo.Offline.Shared.Communication.DTO;
using Microsoft.Extensions.Logging;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using static System.Net.Mime.MediaTypeNames;
using Milavo.Offline.Shared.Communication;
using Microsoft.Maui.Graphics.Platform;
using Milavo.Offline.Shared.Communication.DTO.Exams;

namespace MauiClient.ViewModels;

/// <summary>
/// A final score equal to the pass score counts as passed, so final 70 with pass 70 gives the pass
/// label; any value that is not a TakenExamDTO gives an empty string.
/// </summary>
public class PassedTextConverter : Microsoft.Maui.Controls.IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is TakenExamDTO examDTO)
        {
            return examDTO.FinalScore >= examDTO.PassScore ? "עבר" : "לא עבר";
        }
        return string.Empty;

    }

    /// <summary>
    /// Only one-way binding works, because converting back throws.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        => throw new NotImplementedException();
}


public partial class ExamViewModel : ViewModelBase<ExamViewModel>
{
    [ObservableProperty]
    MauiClient.Repositories.DataRepository? _repo;

    private readonly IClient _client;
    [ObservableProperty]
    internal UIExam? _exam;

    public ExamViewModel(ILogger<ExamViewModel> logger, Repositories.DataRepository repo, IClient client)
    {
        Repo = repo ?? throw new ArgumentNullException(nameof(repo));
        _client = client ?? throw new ArgumentNullException(nameof(client));
    }

    /// <summary>
    /// Marks the current question answered; when the question has no feedback to show, it moves
    /// straight on, so the learner only stops on questions that show feedback.
    /// </summary>
    [RelayCommand]
    void CheckQuestion()
    {
        Exam.CurrentQuestion.Check();
        if (Exam.CurrentQuestion.Feedback == Milavo.Offline.Shared.Communication.DTO.ExamAnswerFeedback.None)
        {
            NextQuestion();
        }
    }

    /// <summary>
    /// Checking again first sets the end time and stops the timer, so a question left without
    /// pressing check still counts as answered at this moment.
    /// </summary>
    [RelayCommand]
    async Task NextQuestion()
    {
        Exam.CurrentQuestion.Check();

        await Exam.NextQuestion();

    }

    [RelayCommand]
    void PreviousQuestion()
    {
        Exam.PrevQuestion();
    }

    public void InitializeExam()
    {
        Exam = new UIExam(Repo.Account.SelectedUnit.Exam, _client, _repo);
    }
}

public partial class UIExam : ObservableObject
{
    readonly IClient _client;
    readonly MauiClient.Repositories.DataRepository _repo;

    /// <summary>
    /// NextQuestion runs with no current question, so index is -1 and the first question becomes
    /// current and starts. With zero questions, Count - 1 is also -1, so the exam ends and the
    /// report is sent from the constructor.
    /// </summary>
    public UIExam(ExamDTO exam, IClient client, Repositories.DataRepository repo)
    {
        _client = client;
        _repo = repo;

        BaseExam = exam;
        Questions = new ObservableCollection<UIQuestion>(exam.Questions.Select(q => new UIQuestion(this, q)));
        NextQuestion();

    }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CurrentQuestionNumber))]
    [NotifyPropertyChangedFor(nameof(AllowBack))]
    UIQuestion _currentQuestion;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(TotalQuestionCount))]
    ObservableCollection<UIQuestion> _questions;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(TotalScore))]
    [NotifyPropertyChangedFor(nameof(TotalTime))]
    bool _ended;

    /// <summary>
    /// IndexOf returns -1 when the question is not in the list, which makes this 0.
    /// </summary>
    public int CurrentQuestionNumber => Questions.IndexOf(CurrentQuestion) + 1;

    public int TotalQuestionCount => Questions.Count;

    /// <summary>
    /// Only an explicit true gives left-to-right; false or null gives right-to-left.
    /// </summary>
    public Microsoft.Maui.FlowDirection FlowDirection => BaseExam.Settings.IsLTR == true ? Microsoft.Maui.FlowDirection.LeftToRight : Microsoft.Maui.FlowDirection.RightToLeft;

    /// <summary>
    /// Questions answered wrongly add 0, because UIQuestion.Score is 0 for them.
    /// </summary>
    public int TotalScore => Questions.Sum(q => q.Score);

    public TimeSpan TotalTime => TimeSpan.FromSeconds(Questions.Sum(q => q.TimeTaken));


    [System.Text.Json.Serialization.JsonIgnore]
    public ExamDTO BaseExam { get; }

    /// <summary>
    /// CanReturn must be exactly true; null counts as not allowed.
    /// </summary>
    public bool AllowBack => BaseExam.Settings.CanReturn == true && CurrentQuestionNumber > 1;


    public async Task NextQuestion()
    {
        // With 3 questions and the current one at index 2, index equals Count - 1, so the exam
        // ends instead of advancing.
        var index = CurrentQuestion == null ? -1 : Questions.IndexOf(CurrentQuestion);
        if (index == Questions.Count - 1)
        {
            Ended = true;

            // Created falls back to the current time when there are no questions, and PassScore
            // falls back to 0 when the settings have none.
            await _client.ExamEnded(new UserExamFromLocalApp()
            {
                Uid = Guid.NewGuid(),
                UnitID = BaseExam.UnitId,
                UserUid = _repo.Account!.SelectedUser!.Uid,
                StatusID = 5,
                Created = Questions.FirstOrDefault()?.Started ?? DateTime.Now,
                PassScore = BaseExam.Settings.PassingScore ?? 0,
                CourseID = _repo.Account.SelectedCourse.Id,
                ExamID = BaseExam.Id,
                Answers = Questions!.Select(q => new UserExamAnswerFromLocalApp
                {

                    ExamQID = q.BaseQuestion.Id,
                    CorrectTypeID = 0,
                    Score = q.Score,
                    Created = q.Started,
                    Duration = q.TimeTaken,
                    Question = new QuestionMini
                    {
                        Q = q.BaseQuestion.Question,
                        Feedback = (int)q.BaseQuestion.Feedback,
                        Time = q.BaseQuestion.Time
                    },
                    Answers = q.Answers.Select(a => new UserAnswerInfo
                    {
                        T = a.BaseAnswer.Text,
                        V = a.BaseAnswer.IsCorrect,
                        Selected = a.IsSelected,
                        Score = a.Score
                    }).ToList()
                }).ToList()
            });

            return;
        }

        CurrentQuestion = Questions[index + 1];
        // Start resets Started and the timer, so going back and then forward again restarts the
        // clock for the revisited question.
        CurrentQuestion.Start();
    }

    public void PrevQuestion()
    {
        var index = Questions.IndexOf(CurrentQuestion);
        // Going back does not call Start, so the earlier question keeps its old start time.
        if (index == 0) return;

        CurrentQuestion = Questions[index - 1];
    }
}

public partial class UIQuestion : ObservableObject
{
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsCorrect))]
    [NotifyPropertyChangedFor(nameof(IsWrong))]
    [NotifyPropertyChangedFor(nameof(AnsweredWithFeedback))]
    [NotifyPropertyChangedFor(nameof(NotAnswered))]
    [NotifyPropertyChangedFor(nameof(CanCheck))]
    [NotifyPropertyChangedFor(nameof(CanNext))]
    bool _answered;
    [ObservableProperty]
    int _groupName;

    [ObservableProperty]
    int _timeLeft;
    [ObservableProperty]
    ObservableCollection<UIAnswer> _answers;
    [ObservableProperty]
    DateTime _started;
    [ObservableProperty]
    DateTime? _ended;
    /// <summary>
    /// Set only while a timed question is running, and cleared by Check.
    /// </summary>
    DispatcherTimer? _timer;

    public UIQuestion(UIExam exam, ExamQuestionDTO question)
    {
        Exam = exam;
        BaseQuestion = question;

        // Each answer's IsSelected change refreshes HasSelection, CanCheck and CanNext, which
        // depend on the answers but are not raised by them.
        Answers = new ObservableCollection<UIAnswer>(question.Answers.Select(a => new UIAnswer(this, a)));
        foreach (var a in Answers)
            a.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(UIAnswer.IsSelected))
                {
                    OnPropertyChanged(nameof(HasSelection));
                    OnPropertyChanged(nameof(CanCheck));
                    OnPropertyChanged(nameof(CanNext));
                }
            };

        TimeLeft = question.Time;
    }

    /// <summary>
    /// Calling Check again moves Ended later, which lengthens TimeTaken.
    /// </summary>
    public void Check()
    {
        Ended = DateTime.Now;
        _timer?.Stop();
        _timer = null;

        Answered = true;
    }

    public string Text => BaseQuestion.Question;
    public bool ShowTimer => BaseQuestion.Time > 0;
    public bool NotAnswered => !Answered;
    /// <summary>
    /// Points count only when the selection matches exactly. With A correct worth 5, B correct
    /// worth 3 and C wrong, selecting A and B gives 8, while selecting only A gives 0.
    /// </summary>
    public int Score => IsCorrect ? Answers.Where(a => a.IsCorrect && a.IsSelected).Sum(a => a.Score) : 0;
    /// <summary>
    /// Stays 0 until Ended is set; fractions of a second are dropped.
    /// </summary>
    public int TimeTaken => (int)((Ended ?? Started) - Started).TotalSeconds;
    /// <summary>
    /// All returns true on an empty list, so a question with no answers counts as correct.
    /// </summary>
    public bool IsCorrect => Answers.All(a => a.IsCorrect == a.IsSelected);
    public bool IsWrong => !IsCorrect;
    public bool HasSelection => Answers.Any(a => a.IsSelected);

    [System.Text.Json.Serialization.JsonIgnore]
    public ExamQuestionDTO BaseQuestion { get; set; }
    [System.Text.Json.Serialization.JsonIgnore]
    public UIExam Exam { get; set; }

    public bool AnsweredWithFeedback => Answered && Feedback != ExamAnswerFeedback.None;
    public ExamAnswerFeedback Feedback => BaseQuestion.Feedback;

    public bool CanCheck => !Answered && HasSelection;
    public bool CanNext => Answered;

    public void Start()
    {
        Started = DateTime.Now;

        if (ShowTimer)
        {
            // A timer left running from an earlier start of this question is stopped first.
            _timer?.Stop();
            _timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(.5)
            };

            _timer.Tick += (s, e) =>
            {
                // The time left is worked out from the clock, not counted down tick by tick. With
                // Time 30 and 12.7 s elapsed, it is 30 - 12 = 18; reaching 0 calls Check, which
                // stops the timer.
                TimeLeft = BaseQuestion.Time - (int)(DateTime.Now - Started).TotalSeconds;
                if (TimeLeft <= 0)
                    Check();
            };

            _timer.Start();
        }
    }


}
