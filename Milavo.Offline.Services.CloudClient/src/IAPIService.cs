/*
 * Talks to the cloud API through one injected HttpClient: it logs in, refreshes tokens, reads
 * account, course, video, sync and usage data, and posts game, exam, sync and completion events.
 * Each method sends one request to a relative route and adds a Bearer header when it takes a
 * token. Only status 200 counts as success. On other statuses the reading methods return an empty
 * result, while the login, refresh, account and write methods throw. Every exception is logged
 * with the method name and rethrown, and most methods log the elapsed request time.
 */
using System.Diagnostics;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Milavo.Offline.Services.CloudClient.Converters;
using Milavo.Offline.Services.CloudClient.Models;
using Milavo.Offline.Services.Common;
using Milavo.Offline.Shared.Communication.DTO;
using Milavo.Offline.Shared.Communication.DTO.Exams;
using Milavo.Offline.Shared.Utilities;
using Microsoft.Extensions.Logging;

namespace Milavo.Offline.Services.CloudClient;

/// <summary>
/// String token arguments are sent as Bearer credentials; RefreshTokenAsync sends its refresh token
/// the same way.
/// </summary>
public interface IAPIService
{
    /// <summary>
    /// Needs no token and throws on any status other than 200, so a caller gets either a
    /// LoginResponse or an exception.
    /// </summary>
    Task<LoginResponse> LoginAsync(string username, string password);

    Task<AccountResponse> GetAccountAsync(string token);

    /// <summary>
    /// Returns an empty list rather than throwing when the server answers with any status other
    /// than 200.
    /// </summary>
    Task<List<CourseDatesResponse>> GetCourseDatesAsync(string token, int[] ids);

    Task<List<CoursesResponse>> GetCoursesAsync(string token, int[] ids);

    /// <summary>
    /// Sends no Authorization header; a non-200 reply yields a default VideoURL rather than an
    /// exception.
    /// </summary>
    Task<VideoURL> GetVideoAsync(Guid uid);
    
    /// <summary>
    /// Unit ids come back deduplicated; a non-200 reply yields a SyncResponse whose lists are all
    /// null.
    /// </summary>
    Task<SyncResponse> GetSyncsAsync(string token);

    Task<List<SyncVideoResponse>> GetSyncVideoAsync(string token, Guid videoUID);

    /// <summary>
    /// Returns a new LoginResponse for a refresh token; unlike the reads, it throws on any non-200
    /// status.
    /// </summary>
    Task<LoginResponse> RefreshTokenAsync(string refreshToken);

    Task PostSyncs(string token, int unit);

    /// <summary>
    /// Sends the unit inside a JSON object body on a DELETE, unlike PostSyncs, which sends the bare
    /// number.
    /// </summary>
    Task DeleteSyncs(string token, int unit);
    
    /// <summary>
    /// The write methods return nothing on success, so a failure shows up only as an exception.
    /// </summary>
    Task PostUserGames(string token, GameEventToCloud data);

    Task PostUserExams(string token, UserExamFromLocalApp data);

    Task PostCompleted(string token, CompletedCommand data);

    /// <summary>
    /// A non-200 reply yields an UsagesResponse whose three lists are null.
    /// </summary>
    Task<UsagesResponse> GetUsages(string token, int courseID);

}

#region | Service |

/// <summary>
/// Holds no state beyond the client and logger, so concurrent calls share only the HttpClient and
/// its default headers.
/// </summary>
internal class APIService2 : IAPIService
{
    private readonly HttpClient _client;
    private readonly ILogger<APIService> _logger;

    /// <summary>
    /// The HttpClient arrives already configured, and relative routes such as account resolve
    /// against its BaseAddress. A base ending in /api/ gives .../api/account, while one ending in
    /// /api gives .../account.
    /// </summary>
    public APIService2(HttpClient client, ILogger<APIService> logger)
    {
        _client = client;
        _logger = logger;
    }

    public async Task<LoginResponse> LoginAsync(string username, string password)
    {
        try
        {
            // PostAsJsonAsync uses web defaults, so the anonymous object goes out as
            // {"username":…,"password":…}, and the request carries no Authorization header.
            var sendBody = new { username, password };
            using var response = await _client.PostAsJsonAsync("account", sendBody);
            // Only 200 counts as success: a 201 or 204 also takes this throw, which the catch
            // below logs and rethrows.
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
                throw new Exception("Login failed");

            var result = await response.GetObjectAsync<LoginResponse>();
            return result;
        }
        catch (Exception ex)
        {
            // A bare throw keeps the original stack trace, so callers see the first exception,
            // including the status failure thrown above.
            _logger.LogError(ex, "POST {name} Failed", nameof(LoginAsync));
            throw;
        }
    }

    public async Task<AccountResponse> GetAccountAsync(string token)
    {
        try
        {
            // The stopwatch stops right after SendAsync, which by default buffers the whole body,
            // so the logged time covers the round trip but not deserialization.
            var watch = Stopwatch.StartNew();
            const string route = "account";
            using var request = new HttpRequestMessage(HttpMethod.Get, route);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

            using var response = await _client.SendAsync(request);
            watch.Stop();
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
                throw new Exception("Unsuccussful response");

            // Builds fresh options per call: web defaults plus CustomJsonConverter, which reads
            // the whole AccountResponse itself. Its exceptions on missing required keys are logged
            // and rethrown like the status failure.
            var result = await response.GetObjectAsync<AccountResponse>(new JsonSerializerOptions(JsonSerializerDefaults.Web)
            {
                Converters = { new CustomJsonConverter() }
            });
            _logger.LogInformation("GET {path} finished in {ms}ms", route, watch.ElapsedMilliseconds);

            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "GET {name} Failed", nameof(GetAccountAsync));
            throw;
        }
    }
    
    

    public async Task<List<CourseDatesResponse>> GetCourseDatesAsync(string token, int[] ids)
    {
        try
        {
            var watch = Stopwatch.StartNew();
            const string route = "account/course-dates";
            using var request = new HttpRequestMessage(HttpMethod.Post, route);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            // JsonContent.Create writes the ids as a bare JSON array, for example [3,7].
            request.Content = JsonContent.Create(ids);

            using var response = await _client.SendAsync(request);
            watch.Stop();
            // The status is logged at debug level before the check, so non-200 replies that end in
            // an empty list still leave a trace.
            _logger.LogDebug("Status code {code}", response.StatusCode);
            
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
                return new List<CourseDatesResponse>();

            var result = await response.GetObjectAsync<List<CourseDatesResponse>>();
            _logger.LogInformation("POST {path} finished in {ms}ms", route, watch.ElapsedMilliseconds);

            // ExpiryString is parsed with the current culture; one unparseable value throws, so
            // the whole call fails instead of returning the other dates.
            foreach (var item in result)
                item.Expiry = DateTime.Parse(item.ExpiryString);

            return result;
        }
        catch (Exception ex)
        {
            
            _logger.LogError(ex, "POST {name} Failed", nameof(GetCourseDatesAsync));
            throw;
        }
    }
    

    public async Task<List<CoursesResponse>> GetCoursesAsync(string token, int[] ids)
    {
        try
        {
            var watch = Stopwatch.StartNew();
            const string route = "account/courses";
            using var request = new HttpRequestMessage(HttpMethod.Post, route);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            request.Content = JsonContent.Create(ids);

            using var response = await _client.SendAsync(request);

            watch.Stop();
            _logger.LogDebug("Status code {code}", response.StatusCode);
            
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
                return new List<CoursesResponse>();

            var result = await response.GetObjectAsync<List<CoursesResponse>>();
            _logger.LogInformation("POST {path} finished in {ms}ms", route, watch.ElapsedMilliseconds);

            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "POST {name} Failed", nameof(GetCoursesAsync));
            throw;
        }
    }

    public async Task<VideoURL> GetVideoAsync(Guid uid)
    {
        try
        {
            var watch = Stopwatch.StartNew();
            const string route = "tool";
            // The uid is appended as a path segment in Guid's default hyphenated form; this call
            // carries no Bearer header.
            using var request = new HttpRequestMessage(HttpMethod.Get, route + "/" + uid);

            using var response = await _client.SendAsync(request);
            watch.Stop();
            _logger.LogDebug("Status code {code}", response.StatusCode);
            
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
                return new VideoURL();

            var result = await response.GetObjectAsync<VideoURL>();
            _logger.LogInformation("GET {path} finished in {ms}ms", route, watch.ElapsedMilliseconds);
            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "GET {name} Failed", nameof(GetVideoAsync));
            throw;
        }
    }

    public async Task<SyncResponse> GetSyncsAsync(string token)
    {
        try
        {
            var watch = Stopwatch.StartNew();
            const string route = "sync";
            using var request = new HttpRequestMessage(HttpMethod.Get, route);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

            using var response = await _client.SendAsync(request);
            watch.Stop();
            _logger.LogDebug("Status code {code}", response.StatusCode);

            // The early return skips Distinct, which would throw ArgumentNullException on the null
            // Units of a bare SyncResponse.
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
                return new SyncResponse();


            var result = await response.GetObjectAsync<SyncResponse>();
            // Distinct keeps the first occurrence of each id in order, so units [4, 4, 9] become
            // [4, 9].
            result.Units = result.Units.Distinct().ToList();
            
            _logger.LogInformation("GET {path} finished in {ms}ms", route, watch.ElapsedMilliseconds);
            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "GET {name} Failed", nameof(GetSyncsAsync));
            throw;
        }
    }

    public async Task<List<SyncVideoResponse>> GetSyncVideoAsync(string token, Guid videoUID)
    {
        try
        {
            var watch = Stopwatch.StartNew();
            const string route = "sync";
            // Uses the same sync route as GetSyncsAsync, narrowed by the video uid as a path
            // segment.
            using var request = new HttpRequestMessage(HttpMethod.Get, route + "/" + videoUID);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

            using var response = await _client.SendAsync(request);

            _logger.LogDebug("Status code {code}", response.StatusCode);
            watch.Stop();

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
                return new List<SyncVideoResponse>();

            var result = await response.GetObjectAsync<List<SyncVideoResponse>>();
            _logger.LogInformation("GET {path} finished in {ms}ms", route, watch.ElapsedMilliseconds);


            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "GET {name} Failed", nameof(GetSyncVideoAsync));
            throw;
        }
    }

    public async Task<LoginResponse> RefreshTokenAsync(string refreshToken)
    {
        try
        {
            var watch = Stopwatch.StartNew();
            const string route = "account/token";

            using var request = new HttpRequestMessage(HttpMethod.Get, route);
            // The refresh token, not an access token, goes in the Bearer header, and a rejected
            // token throws.
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", refreshToken);

            using var response = await _client.SendAsync(request);
            watch.Stop();
            _logger.LogDebug("Status code {code}", response.StatusCode);
            
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
                throw new Exception("Login failed");
            
            var result = await response.GetObjectAsync<LoginResponse>();
            _logger.LogInformation("GET {path} finished in {ms}ms", route, watch.ElapsedMilliseconds);

            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "GET {name} Failed", nameof(RefreshTokenAsync));
            throw;
        }
    }

    /// <summary>
    /// Any status other than exactly 200 throws, as with the other posts.
    /// </summary>
    public async Task PostSyncs(string token, int unit)
    {
        try
        {
            var watch = Stopwatch.StartNew();
            const string route = "sync";
            using var request = new HttpRequestMessage(HttpMethod.Post, route);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            // The unit is serialized as a bare JSON number, so unit 12 sends the body 12.
            request.Content = JsonContent.Create(unit);

            using var response = await _client.SendAsync(request);
            watch.Stop();
            // Elapsed time is logged before the status check, so it appears even when the call
            // then throws.
            _logger.LogInformation("POST {path} finished in {ms}ms", route, watch.ElapsedMilliseconds);

            _logger.LogDebug("Status code {code}", response.StatusCode);
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
                throw new Exception("Add sync failed");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "POST {name} Failed", nameof(PostSyncs));
            throw;
        }
    }

    public async Task DeleteSyncs(string token, int unit)
    {
        try
        {
            var watch = Stopwatch.StartNew();
            const string route = "sync";
            
            var req = new CommandSyncDelete { Unit = unit };
            // The unit travels in a JSON body built from CommandSyncDelete rather than in the
            // route, which HttpRequestMessage allows on DELETE.
            using var request = new HttpRequestMessage(HttpMethod.Delete, route)
            {
                Content = JsonContent.Create(req)
            };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

            using var response = await _client.SendAsync(request);
            watch.Stop();
            _logger.LogDebug("Status code {code}", response.StatusCode);


            if (response.StatusCode != System.Net.HttpStatusCode.OK)
                throw new Exception("Remove sync failed");
            // Unlike PostSyncs, this logs its timing only after a 200 reply.
            _logger.LogInformation("DELETE {path} finished in {ms}ms", route, watch.ElapsedMilliseconds);

        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "DELETE {name} Failed", nameof(DeleteSyncs));
            throw;
        }
    }

    public async Task PostUserGames(string token, GameEventToCloud data)
    {
        try
        {
            var watch = Stopwatch.StartNew();
            const string route = "tool/user/game";
            // JsonContent.Create with no options uses web defaults, so the event's property names
            // go out in camel case unless its own attributes say otherwise.
            using var request = new HttpRequestMessage(HttpMethod.Post, route)
            {
                Content = JsonContent.Create(data)
            };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

            using var response = await _client.SendAsync(request);
            watch.Stop();
            _logger.LogDebug("Status code {code}", response.StatusCode);
            _logger.LogInformation("POST {path} finished in {ms}ms", route, watch.ElapsedMilliseconds);

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
                throw new Exception("Post game failed");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "POST {name} Failed", nameof(PostUserGames));
            throw;
        }
    }

    public async Task PostUserExams(string token, UserExamFromLocalApp data)
    {
        try
        {
            var watch = Stopwatch.StartNew();
            // Same shape as PostUserGames, but the timing is logged only after a 200 reply.
            const string route = "tool/user/exam";
            using var request = new HttpRequestMessage(HttpMethod.Post, route)
            {
                Content = JsonContent.Create(data)
            };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

            using var response = await _client.SendAsync(request);
            watch.Stop();
            _logger.LogDebug("Status code {code}", response.StatusCode);

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
                throw new Exception("Post exams failed");
            _logger.LogInformation("POST {path} finished in {ms}ms", route, watch.ElapsedMilliseconds);

        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "POST {name} Failed", nameof(PostUserExams));
            throw;
        }
    }

    public async Task PostCompleted(string token, CompletedCommand data)
    {
        try
        {
            var watch = Stopwatch.StartNew();
            // Completion events go to the sync area of the API, not to the tool routes used for
            // games and exams.
            const string route = "sync/completed";
            using var request = new HttpRequestMessage(HttpMethod.Post, route)
            {
                Content = JsonContent.Create(data)
            };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

            using var response = await _client.SendAsync(request);
            watch.Stop();
            _logger.LogDebug("Status code {code}", response.StatusCode);
            _logger.LogInformation("POST {path} finished in {ms}ms", route, watch.ElapsedMilliseconds);


            if (response.StatusCode != System.Net.HttpStatusCode.OK)
                throw new Exception("Post exams failed");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "POST {name} Failed", nameof(PostCompleted));
            throw;
        }
    }

    public async Task<UsagesResponse> GetUsages(string token, int courseID)
    {
        try
        {
            var watch = Stopwatch.StartNew();
            const string route = "sync/usages";
            // The int is concatenated into the query string, so course 42 requests
            // sync/usages?courseID=42; a number needs no escaping.
            using var request = new HttpRequestMessage(HttpMethod.Get, route + "?courseID=" + courseID);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

            using var response = await _client.SendAsync(request);
            watch.Stop();

            _logger.LogDebug("Status code {code}", response.StatusCode);

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
                return new UsagesResponse();
            var result = await response.GetObjectAsync<UsagesResponse>();
            _logger.LogInformation("POST {path} finished in {ms}ms", route, watch.ElapsedMilliseconds);

            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "GET {name} Failed", nameof(GetUsages));
            throw;
        }
    }
}

#endregion
