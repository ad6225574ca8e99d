/*
 * Describes one user's exam attempt within a course unit, with scores, total duration and creation
 * time; each annotated field gets a generated change-notifying property.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;

namespace Milavo.Offline.Shared.Communication.DTO
{
    public partial class TakenExamDTO : DTOBase
    {
        #region Properties

        [ObservableProperty]
        private int _id;

        [ObservableProperty]
        private Guid _accountUID;

        [ObservableProperty]
        private int _courseID;

        [ObservableProperty]
        private int _unitID;

        [ObservableProperty]
        private int _examID;

        [ObservableProperty]
        private Guid _userUID;

        [ObservableProperty]
        private int _passScore;

        [ObservableProperty]
        private int _finalScore;

        [ObservableProperty]
        private int _totalDuration;

        [ObservableProperty]
        private DateTime _created;

        #endregion

        /// <summary>
        /// Until set, the fields keep their defaults: zero for ids and scores, empty Guids, and
        /// DateTime.MinValue for Created.
        /// </summary>
        public TakenExamDTO() : base() { }
   }
}
