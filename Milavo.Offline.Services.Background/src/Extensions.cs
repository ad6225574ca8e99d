/*
 * Registers the background workers with the host: the AutoMapper profiles and seven hosted
 * services, which the host starts and runs alongside one another.
 */
using Milavo.Offline.Services.Background;
using Milavo.Offline.Services.Common.Repositories;
using Milavo.Offline.Services.CloudClient;
using Microsoft.Extensions.DependencyInjection;

namespace Milavo.Offline.Services.Background;

public static class Extensions
{
    public static void AddBackgroundServices(
        this IServiceCollection services)
    {
        // Scans the assembly that holds MapperProfile, so other profiles in it are picked up too.
        services.AddAutoMapper(typeof(MapperProfile));
        services.AddHostedService<AccountSyncService>();
        services.AddHostedService<UsageSyncService>();
        services.AddHostedService<FileSyncBackgroundService>();
        services.AddHostedService<OnlineStatusService>();
        services.AddHostedService<GameQService>();
        services.AddHostedService<ExamQService>();
        services.AddHostedService<CompletedQService>();
    }
}
