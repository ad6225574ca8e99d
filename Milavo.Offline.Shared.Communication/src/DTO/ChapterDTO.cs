using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;

namespace Milavo.Offline.Shared.Communication.DTO
{
    public partial class ChapterDTO : DTOBase
    {
        [ObservableProperty]
        private int id;
        [ObservableProperty]
        private string name;
        [ObservableProperty]
        private int courseId;
        [ObservableProperty]
        private int? sortID;

        /// <summary>
        /// UnitCount is raised when the Units property is replaced, and when units are added to or
        /// removed from the collection that it holds.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(UnitCount))]
        private ObservableCollection<UnitDTO> units = new ();

        public ChapterDTO() => OnUnitsChanged(Units);

        partial void OnUnitsChanged(ObservableCollection<UnitDTO> value)
        {
            if (value != null) value.CollectionChanged += (s, e) => OnPropertyChanged(nameof(UnitCount));
        }

        /// <summary>
        /// Not part of the data model; computed from Units.
        /// </summary>
        public int UnitCount { get => Units?.Count ?? 0; }
    }
}
