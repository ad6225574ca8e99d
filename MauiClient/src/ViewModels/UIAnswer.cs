/*
 * Wraps one exam answer for display, reading its text, correctness and score from the underlying
 * DTO and linking it to its question. When the question's Answered changes, or this answer's
 * IsSelected changes, Feedback and FeedbackBackground are raised again so the highlight updates.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Milavo.Offline.Shared.Communication.DTO;
using MauiClient.Repositories;
using System.Text.Json.Serialization;

namespace MauiClient.ViewModels;

public partial class UIAnswer : ObservableObject
{
    public UIAnswer(UIQuestion question, ExamAnswerDTO answer)
    {
        Question = question;
        Question.PropertyChanged += (s, e) =>
        {
            if (e.PropertyName == nameof(Question.Answered))
            {
                OnPropertyChanged(nameof(Feedback));
                OnPropertyChanged(nameof(FeedbackBackground));
            }
        };
        BaseAnswer = answer;
    }
    public string Text => BaseAnswer.Text;

    public bool IsCorrect => BaseAnswer.IsCorrect;

    /// <summary>
    /// ShowCorrect feedback shows only after the question is answered, and only on the chosen answer or
    /// the correct one; others stay unmarked.
    /// </summary>
    public bool Feedback => Question.Feedback == ExamAnswerFeedback.ShowCorrect && Question.Answered && (IsSelected || IsCorrect);

    public int Score => BaseAnswer.Score;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Feedback))]
    [NotifyPropertyChangedFor(nameof(FeedbackBackground))]
    public bool _isSelected;

    [JsonIgnore]
    public ExamAnswerDTO BaseAnswer { get; set; }
    [JsonIgnore]
    public UIQuestion Question { get; set; }

    /// <summary>
    /// Green marks a correct answer, red a chosen wrong one, and transparent anything else. For
    /// example, after answering, a chosen wrong answer shows red and the unchosen correct one
    /// green.
    /// </summary>
    public Color FeedbackBackground => Feedback ? (IsCorrect ? Color.FromArgb("#C8E6C9") : Color.FromArgb("#FFCDD2")) : Colors.Transparent;
}
