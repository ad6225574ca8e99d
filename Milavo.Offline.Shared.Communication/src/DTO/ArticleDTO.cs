/*
 * Describes an article by numeric id, Guid, path and unit id, each exposed as a property that
 * raises change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;

namespace Milavo.Offline.Shared.Communication.DTO
{
    public partial class ArticleDTO : DTOBase
    {
        [ObservableProperty]
        private int id;
        [ObservableProperty]
        private Guid uid;
        [ObservableProperty]
        private string path;
        [ObservableProperty]
        private int unitId;
    }
}
