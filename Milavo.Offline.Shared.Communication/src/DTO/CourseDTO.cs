/*
 * A course as bound in the UI. The MVVM Toolkit's source generator turns each field into a public
 * property that raises change notifications, so bound views follow assignments. Chapters starts as
 * an empty collection. The string fields and Tags start as null until set, and the nullable
 * numbers and Expires start unset.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Milavo.Offline.Shared.Communication.DTO
{
    public partial class CourseDTO : DTOBase
    {
        [ObservableProperty]
        private int id;
        [ObservableProperty]
        private string name;
        [ObservableProperty]
        private string description;
        [ObservableProperty]
        private DateOnly? expires;
        [ObservableProperty]
        private int? gender;
        [ObservableProperty]
        private string creatorName;
        [ObservableProperty]
        private long? lastUpdate;
        [ObservableProperty]
        private string background;
        [ObservableProperty]
        private int? viewMin;
        [ObservableProperty]
        private int? viewMax;
        [ObservableProperty]
        private string hero;
        [ObservableProperty]
        private string intro;
        [ObservableProperty]
        private List<string> tags;
        [ObservableProperty]
        private ObservableCollection<ChapterDTO> chapters = new();
    }
}
