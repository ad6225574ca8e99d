/*
 * Holds one exam's id, name, unit id, settings and questions; each ObservableProperty field gets a
 * generated property that raises change notifications.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Milavo.Offline.Shared.Communication.DTO;

public partial class ExamDTO : DTOBase
{
    [ObservableProperty] private int id;
    [ObservableProperty] private string name;
    [ObservableProperty] private ExamSettingsDTO settings;
    [ObservableProperty] private ObservableCollection<ExamQuestionDTO> questions;
    [ObservableProperty] private int unitId;
}
