/*
 * Holds a single integer, Unit, with no JSON name attribute on it.
 */
namespace Milavo.Offline.Services.CloudClient.Models;

public class CommandSyncDelete
{
    public int Unit { get; set; }
}
