/*
 * JSON body of a posted game event: a nonce, an action name and game data whose ids and scores all
 * arrive as strings.
 */
namespace Milavo.Offline.Services.Server;

public class GameEventData
{
    public string Nonce { get; set; }
    public string Action { get; set; }
    public GameData Data { get; set; }
}

public class GameData
{
    public string PlayerId { get; set; }
    public string GameId { get; set; }
    public string PlayId { get; set; }
    public string Total { get; set; }
    public string TotalSuccess { get; set; }
}
