/*
 * Game download record; like the other DTOs, underscored fields become generated change-notifying
 * properties, and the nullable _sync may be left unset.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Milavo.Offline.Shared.Communication.DTO;

public partial class GameDTO : DTOBase
{
  [ObservableProperty()]
  Guid _uid;
  [ObservableProperty()]
  string _url;
  [ObservableProperty()]
  long? _length;
  [ObservableProperty()]
  byte[] _md5;
  [ObservableProperty()]
  string _path;
  [ObservableProperty()]
  string _source;
  [ObservableProperty()]
  int _typeID;
  [ObservableProperty()]
  bool? _sync;
  [ObservableProperty()]
  int _unitId;
}
