/*
 * Calls a remote web API for login, token refresh, courses, course dates, syncs, usage, video
 * URLs, and posting game, exam and completion results, and returns the parsed models. Every method
 * that takes a token first puts that token into the shared client's Authorization header and then
 * sends its request. On a 401 it looks up the stored user by that token through the user
 * repository, calls RefreshTokenAsync with the user's refresh token, saves the new token pair, and
 * calls itself again with the new access token. The header stays on the client for later calls,
 * including GetVideoAsync, which sets none of its own. Each request method logs and rethrows any
 * failure.
 */
using Milavo.Offline.Services.CloudClient.Models;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;
using Milavo.Offline.Services.Common.Repositories;
using Microsoft.Extensions.DependencyInjection;
using Milavo.Offline.Services.CloudClient.Converters;
using Milavo.Offline.Shared.Communication.DTO.Exams;

namespace Milavo.Offline.Services.CloudClient;

public class APIService : IAPIService
{
    /// <summary>
    /// Relative paths such as auth/login resolve against this client's BaseAddress, so the client
    /// must have one set. Its DefaultRequestHeaders are changed by the token-taking methods, so the
    /// last Authorization value set goes with every later request from this instance.
    /// </summary>
    private readonly HttpClient _httpClient;
    private readonly ILogger<APIService> _logger;
    /// <summary>
    /// Maps an access token back to the stored user whose refresh token is used after a 401. The
    /// same repository saves the user after both tokens are replaced.
    /// </summary>
    private readonly IUserRepository _userRepo;

    /// <summary>
    /// Each dependency is checked here and an ArgumentNullException is thrown if it is missing, so
    /// no method needs its own null check for these fields.
    /// </summary>
    public APIService(HttpClient httpClient, ILogger<APIService> logger, IUserRepository userRepo)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _userRepo = userRepo ?? throw new ArgumentNullException(nameof(userRepo));
    }


    /// <summary>
    /// Sends the credentials as a JSON body and returns the parsed LoginResponse. No Authorization
    /// header is set or read here, and a 401 is not refreshed; it surfaces as an
    /// HttpRequestException from EnsureSuccessStatusCode.
    /// </summary>
    public async Task<LoginResponse> LoginAsync(string username, string password)
    {
        _logger.LogInformation("Logging in to API.");

        try
        {
            // JsonSerializer.Serialize with default options keeps the anonymous type's property
            // names as written, so the body has the keys Username, Password and AppId, with AppId
            // fixed to "local-app".
            var loginPayload = new { Username = username, Password = password, AppId = "local-app"};
            var content = new StringContent(System.Text.Json.JsonSerializer.Serialize(loginPayload), System.Text.Encoding.UTF8, "application/json");
            var response = await _httpClient.PostAsync("auth/login", content).ConfigureAwait(false);
            // PostAsync buffers the response body by default, so reading it as a string here still
            // leaves it readable by ReadFromJsonAsync below.
            var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            // Any status outside 200–299 throws HttpRequestException. The first catch logs and
            // rethrows it, so callers still receive the original exception.
            response.EnsureSuccessStatusCode();
            // Without explicit options, ReadFromJsonAsync uses the web defaults, so camelCase JSON
            // names match the model's PascalCase properties. A body of JSON null returns null.
            var responseObj = await response.Content.ReadFromJsonAsync<LoginResponse>().ConfigureAwait(false);
            return responseObj;
        }
        catch (HttpRequestException httpRequestException)
        {
            _logger.LogError(httpRequestException, "HTTP request error while logging in.");
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unexpected error while logging in.");
            throw;
        }
    }

    /// <summary>
    /// Fetches a video URL for a Guid. It takes no token and has no 401 branch, so the request
    /// carries whatever Authorization header an earlier call left on the shared client. A 401
    /// therefore throws from EnsureSuccessStatusCode like any other failure.
    /// </summary>
    public async Task<VideoURL> GetVideoAsync(Guid uid)
    {
        try
        {
            // The Guid is written in its default hyphenated form. For example,
            // 3f2504e0-4f89-11d3-9a0c-0305e82c3301 gives
            // local-app/video-url/3f2504e0-4f89-11d3-9a0c-0305e82c3301.
            var response = await _httpClient.GetAsync($"local-app/video-url/{uid}").ConfigureAwait(false);

            response.EnsureSuccessStatusCode();
            var responseObj = await response.Content.ReadFromJsonAsync<VideoURL>().ConfigureAwait(false);
            return responseObj;
        }
        catch (HttpRequestException httpRequestException)
        {
            _logger.LogError(httpRequestException, "HTTP request error while logging in.");
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unexpected error while logging in.");
            throw;
        }
    }

    /// <summary>
    /// Returns the sync entries for one video. The token-based methods below repeat these same
    /// header, 401-refresh and retry steps. They differ only in path, HTTP verb, converter and
    /// result type.
    /// </summary>
    public async Task<List<SyncVideoResponse>> GetSyncVideoAsync(string token, Guid videoUID)
    {
        _logger.LogInformation("Getting Video sync from API.");

        try
        {
            // A null or blank token leaves the header as it is. The request then goes out with the
            // last token set by an earlier call, or with no Authorization header if none was ever
            // set.
            if (!string.IsNullOrWhiteSpace(token))
            {
                // Authorization holds a single value, so the old one is removed before the new one
                // is added. Adding over an existing value would make Add fail.
                if (_httpClient.DefaultRequestHeaders.Contains("Authorization"))
                {
                    _httpClient.DefaultRequestHeaders.Remove("Authorization");
                }
                _httpClient.DefaultRequestHeaders.Add("Authorization", $"Bearer {token}");
            }
            var response = await _httpClient.GetAsync($"local-app/syncs/video/{videoUID}").ConfigureAwait(false);

            // Only 401 leads to a refresh. Every other error status falls through to
            // EnsureSuccessStatusCode and throws HttpRequestException.
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                // The user is found by the access token that was just rejected. This lookup must
                // therefore run before the stored tokens are overwritten below.
                var user = await _userRepo.GetUserByTokenAsync(token);

                // Without a stored user or refresh token there is nothing to refresh with. The
                // plain Exception thrown here is caught by the general catch, logged and rethrown.
                if (user == null || string.IsNullOrWhiteSpace(user.RefreshToken))
                {
                    throw new Exception("Unable to get refresh token: no user");
                }

                // RefreshTokenAsync throws on a failed refresh response. A rejected refresh token
                // therefore ends the call with that HttpRequestException rather than the message
                // below.
                var responseRefresh = await RefreshTokenAsync(user.RefreshToken);

                if (responseRefresh != null)
                {
                    // Both values from the refresh response replace the stored pair on the user
                    // object returned by the repository. SaveChangesAsync then runs before the
                    // retry starts.
                    user.Token = responseRefresh.AccessToken;
                    user.RefreshToken = responseRefresh.RefreshToken;
                    await _userRepo.SaveChangesAsync();
                    // The retry passes the new access token, which replaces the header on the
                    // shared client. The recursive call sits inside this try, so a failure in it
                    // is logged by the inner call and again by this call's catch.
                    return await GetSyncVideoAsync(responseRefresh.AccessToken, videoUID);

                }

                // Reached only when the refresh request succeeded but its body parsed to null.
                throw new Exception("Unable to get refresh token");
            }

            response.EnsureSuccessStatusCode();
            // Passing explicit options replaces the web defaults, so case-insensitive name
            // matching has to be turned on here. DateTimeConverter is added so it takes part in
            // parsing the result.
            var options = new System.Text.Json.JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true, // Set this to true if JSON properties have different casing
                Converters = { new DateTimeConverter() }
            };
            // Returns null if the body is JSON null. A body that does not match the list shape
            // throws JsonException, which the general catch logs and rethrows.
            var responseObj = await response.Content.ReadFromJsonAsync<List<SyncVideoResponse>>(options).ConfigureAwait(false);
            return responseObj;
        }
        catch (HttpRequestException httpRequestException)
        {
            _logger.LogError(httpRequestException, "HTTP request error while getting account.");
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unexpected error while getting account.");
            throw;
        }
    }

    /// <summary>
    /// The refresh token goes in the query string, escaped, so it is sent without a body and
    /// characters such as '+' or '&amp;' in the token reach the server as they are.
    /// </summary>
    public async Task<LoginResponse> RefreshTokenAsync(string refreshToken)
    {
        try
        {
            // Null is passed as the content, so the POST carries no body. In the 401 flow the
            // shared client still holds the rejected access token in its Authorization header when
            // the caller's token was non-blank, and that header is sent with this request too.
            var response = await _httpClient.PostAsync($"auth/refresh-token?token={Uri.EscapeDataString(refreshToken)}", null).ConfigureAwait(false);
            var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            // A failed status throws here, so callers get null only when the body itself is JSON
            // null. That is the case each caller's null check covers.
            response.EnsureSuccessStatusCode();
            var responseObj = await response.Content.ReadFromJsonAsync<LoginResponse>().ConfigureAwait(false);
            return responseObj;
        }
        catch (HttpRequestException httpRequestException)
        {
            _logger.LogError(httpRequestException, "HTTP request error while logging in.");
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unexpected error while logging in.");
            throw;
        }
    }
    
    /// <summary>
    /// Sends DELETE for the syncs of one unit and returns nothing on success. On a 401 it refreshes
    /// the tokens, calls itself with the new access token, and returns once that call completes.
    /// </summary>
    public async Task DeleteSyncs(string token, int unit)
    {
        _logger.LogInformation("Getting Syncs from API.");

        try
        {
            if (!string.IsNullOrWhiteSpace(token))
            {
                if (_httpClient.DefaultRequestHeaders.Contains("Authorization"))
                {
                    _httpClient.DefaultRequestHeaders.Remove("Authorization");
                }
                _httpClient.DefaultRequestHeaders.Add("Authorization", $"Bearer {token}");
            }

            // The unit goes into the query string. For example, unit 5 gives
            // local-app/syncs?unit=5.
            var response = await _httpClient.DeleteAsync($"local-app/syncs?unit={unit}").ConfigureAwait(false);

            // The 401 check runs before EnsureSuccessStatusCode, because that call would throw on
            // 401 and the refresh would never be reached.
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                var user = await _userRepo.GetUserByTokenAsync(token);


                if (user == null || string.IsNullOrWhiteSpace(user.RefreshToken))
                {
                    throw new Exception("Unable to get refresh token: no user");
                }

                var responseRefresh = await RefreshTokenAsync(user.RefreshToken);

                if (responseRefresh != null)
                {
                    user.Token = responseRefresh.AccessToken;
                    user.RefreshToken = responseRefresh.RefreshToken;
                    await _userRepo.SaveChangesAsync();
                    // The return after the retry keeps this call from reaching
                    // EnsureSuccessStatusCode with the original 401 response, which would throw
                    // even though the retry succeeded.
                    await DeleteSyncs(responseRefresh.AccessToken, unit);
                    return;
                }

                throw new Exception("Unable to get refresh token");
            }

            response.EnsureSuccessStatusCode();

        }
        catch (HttpRequestException httpRequestException)
        {
            _logger.LogError(httpRequestException, "HTTP request error while getting account.");
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unexpected error while getting account.");
            throw;
        }
    }

    /// <summary>
    /// Posts one game event and returns nothing on success. It uses the same refresh-and-retry flow
    /// as the other token-based methods, and the retry sends the same data object again.
    /// </summary>
    public async Task PostUserGames(string token, Common.GameEventToCloud data)
    {
        _logger.LogInformation("Posting User Games to API.");


        try
        {
            if (!string.IsNullOrWhiteSpace(token))
            {
                if (_httpClient.DefaultRequestHeaders.Contains("Authorization"))
                {
                    _httpClient.DefaultRequestHeaders.Remove("Authorization");
                }
                _httpClient.DefaultRequestHeaders.Add("Authorization", $"Bearer {token}");
            }
            // The single event is wrapped in a one-element list, so the body is a JSON array with
            // one item. JsonContent.Create uses the web defaults, so property names go out in
            // camelCase.
            var response = await _httpClient.PostAsync("local-app/user-games", JsonContent.Create<List<Common.GameEventToCloud>>(new List<Common.GameEventToCloud>() { data })).ConfigureAwait(false);
            var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            // The refresh branch is checked before EnsureSuccessStatusCode. Otherwise the 401
            // would throw and skip the refresh.
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                var user = await _userRepo.GetUserByTokenAsync(token);


                if (user == null || string.IsNullOrWhiteSpace(user.RefreshToken))
                {
                    throw new Exception("Unable to get refresh token: no user");
                }

                var responseRefresh = await RefreshTokenAsync(user.RefreshToken);

                if (responseRefresh != null)
                {
                    user.Token = responseRefresh.AccessToken;
                    user.RefreshToken = responseRefresh.RefreshToken;
                    await _userRepo.SaveChangesAsync();
                    // The retry builds new JsonContent from data, because the content object from
                    // the first attempt has already been sent with that request.
                    await PostUserGames(responseRefresh.AccessToken, data);
                    return;
                }

                throw new Exception("Unable to get refresh token");
            }

            response.EnsureSuccessStatusCode();

        }
        catch (HttpRequestException httpRequestException)
        {
            _logger.LogError(httpRequestException, "HTTP request error while posting game");
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unexpected error while posting game");
            throw;
        }
    }

    /// <summary>
    /// Follows the same flow as PostUserGames for a single exam result. The result is sent as a
    /// one-element JSON array to local-app/user-exams.
    /// </summary>
    public async Task PostUserExams(string token, UserExamFromLocalApp data)
    {
        _logger.LogInformation("Posting User Exams to API.");


        try
        {
            if (!string.IsNullOrWhiteSpace(token))
            {
                if (_httpClient.DefaultRequestHeaders.Contains("Authorization"))
                {
                    _httpClient.DefaultRequestHeaders.Remove("Authorization");
                }
                _httpClient.DefaultRequestHeaders.Add("Authorization", $"Bearer {token}");
            }
            var response = await _httpClient.PostAsync("local-app/user-exams", JsonContent.Create<List<UserExamFromLocalApp>>(new List<UserExamFromLocalApp>() { data })).ConfigureAwait(false);
            var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                var user = await _userRepo.GetUserByTokenAsync(token);


                if (user == null || string.IsNullOrWhiteSpace(user.RefreshToken))
                {
                    throw new Exception("Unable to get refresh token: no user");
                }

                var responseRefresh = await RefreshTokenAsync(user.RefreshToken);

                if (responseRefresh != null)
                {
                    user.Token = responseRefresh.AccessToken;
                    user.RefreshToken = responseRefresh.RefreshToken;
                    await _userRepo.SaveChangesAsync();
                    // The retry reposts the same exam object with the refreshed token. The return
                    // after it prevents the original 401 response from being checked again below.
                    await PostUserExams(responseRefresh.AccessToken, data);
                    return;
                }

                throw new Exception("Unable to get refresh token");
            }

            response.EnsureSuccessStatusCode();

        }
        catch (HttpRequestException httpRequestException)
        {
            _logger.LogError(httpRequestException, "HTTP request error while posting exam");
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unexpected error while posting exam");
            throw;
        }
    }

    /// <summary>
    /// Sends the completion state for a unit and user with no request body. All inputs go into the
    /// path and query string, and a null data throws a NullReferenceException that the general
    /// catch logs and rethrows.
    /// </summary>
    public async Task PostCompleted(string token, CompletedCommand data)
    {
        _logger.LogInformation("Posting Completed to API.");


        try
        {
            if (!string.IsNullOrWhiteSpace(token))
            {
                if (_httpClient.DefaultRequestHeaders.Contains("Authorization"))
                {
                    _httpClient.DefaultRequestHeaders.Remove("Authorization");
                }
                _httpClient.DefaultRequestHeaders.Add("Authorization", $"Bearer {token}");
            }
            // data.Unit and data.User become path segments, and data.Value is lower-cased after
            // ToString. For example, Unit 4, User 9 and a Value that prints as True give
            // local-app/completed/4/9?value=true.
            var response = await _httpClient.PostAsync($"local-app/completed/{data.Unit}/{data.User}?value={data.Value.ToString().ToLower()}", null).ConfigureAwait(false);
            var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                var user = await _userRepo.GetUserByTokenAsync(token);


                if (user == null || string.IsNullOrWhiteSpace(user.RefreshToken))
                {
                    throw new Exception("Unable to get refresh token: no user");
                }

                var responseRefresh = await RefreshTokenAsync(user.RefreshToken);

                if (responseRefresh != null)
                {
                    user.Token = responseRefresh.AccessToken;
                    user.RefreshToken = responseRefresh.RefreshToken;
                    await _userRepo.SaveChangesAsync();
                    // The retry sends the same data with the new access token and then returns.
                    // This skips the status check on the original 401 response.
                    await PostCompleted(responseRefresh.AccessToken, data);
                    return;
                }

                throw new Exception("Unable to get refresh token");
            }

            response.EnsureSuccessStatusCode();

        }
        catch (HttpRequestException httpRequestException)
        {
            _logger.LogError(httpRequestException, "HTTP request error while posting completed");
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unexpected error while posting completed");
            throw;
        }
    }

    /// <summary>
    /// Returns usage data for one course. The result is parsed with the same case-insensitive
    /// options and DateTimeConverter as the sync reads.
    /// </summary>
    public async Task<UsagesResponse> GetUsages(string token, int courseID)
    {
        _logger.LogInformation("Getting Usages from API.");


        try
        {
            if (!string.IsNullOrWhiteSpace(token))
            {
                if (_httpClient.DefaultRequestHeaders.Contains("Authorization"))
                {
                    _httpClient.DefaultRequestHeaders.Remove("Authorization");
                }
                _httpClient.DefaultRequestHeaders.Add("Authorization", $"Bearer {token}");
            }
            // The course id is the final path segment. For example, 12 gives local-app/usage/12.
            var response = await _httpClient.GetAsync($"local-app/usage/{courseID}").ConfigureAwait(false);

            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                var user = await _userRepo.GetUserByTokenAsync(token);


                if (user == null || string.IsNullOrWhiteSpace(user.RefreshToken))
                {
                    throw new Exception("Unable to get refresh token: no user");
                }

                var responseRefresh = await RefreshTokenAsync(user.RefreshToken);

                if (responseRefresh != null)
                {
                    user.Token = responseRefresh.AccessToken;
                    user.RefreshToken = responseRefresh.RefreshToken;
                    await _userRepo.SaveChangesAsync();
                    // The retry's result is returned directly, so callers get the usage data from
                    // the request made with the refreshed token.
                    return await GetUsages(responseRefresh.AccessToken, courseID);

                }

                throw new Exception("Unable to get refresh token");
            }

            response.EnsureSuccessStatusCode();
            var options = new System.Text.Json.JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true, // Set this to true if JSON properties have different casing
                Converters = { new DateTimeConverter() }
            };
            // A body of JSON null yields null. A shape that does not match UsagesResponse throws
            // JsonException, which the general catch logs and rethrows.
            var responseObj = await response.Content.ReadFromJsonAsync<UsagesResponse>(options).ConfigureAwait(false);
            return responseObj;
        }
        catch (HttpRequestException httpRequestException)
        {
            _logger.LogError(httpRequestException, "HTTP request error while getting account.");
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unexpected error while getting account.");
            throw;
        }
    }

    /// <summary>
    /// POST counterpart of DeleteSyncs. It uses the same path and unit query string, sends no body,
    /// and returns nothing on success.
    /// </summary>
    public async Task PostSyncs(string token, int unit)
    {
        _logger.LogInformation("Getting Syncs from API.");

        try
        {
            if (!string.IsNullOrWhiteSpace(token))
            {
                if (_httpClient.DefaultRequestHeaders.Contains("Authorization"))
                {
                    _httpClient.DefaultRequestHeaders.Remove("Authorization");
                }
                _httpClient.DefaultRequestHeaders.Add("Authorization", $"Bearer {token}");
            }

            // For example, unit 5 gives local-app/syncs?unit=5, with null as the content.
            var response = await _httpClient.PostAsync($"local-app/syncs?unit={unit}", null).ConfigureAwait(false);

            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                var user = await _userRepo.GetUserByTokenAsync(token);


                if (user == null || string.IsNullOrWhiteSpace(user.RefreshToken))
                {
                    throw new Exception("Unable to get refresh token: no user");
                }

                var responseRefresh = await RefreshTokenAsync(user.RefreshToken);

                if (responseRefresh != null)
                {
                    user.Token = responseRefresh.AccessToken;
                    user.RefreshToken = responseRefresh.RefreshToken;
                    await _userRepo.SaveChangesAsync();
                    // The retry posts again with the new access token, and the return skips the
                    // status check on the original 401 response.
                    await PostSyncs(responseRefresh.AccessToken, unit);
                    return;
                }

                throw new Exception("Unable to get refresh token");
            }

            response.EnsureSuccessStatusCode();
        }
        catch (HttpRequestException httpRequestException)
        {
            _logger.LogError(httpRequestException, "HTTP request error while getting account.");
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unexpected error while getting account.");
            throw;
        }
    }

    /// <summary>
    /// The token is optional. With none, the request uses whatever header an earlier call left on
    /// the client, and on a 401 the repository is asked for the user with that null token.
    /// </summary>
    public async Task<AccountResponse> GetAccountAsync(string? token = null)
    {
        _logger.LogInformation("Getting account from API.");

        try
        {

            if (!string.IsNullOrWhiteSpace(token))
            {
                if (_httpClient.DefaultRequestHeaders.Contains("Authorization"))
                {
                    _httpClient.DefaultRequestHeaders.Remove("Authorization");
                }
                _httpClient.DefaultRequestHeaders.Add("Authorization", $"Bearer {token}");
            }
            // Called with no parameters. The account returned is decided only by the Authorization
            // header the request carries.
            var response = await _httpClient.GetAsync("local-app/identity").ConfigureAwait(false);

            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                var user = await _userRepo.GetUserByTokenAsync(token);


                if (user == null || string.IsNullOrWhiteSpace(user.RefreshToken))
                {
                    throw new Exception("Unable to get refresh token: no user");
                }

                var responseRefresh = await RefreshTokenAsync(user.RefreshToken);

                if (responseRefresh != null)
                {
                    user.Token = responseRefresh.AccessToken;
                    user.RefreshToken = responseRefresh.RefreshToken;
                    await _userRepo.SaveChangesAsync();
                    return await GetAccountAsync(responseRefresh.AccessToken);
                }

                throw new Exception("Unable to get refresh token");
            }

            // The body is buffered, so reading it as a string before the status check leaves it
            // available for the JSON read below.
            var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            response.EnsureSuccessStatusCode();
            // This read uses CustomJsonConverter where the other reads use DateTimeConverter.
            // Case-insensitive matching is turned on because explicit options replace the web
            // defaults.
            var options = new System.Text.Json.JsonSerializerOptions
            {
                Converters = { new CustomJsonConverter() },
                PropertyNameCaseInsensitive = true // Set this to true if JSON properties have different casing
            };
            var responseObj = await response.Content.ReadFromJsonAsync<AccountResponse>(options).ConfigureAwait(false);
            return responseObj;
        }
        catch (HttpRequestException httpRequestException)
        {
            _logger.LogError(httpRequestException, "HTTP request error while getting account.");
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unexpected error while getting account.");
            throw;
        }
    }


    /// <summary>
    /// Returns date data for the given course ids. It uses the same refresh-and-retry flow as the
    /// other token-based methods, and the retry receives the same ids array.
    /// </summary>
    public async Task<List<CourseDatesResponse>> GetCourseDatesAsync(string token, int[] ids)
    {
        _logger.LogInformation("Getting course dates from API.");

        try
        {
            if (!string.IsNullOrWhiteSpace(token))
            {
                if (_httpClient.DefaultRequestHeaders.Contains("Authorization"))
                {
                    _httpClient.DefaultRequestHeaders.Remove("Authorization");
                }
                _httpClient.DefaultRequestHeaders.Add("Authorization", $"Bearer {token}");
            }
            // The ids are joined with commas. For example, [3, 7, 12] gives
            // local-app/courses/dates?ids=3,7,12. An empty array gives ids= with no values, and a
            // null array makes string.Join throw ArgumentNullException, which the general catch
            // logs and rethrows.
            var response = await _httpClient.GetAsync($"local-app/courses/dates?ids={string.Join(",", ids)}").ConfigureAwait(false);

            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                var user = await _userRepo.GetUserByTokenAsync(token);


                if (user == null || string.IsNullOrWhiteSpace(user.RefreshToken))
                {
                    throw new Exception("Unable to get refresh token: no user");
                }

                var responseRefresh = await RefreshTokenAsync(user.RefreshToken);

                if (responseRefresh != null)
                {
                    user.Token = responseRefresh.AccessToken;
                    user.RefreshToken = responseRefresh.RefreshToken;
                    await _userRepo.SaveChangesAsync();
                    // The retry's list is returned as is, so the caller gets the data from the
                    // request made with the refreshed access token.
                    return await GetCourseDatesAsync(responseRefresh.AccessToken, ids);
                }

                throw new Exception("Unable to get refresh token");
            }

            response.EnsureSuccessStatusCode();
            var options = new System.Text.Json.JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true, // Set this to true if JSON properties have different casing
                Converters = { new DateTimeConverter() }
            };
            var responseObj = await response.Content.ReadFromJsonAsync<List<CourseDatesResponse>>(options).ConfigureAwait(false);
            return responseObj;
        }
        catch (HttpRequestException httpRequestException)
        {
            _logger.LogError(httpRequestException, "HTTP request error while getting account.");
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unexpected error while getting account.");
            throw;
        }
    }

    /// <summary>
    /// Fetches the sync data at local-app/syncs with no parameters. The result depends only on the
    /// token carried in the header.
    /// </summary>
    public async Task<SyncResponse> GetSyncsAsync(string token)
    {
        _logger.LogInformation("Getting Syncs from API.");

        try
        {
            if (!string.IsNullOrWhiteSpace(token))
            {
                if (_httpClient.DefaultRequestHeaders.Contains("Authorization"))
                {
                    _httpClient.DefaultRequestHeaders.Remove("Authorization");
                }
                _httpClient.DefaultRequestHeaders.Add("Authorization", $"Bearer {token}");
            }
            // With a blank token, this request carries the header left by the last call that set
            // one.
            var response = await _httpClient.GetAsync("local-app/syncs").ConfigureAwait(false);

            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                var user = await _userRepo.GetUserByTokenAsync(token);

                if (user == null || string.IsNullOrWhiteSpace(user.RefreshToken))
                {
                    throw new Exception("Unable to get refresh token: no user");
                }

                var responseRefresh = await RefreshTokenAsync(user.RefreshToken);

                if (responseRefresh != null)
                {
                    user.Token = responseRefresh.AccessToken;
                    user.RefreshToken = responseRefresh.RefreshToken;
                    await _userRepo.SaveChangesAsync();
                    // The refreshed access token is passed to the retry, which replaces the header
                    // before sending the same GET.
                    return await GetSyncsAsync(responseRefresh.AccessToken);
                }

                throw new Exception("Unable to get refresh token");
            }

            response.EnsureSuccessStatusCode();
            var options = new System.Text.Json.JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true, // Set this to true if JSON properties have different casing
                Converters = { new DateTimeConverter() }
            };
            var responseObj = await response.Content.ReadFromJsonAsync<SyncResponse>(options).ConfigureAwait(false);
            return responseObj;
        }
        catch (HttpRequestException httpRequestException)
        {
            _logger.LogError(httpRequestException, "HTTP request error while getting account.");
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unexpected error while getting account.");
            throw;
        }
    }

    /// <summary>
    /// Returns course data for the given ids. Its query string is built the same way as in
    /// GetCourseDatesAsync, and it follows the same refresh-and-retry flow.
    /// </summary>
    public async Task<List<CoursesResponse>> GetCoursesAsync(string token, int[] ids)
    {
        _logger.LogInformation("Getting courses from API.");

        try
        {
            if (!string.IsNullOrWhiteSpace(token))
            {
                if (_httpClient.DefaultRequestHeaders.Contains("Authorization"))
                {
                    _httpClient.DefaultRequestHeaders.Remove("Authorization");
                }
                _httpClient.DefaultRequestHeaders.Add("Authorization", $"Bearer {token}");
            }

            // For example, ids [1, 2] give local-app/courses?ids=1,2. The ids array is passed
            // unchanged to the retry after a refresh.
            var response = await _httpClient.GetAsync($"local-app/courses?ids={string.Join(",", ids)}").ConfigureAwait(false);

            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                var user = await _userRepo.GetUserByTokenAsync(token);


                if (user == null || string.IsNullOrWhiteSpace(user.RefreshToken))
                {
                    throw new Exception("Unable to get refresh token: no user");
                }

                var responseRefresh = await RefreshTokenAsync(user.RefreshToken);

                if (responseRefresh != null)
                {
                    user.Token = responseRefresh.AccessToken;
                    user.RefreshToken = responseRefresh.RefreshToken;
                    await _userRepo.SaveChangesAsync();
                    return await GetCoursesAsync(responseRefresh.AccessToken, ids);
                }

                throw new Exception("Unable to get refresh token");
            }

            response.EnsureSuccessStatusCode();
            var options = new System.Text.Json.JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true, // Set this to true if JSON properties have different casing
                Converters = { new DateTimeConverter() }
            };
            // The content was buffered when the response arrived, so reading it as a string first
            // leaves the same bytes for ReadFromJsonAsync to parse on the next line.
            string responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            // Returns null for a JSON null body. A body that is not an array matching
            // CoursesResponse throws JsonException, which the general catch logs and rethrows.
            var responseObj = await response.Content.ReadFromJsonAsync<List<CoursesResponse>>(options).ConfigureAwait(false);
            return responseObj;
        }
        catch (HttpRequestException httpRequestException)
        {
            _logger.LogError(httpRequestException, "HTTP request error while getting account.");
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unexpected error while getting account.");
            throw;
        }
    }



}
