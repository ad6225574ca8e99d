/*
 * A unit of a chapter. Its fields become change-notifying properties through the MVVM Toolkit's
 * generator, so bound views follow every assignment. Attachments starts as an empty collection.
 * Article, Video, Game, Exam and the string fields start as null until set, and the nullable ids
 * start unset.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;

namespace Milavo.Offline.Shared.Communication.DTO
{
    public partial class UnitDTO : DTOBase
    {
        [ObservableProperty]
        private int id;
        [ObservableProperty]
        private int? typeId;
        [ObservableProperty]
        private int? refId;
        [ObservableProperty]
        private string title;
        [ObservableProperty]
        private string author;
        [ObservableProperty]
        private string summary;
        [ObservableProperty]
        private string text;
        /// <summary>
        /// Held here like the other fields. Changing it only raises a change notification and makes
        /// no call to the service.
        /// </summary>
        [ObservableProperty]
        private bool synced;
        [ObservableProperty]
        private int chapterId;
        [ObservableProperty]
        private ObservableCollection<AttachmentDTO> attachments = new();
        [ObservableProperty]
        private ArticleDTO article;
        [ObservableProperty]
        private VideoDTO video;
        [ObservableProperty]
        private GameDTO game;
        [ObservableProperty]
        private ExamDTO exam;

        /// <summary>
        /// Set by the client, not the service: whether the selected user completed the unit and
        /// whether it is the unit shown.
        /// </summary>
        [ObservableProperty]
        private bool completed;
        [ObservableProperty]
        private bool selected;
    }
}
