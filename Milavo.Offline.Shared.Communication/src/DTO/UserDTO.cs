using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.ObjectModel;

namespace Milavo.Offline.Shared.Communication.DTO
{
    public partial class UserDTO : DTOBase
    {
        [ObservableProperty]
        private Guid uid;

        [ObservableProperty, NotifyPropertyChangedFor(nameof(FullName))]
        private string firstName;

        [ObservableProperty, NotifyPropertyChangedFor(nameof(FullName))]
        private string lastName;

        /// <summary>
        /// Computed on read; the two name fields notify for it, so bound views refresh. A null part
        /// reads as empty, leaving a lone space.
        /// </summary>
        public string FullName { get => FirstName + " " + LastName; }

        [ObservableProperty]
        private bool isMale;

        [ObservableProperty]
        private string email;

        /// <summary>
        /// A number, as the cloud sends it, so a leading zero doesn't reach it; a long, so that
        /// international numbers fit.
        /// </summary>
        [ObservableProperty]
        private long mobile;

        [ObservableProperty]
        private UserType type;

        public ObservableCollection<CourseDTO> Courses { get; set; } = new ObservableCollection<CourseDTO>();
    }
}
