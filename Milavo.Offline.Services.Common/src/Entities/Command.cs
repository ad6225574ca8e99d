/*
 * Maps a Guid-keyed command row holding a data string, creation time, last exception text and
 * retry count.
 */
using System.ComponentModel.DataAnnotations;

namespace Milavo.Offline.Services.Common.Entities;
public class Command
{
    [Key]
    public Guid Key { get; set; }
    public DateTime Created { get; set; }
    public string Data { get; set; }
    public string LastException { get; set; }
    public int Retries { get; set; }

}
