/*
 * Records one user's completion of a course unit under an account, with its creation time; the
 * toolkit generator turns each annotated field into a change-notifying property, so the class must
 * stay partial.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;

namespace Milavo.Offline.Shared.Communication.DTO
{
    public partial class CompletedUnitDTO : DTOBase
    {
        #region Properties

        [ObservableProperty]
        private Guid _accountUID;

        [ObservableProperty]
        private int _courseID;

        [ObservableProperty]
        private int _unitID;

        [ObservableProperty]
        private Guid _userUID;

        [ObservableProperty]
        private DateTime _created;

        #endregion

        public CompletedUnitDTO()
        {

        }
    }
}
