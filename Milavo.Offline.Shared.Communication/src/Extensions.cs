/*
 * Registers the communication services in a dependency-injection container, with one shared client
 * and token store, and returns the same collection for chaining.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Milavo.Offline.Shared.Communication;

public static class Extensions
{
    public static IServiceCollection AddCommunication(this IServiceCollection services)
    {
        services.AddSingleton<IClient, Client>();
        services.AddDataProtection();
        services.AddSingleton<ITokenStorageService, TokenStorageService>();
        return services;
    }
}
