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
        /// UnitCount is raised only when the Units property is replaced; adding or removing items
        /// in the same collection raises no UnitCount change, so the shown count can go stale.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(UnitCount))]
        private ObservableCollection<UnitDTO> units = new ();

        /// <summary>
        /// 数据模型的原有DTO中没有，动态计算
        /// </summary>
        public int UnitCount { get => Units?.Count ?? 0; }
    }
}
