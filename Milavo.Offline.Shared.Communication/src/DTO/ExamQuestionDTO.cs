/*
 * An exam question whose fields become change-notifying properties through the MVVM Toolkit's
 * generator. Answers starts empty, while Question and Feedback start unset.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;

namespace Milavo.Offline.Shared.Communication.DTO
{
    public partial class ExamQuestionDTO : DTOBase
    {
        [ObservableProperty]
        private int id;
        [ObservableProperty]
        private string question;
        [ObservableProperty]
        private ObservableCollection<ExamAnswerDTO> answers = new();
        [ObservableProperty]
        private ExamAnswerFeedback feedback;
        [ObservableProperty]
        private int time;
    }
}
