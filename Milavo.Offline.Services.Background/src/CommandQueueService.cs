/*
 * Runs as a hosted background loop that, until the host's stopping token is cancelled, opens a new
 * dependency-injection scope on each pass, resolves the account and course repositories, the API
 * client and the mapper from it, then waits five seconds. The scoped services are resolved per
 * pass and not taken through the constructor, because a hosted service lives as a singleton and
 * cannot hold scoped dependencies directly.
 */
using Milavo.Offline.Services.CloudClient;
using Milavo.Offline.Services.Common.Repositories;
using Milavo.Offline.Services.SignalR;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Microsoft.Extensions.DependencyInjection;

namespace Milavo.Offline.Services.Background
{
    public class CommandQueueService : BackgroundService
    {
        private readonly ILogger<AccountSyncService> _logger;
        private readonly IServiceScopeFactory _scopeFactory;
        private readonly NotificationService _notificationService;

        public CommandQueueService(ILogger<AccountSyncService> logger, 
            IServiceScopeFactory scopeFactory,
            NotificationService notificationService)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _scopeFactory = scopeFactory ?? throw new ArgumentNullException(nameof(scopeFactory));
            _notificationService = notificationService ?? throw new ArgumentNullException(nameof(notificationService));
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            _logger.LogInformation("AccountSyncService is starting.");

            while (!stoppingToken.IsCancellationRequested)
            {
                // Disposing the scope at the end of each pass releases every service resolved in
                // it.
                using (var scope = _scopeFactory.CreateScope())
                {
                    var accountRepository = scope.ServiceProvider.GetRequiredService<IAccountRepository>();
                    var coursesRepository = scope.ServiceProvider.GetRequiredService<ICourseRepository>();
                    var apiService = scope.ServiceProvider.GetRequiredService<IAPIService>();
                    var mapper = scope.ServiceProvider.GetRequiredService<IMapper>();

                    try
                    {
                        // Cancelling stoppingToken makes this delay throw; the catch logs that as
                        // an error, and the while condition then ends the loop.
                        await Task.Delay(TimeSpan.FromSeconds(5), stoppingToken);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "An error occurred while doing background work.");
                    }
                }
            }

            _logger.LogInformation("AccountSyncService is stopping.");
        }
    }
}
