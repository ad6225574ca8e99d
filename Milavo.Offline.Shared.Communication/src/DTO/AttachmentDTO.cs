/*
 * Attachment metadata and storage location; each underscored field yields a generated public
 * property, such as Id from _id, that raises change notifications through the base class.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Milavo.Offline.Shared.Communication.DTO;
public partial class AttachmentDTO : DTOBase
{
  [ObservableProperty()]
  int _id;
  [ObservableProperty()]
  string _title;
  [ObservableProperty()]
  string _text;
  [ObservableProperty()]
  string _fileName;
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
  int _unitId;
}
