using System.Net.Http.Json;
using System.Text.Json;

namespace Milavo.Offline.Shared.Utilities;

public static class HttpResponseMessageExtensions
{
    /// <summary>
    /// Reads the body as JSON; without options the web defaults (camelCase, case-insensitive) apply.
    /// </summary>
    public static async Task<T?> GetObjectAsync<T>(this HttpResponseMessage response, JsonSerializerOptions? options = null)
    {
        return await response.Content.ReadFromJsonAsync<T>(options ?? new JsonSerializerOptions(JsonSerializerDefaults.Web));
    }
}
