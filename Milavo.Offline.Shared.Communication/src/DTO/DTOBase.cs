using CommunityToolkit.Mvvm.ComponentModel;

namespace Milavo.Offline.Shared.Communication.DTO;

public partial class DTOBase : ObservableObject
{

}
