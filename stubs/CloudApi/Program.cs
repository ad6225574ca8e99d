// Stand-in for the cloud API that the station syncs with (the host that CloudApiHost names): the
// routes that the cloud client's APIService calls, under /v1/, and the file downloads that its
// lists point at.
// Accounts, users and courses come from a data file (the DataFile setting, else data.json beside
// this program), read again whenever the file changes; the files that units point at come from the
// files folder beside it. Tokens, sync sets and the results that stations post live in memory.
using System.IO.Compression;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();

var dataFile = Path.GetFullPath(app.Configuration["DataFile"] ?? Path.Combine(AppContext.BaseDirectory, "data.json"));
var filesFolder = Path.Combine(AppContext.BaseDirectory, "files");
var tokenLifetime = TimeSpan.FromSeconds(app.Configuration.GetValue("TokenLifetimeSeconds", 3600));
var caseless = new JsonNodeOptions { PropertyNameCaseInsensitive = true };

var gate = new object();
JsonNode? data = null;
var dataStamp = DateTime.MinValue;
var accessTokens = new Dictionary<string, (Guid User, DateTime Expires)>();
var refreshTokens = new Dictionary<string, (Guid User, string Access)>();
var syncSets = new Dictionary<Guid, SortedSet<int>>();
var completed = new List<(Guid Account, int Unit, Guid User, DateTime Created)>();
var takenExams = new List<(Guid Account, int CourseID, JsonObject Exam)>();
var games = new List<(Guid Account, JsonNode Game)>();

JsonNode Data()
{
    var stamp = File.GetLastWriteTimeUtc(dataFile);
    if (data == null || stamp != dataStamp)
    {
        data = JsonNode.Parse(File.ReadAllText(dataFile));
        dataStamp = stamp;
    }
    return data!;
}

IEnumerable<JsonNode> Accounts() => Data()["accounts"]!.AsArray().Select(a => a!);

IEnumerable<(int Course, JsonNode Unit)> Units() =>
    from course in Data()["courses"]!.AsArray()
    from chapter in course!["chapters"]!.AsArray()
    from unit in chapter!["units"]!.AsArray()
    select ((int)course["id"]!, unit!);

(JsonNode Account, JsonNode User)? FindUser(Func<JsonNode, bool> match) =>
    (from account in Accounts()
     from user in account["users"]!.AsArray()
     where match(user!)
     select ((JsonNode Account, JsonNode User)?)(account, user!)).FirstOrDefault();

Guid Uid(JsonNode node) => Guid.Parse((string)node["uid"]!);

// The account of a valid, unexpired and unretired bearer token.
(JsonNode Account, JsonNode User)? Caller(HttpContext context)
{
    var header = context.Request.Headers.Authorization.ToString();
    if (!header.StartsWith("Bearer ") || !accessTokens.TryGetValue(header["Bearer ".Length..], out var token) || token.Expires < DateTime.UtcNow)
    {
        return null;
    }
    return FindUser(u => Uid(u) == token.User);
}

SortedSet<int> SyncSet(JsonNode account)
{
    if (!syncSets.TryGetValue(Uid(account), out var set))
    {
        syncSets[Uid(account)] = set = new SortedSet<int>();
    }
    return set;
}

object Issue(JsonNode user)
{
    var access = Guid.NewGuid().ToString("N");
    var refresh = Guid.NewGuid().ToString("N");
    accessTokens[access] = (Uid(user), DateTime.UtcNow + tokenLifetime);
    refreshTokens[refresh] = (Uid(user), access);
    return new
    {
        accessToken = access,
        refreshToken = refresh,
        user = new { uid = Uid(user), fname = (string?)user["fname"], lname = (string?)user["lname"], e = (string?)user["email"], m = (long?)user["mobile"], auth = (int?)user["auth"] }
    };
}

// Where a station fetches the files of a unit and where it keeps them: paths are relative to the
// station's folder, in the tenant's folder that the request names.
string FilesUrl(HttpContext context) => $"{context.Request.Scheme}://{context.Request.Host}/v1/files";
string LocalPath(HttpContext context, params object[] parts) =>
    $@"\tenants\{context.Request.Headers["tenant"]}\" + string.Join('\\', parts);

JsonNode Unit(HttpContext context, JsonNode account, JsonNode source)
{
    var unit = source.DeepClone();
    unit["synced"] = SyncSet(account).Contains((int)unit["id"]!);
    foreach (var attachment in unit["atts"]?.AsArray() ?? [])
    {
        attachment!["url"] = $"{FilesUrl(context)}/attachments/{attachment["file"]}";
        attachment["path"] = LocalPath(context, "attachments", attachment["id"]!, attachment["file"]!);
    }
    if (unit["article"] is JsonNode article)
    {
        article["url"] = $"{FilesUrl(context)}/articles/{article["file"]}";
        article["path"] = LocalPath(context, "articles", article["uid"]!, article["file"]!);
    }
    if (unit["video"] is JsonNode video)
    {
        video["url"] = $"{FilesUrl(context)}/videos/{video["folder"]}/video.m3u8";
        video["path"] = LocalPath(context, "videos", video["uid"]!, "video.m3u8");
    }
    if (unit["game"] is JsonNode game)
    {
        game["url"] = $"{FilesUrl(context)}/games/{game["folder"]}.zip";
        game["path"] = LocalPath(context, "games", game["uid"]!, "main.zip");
    }
    return unit;
}

IEnumerable<int> Ids(HttpContext context) =>
    context.Request.Query["ids"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse);

// Every route answers under the one lock, so requests see and change the state one at a time.
void Map(string method, string pattern, Func<HttpContext, IResult> handler) =>
    app.MapMethods(pattern, [method], async (HttpContext context) =>
    {
        context.Items["body"] = await new StreamReader(context.Request.Body).ReadToEndAsync();
        lock (gate)
        {
            return handler(context);
        }
    });

void MapAuthorized(string method, string pattern, Func<HttpContext, JsonNode, JsonNode, IResult> handler) =>
    Map(method, pattern, context =>
        Caller(context) is ({ } account, { } user) ? handler(context, account, user) : Results.Unauthorized());

JsonNode Body(HttpContext context) => JsonNode.Parse((string)context.Items["body"]!, caseless)!;

app.MapGet("/", () => Results.Ok(new { accounts = Accounts().Count() }));

Map("POST", "/v1/auth/login", context =>
{
    var credentials = Body(context);
    var found = FindUser(u => (string?)u["email"] == (string?)credentials["username"] && (string?)u["pwd"] == (string?)credentials["password"]);
    return found is (_, { } user) ? Results.Ok(Issue(user)) : Results.Unauthorized();
});

Map("POST", "/v1/auth/refresh-token", context =>
{
    if (!refreshTokens.TryGetValue(context.Request.Query["token"].ToString(), out var refresh) || FindUser(u => Uid(u) == refresh.User) is not (_, { } user))
    {
        return Results.Unauthorized();
    }
    accessTokens.Remove(refresh.Access);
    var issued = Issue(user);
    app.Logger.LogInformation("Refreshed the tokens of {User}", refresh.User);
    return Results.Ok(issued);
});

MapAuthorized("GET", "/v1/local-app/identity", (context, account, user) => Results.Ok(account.DeepClone()));

MapAuthorized("GET", "/v1/local-app/courses", (context, account, user) =>
{
    var ids = Ids(context).ToHashSet();
    var courses = Data()["courses"]!.AsArray().Where(c => ids.Contains((int)c!["id"]!)).Select(c =>
    {
        var course = c!.DeepClone();
        foreach (var chapter in course["chapters"]!.AsArray())
        {
            var units = chapter!["units"]!.AsArray().Select(u => Unit(context, account, u!)).ToArray();
            chapter["units"] = new JsonArray(units);
        }
        return course;
    });
    return Results.Ok(courses.ToList());
});

MapAuthorized("GET", "/v1/local-app/courses/dates", (context, account, user) =>
{
    var ids = Ids(context).ToHashSet();
    return Results.Ok((from grant in account["courses"]!.AsArray()
                       from id in grant!["ids"]!.AsArray()
                       where ids.Contains((int)id!)
                       select new { id = (int)id!, expire = (string?)grant["expire"] }).ToList());
});

MapAuthorized("GET", "/v1/local-app/syncs", (context, account, user) =>
{
    var set = SyncSet(account);
    var units = Units().Where(u => set.Contains((int)u.Unit["id"]!)).Select(u => Unit(context, account, u.Unit)).ToList();
    return Results.Ok(new
    {
        units = set.ToList(),
        atts = units.SelectMany(u => u["atts"]?.AsArray() ?? []).ToList(),
        articles = units.Select(u => u["article"]).OfType<JsonNode>().Select(a => new { id = (int)a["id"]!, url = (string?)a["url"], path = (string?)a["path"] }).ToList(),
        videos = units.Select(u => u["video"]).OfType<JsonNode>().ToList(),
        games = units.Select(u => u["game"]).OfType<JsonNode>().ToList()
    });
});

MapAuthorized("POST", "/v1/local-app/syncs", (context, account, user) =>
{
    SyncSet(account).Add(int.Parse(context.Request.Query["unit"]!));
    return Results.Ok();
});

MapAuthorized("DELETE", "/v1/local-app/syncs", (context, account, user) =>
{
    SyncSet(account).Remove(int.Parse(context.Request.Query["unit"]!));
    return Results.Ok();
});

MapAuthorized("GET", "/v1/local-app/syncs/video/{uid:guid}", (context, account, user) =>
{
    var uid = Guid.Parse((string)context.Request.RouteValues["uid"]!);
    var video = Units().Select(u => u.Unit["video"]).OfType<JsonNode>().FirstOrDefault(v => Uid(v) == uid);
    if (video == null)
    {
        return Results.NotFound();
    }
    var folder = Path.Combine(filesFolder, "videos", (string)video["folder"]!);
    return Results.Ok(Directory.GetFiles(folder).Order().Select(Path.GetFileName).Select(name => new
    {
        url = $"{FilesUrl(context)}/videos/{video["folder"]}/{name}",
        path = LocalPath(context, "videos", uid, name!)
    }).ToList());
});

MapAuthorized("GET", "/v1/local-app/video-url/{uid:guid}", (context, account, user) =>
{
    var uid = Guid.Parse((string)context.Request.RouteValues["uid"]!);
    var unit = Units().FirstOrDefault(u => u.Unit["video"] is JsonNode v && Uid(v) == uid).Unit;
    return unit == null ? Results.NotFound() : Results.Ok(new { url = (string?)Unit(context, account, unit)["video"]!["url"] });
});

MapAuthorized("POST", "/v1/local-app/user-games", (context, account, user) =>
{
    foreach (var game in Body(context).AsArray())
    {
        games.Add((Uid(account), game!));
        app.Logger.LogInformation("Recorded game result {Game}", game!.ToJsonString());
    }
    return Results.Ok();
});

MapAuthorized("POST", "/v1/local-app/user-exams", (context, account, user) =>
{
    foreach (var posted in Body(context).AsArray())
    {
        var answers = posted!["answers"]!.AsArray();
        var exam = new JsonObject
        {
            ["id"] = takenExams.Count + 1,
            ["unitID"] = (int)posted["unitID"]!,
            ["examID"] = (int)posted["examID"]!,
            ["userUid"] = (string?)posted["userUid"],
            ["passScore"] = (int)posted["passScore"]!,
            ["finalScore"] = answers.Sum(a => (int)a!["score"]!),
            ["totalDuration"] = answers.Sum(a => (int)a!["duration"]!),
            ["created"] = (string?)posted["created"]
        };
        takenExams.Add((Uid(account), (int)posted["courseID"]!, exam));
        app.Logger.LogInformation("Recorded taken exam {Exam}", exam.ToJsonString());
    }
    return Results.Ok();
});

MapAuthorized("POST", "/v1/local-app/completed/{unit:int}/{user:guid}", (context, account, user) =>
{
    var unit = int.Parse((string)context.Request.RouteValues["unit"]!);
    var learner = Guid.Parse((string)context.Request.RouteValues["user"]!);
    completed.RemoveAll(c => c.Account == Uid(account) && c.Unit == unit && c.User == learner);
    if (bool.Parse(context.Request.Query["value"]!))
    {
        completed.Add((Uid(account), unit, learner, DateTime.UtcNow));
    }
    app.Logger.LogInformation("Recorded unit {Unit} of {User} as completed: {Value}", unit, learner, context.Request.Query["value"]);
    return Results.Ok();
});

MapAuthorized("GET", "/v1/local-app/usage/{courseID:int}", (context, account, user) =>
{
    var courseID = int.Parse((string)context.Request.RouteValues["courseID"]!);
    var courseUnits = Units().Where(u => u.Course == courseID).Select(u => (int)u.Unit["id"]!).ToHashSet();
    return Results.Ok(new
    {
        syncs = SyncSet(account).Where(courseUnits.Contains).Select(unit => new { unitID = unit }).ToList(),
        completed = completed.Where(c => c.Account == Uid(account) && courseUnits.Contains(c.Unit))
                             .Select(c => new { unitID = c.Unit, userUid = c.User, created = c.Created }).ToList(),
        takenExams = takenExams.Where(t => t.Account == Uid(account) && t.CourseID == courseID).Select(t => t.Exam.DeepClone()).ToList()
    });
});

// The file downloads: a folder is served zipped when its name is asked for with .zip.
app.MapGet("/v1/files/{**path}", (string path) =>
{
    var fullPath = Path.Combine(filesFolder, path);
    if (File.Exists(fullPath))
    {
        return Results.File(fullPath);
    }
    var folder = Path.ChangeExtension(fullPath, null);
    if (Path.GetExtension(fullPath) != ".zip" || !Directory.Exists(folder))
    {
        return Results.NotFound();
    }
    var zip = new MemoryStream();
    ZipFile.CreateFromDirectory(folder, zip);
    return Results.File(zip.ToArray(), "application/zip");
});

app.Run();
