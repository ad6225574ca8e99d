using Milavo.Offline.Shared.Communication;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Milavo.Offline.Services.CloudClient;

public static class Extensions
{
    /// <summary>
    /// Registers APIService as a typed HttpClient, so every call shares the base address and the
    /// app, tenant and version headers set here.
    /// </summary>
    public static void AddCloudClient(this IServiceCollection services)
    {
        services.AddHttpClient<IAPIService, APIService>((provider, client) =>
        {
            // BaseAddress is read once, when the client is configured, so routes in APIService are
            // relative to the CloudApiHost setting, else the tenant API host.
            client.BaseAddress = new Uri(provider.GetService<IConfiguration>()?["CloudApiHost"] ?? TenantTools.TenantAPIHost);
            client.DefaultRequestHeaders.Add("app", "local");
            client.DefaultRequestHeaders.Add("tenant", TenantTools.TenantID.ToString());
            client.DefaultRequestHeaders.Add("version", "3.0.4");
        });
    }
}
