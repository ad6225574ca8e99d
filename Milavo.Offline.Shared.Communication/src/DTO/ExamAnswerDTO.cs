/*
 * Holds one exam answer for data binding; each marked field becomes a generated public property
 * that raises change notifications when set.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Text.Json.Serialization;

namespace Milavo.Offline.Shared.Communication.DTO
{
    public partial class ExamAnswerDTO : DTOBase
    {
        [ObservableProperty]
        private string text;

        [ObservableProperty]
        private bool isCorrect;

        /// <summary>
        /// Unlike the JSON form of an answer, this carries whether the answer is selected.
        /// </summary>
        [ObservableProperty]
        private bool selected;

        [ObservableProperty]
        private int score;
    }
}
