/*
 * Video asset record carrying picture, duration and download details, with generated
 * change-notifying properties as in the other DTOs.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Milavo.Offline.Shared.Communication.DTO;

public partial class VideoDTO : DTOBase
{
  [ObservableProperty()]
  Guid _uid;
  [ObservableProperty()]
  string _asset;
  /// <summary>
  /// Nullable, so an unknown duration stays null rather than zero.
  /// </summary>
  [ObservableProperty()]
  int? _duration;
  [ObservableProperty()]
  string _picture;
  [ObservableProperty()]
  string _url;
  [ObservableProperty()]
  long? _length;
  [ObservableProperty()]
  byte[] _md5;
  [ObservableProperty()]
  string _path;
  [ObservableProperty()]
  int _typeID;
  [ObservableProperty()]
  bool? _sync;
  [ObservableProperty()]
  int _unitId;
}
