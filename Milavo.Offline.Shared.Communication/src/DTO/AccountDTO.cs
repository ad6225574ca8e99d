/*
 * Holds an account's Guid, optional type and name, its users and courses, and the user, course and
 * unit currently selected, each as a property that raises change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.ObjectModel;

namespace Milavo.Offline.Shared.Communication.DTO
{
    public partial class AccountDTO : DTOBase
    {

        [ObservableProperty]
        private Guid uid;
        [ObservableProperty]
        private int? type;
        [ObservableProperty]
        private string name;
        /// <summary>
        /// Starts empty rather than null.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<UserDTO> users = new();
        [ObservableProperty]
        private ObservableCollection<CourseDTO> courses = new();

        [ObservableProperty]
        private UserDTO selectedUser;
        [ObservableProperty]
        private CourseDTO selectedCourse;
        [ObservableProperty]
        private UnitDTO selectedUnit;

    }
}
