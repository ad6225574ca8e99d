// Stand-in for the M3U8Parser package, which no registry here serves: the members that the
// service's video routes call, parsing the text of an HLS media playlist.
namespace M3U8Parser;

public class MediaPlaylist
{
    /// <summary>
    /// The playlist's segments, one group per stretch between discontinuity tags.
    /// </summary>
    public List<MediaSegment> MediaSegments { get; } = new();

    public static MediaPlaylist LoadFromText(string text)
    {
        var playlist = new MediaPlaylist();
        MediaSegment? group = null;

        foreach (var line in text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0))
        {
            if (line == "#EXT-X-DISCONTINUITY")
            {
                group = null;
            }
            else if (!line.StartsWith('#'))
            {
                // Any line that is not a tag or a comment is the URI of the next segment.
                if (group == null)
                {
                    group = new MediaSegment();
                    playlist.MediaSegments.Add(group);
                }
                group.Segments.Add(new Segment { Uri = line });
            }
        }

        return playlist;
    }
}

public class MediaSegment
{
    public List<Segment> Segments { get; } = new();
}

public class Segment
{
    public string Uri { get; set; } = "";
}
