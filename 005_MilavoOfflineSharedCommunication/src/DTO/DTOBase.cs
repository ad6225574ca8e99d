using CommunityToolkit.Mvvm.ComponentModel;

namespace Milavo.Offline.Shared.Communication.DTO;

#pragma warning restore CS8618

public partial class DTOBase : ObservableObject
{

}
