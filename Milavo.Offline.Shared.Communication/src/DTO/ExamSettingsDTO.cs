/*
 * Holds an exam's settings as bindable properties, each nullable so it can stay without a value.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Milavo.Offline.Shared.Communication.DTO
{
    public partial class ExamSettingsDTO : DTOBase
    {
        [ObservableProperty]
        public int? passingScore;

        [ObservableProperty]
        public bool? isLTR;

        [ObservableProperty]
        public bool? scrambleQuestions;

        [ObservableProperty]
        public int? defaultQuestionTime;

        [ObservableProperty]
        public bool? canReturn;

        /// <summary>
        /// Not nullable, so an unassigned exam ID reads as zero.
        /// </summary>
        [ObservableProperty]
        public int examID;
    }
}
