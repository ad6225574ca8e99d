/*
 * Every 30 seconds, sends one HTTP GET to a configured URL and passes whether it succeeded to the
 * notification service as the online status, until the host stops.
 */
using Milavo.Offline.Services.SignalR;
using Milavo.Offline.Services.SignalR.Hubs;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using System.Text.Json;

namespace Milavo.Offline.Services.Background
{
    public class OnlineStatusService : BackgroundService
    {
        private readonly HttpClient _httpClient;
        private readonly NotificationService _notificationService;
        private readonly string _onlineCheckUrl;

        public OnlineStatusService(
            NotificationService notificationService,
            IConfiguration configuration
        )
        {
            _httpClient = new HttpClient();
            // If the OnlineCheckUrl key is missing, a built-in address is used, so a check always
            // has a target.
            _onlineCheckUrl = configuration["OnlineCheckUrl"] ?? "https://8.8.8.8";
            _notificationService = notificationService ?? throw new ArgumentNullException(nameof(notificationService));
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                var isConnected = await IsConnectedToInternet();
                // The status is sent on every pass, not only when it changes.
                await _notificationService.OnlineStatus(isConnected);
                await Task.Delay(TimeSpan.FromSeconds(30), stoppingToken);
            }
        }

        private async Task<bool> IsConnectedToInternet()
        {
            try
            {
                var response = await _httpClient.GetAsync(_onlineCheckUrl);
                // A non-success status code counts as offline, even though a server answered.
                return response.IsSuccessStatusCode;
            }
            catch
            {
                // DNS failures, refused connections and timeouts all report offline instead of
                // ending the loop.
                return false;
            }
        }
    }
}
