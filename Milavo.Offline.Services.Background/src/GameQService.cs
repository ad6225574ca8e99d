using Milavo.Offline.Services.CloudClient;
using Milavo.Offline.Services.Common;
using Milavo.Offline.Services.Common.Entities;
using Milavo.Offline.Services.Common.Repositories;
using Milavo.Offline.Services.SignalR;
using Milavo.Offline.Shared.Communication;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Milavo.Offline.Services.Background
{
    /// <summary>
    /// Forwards queued game results, one file per pass, to the cloud using the token of the owning
    /// account's main user rather than the user who played.
    /// </summary>
    public class GameQService : BackgroundService
    {
        private readonly HttpClient _httpClient;
        private readonly NotificationService _notificationService;
        private readonly IServiceScopeFactory _scopeFactory;
        // The queued files taken in the current round.
        private readonly HashSet<string> _triedFiles = new();

        public GameQService(
            NotificationService notificationService,
            IServiceScopeFactory scopeFactory
        )
        {
            _httpClient = new HttpClient();
            _scopeFactory = scopeFactory ?? throw new ArgumentNullException(nameof(scopeFactory));
            _notificationService =
                notificationService
                ?? throw new ArgumentNullException(nameof(notificationService));
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            string fileQPath = FileTools.GetQueueFolder("games");
            Directory.CreateDirectory(fileQPath);

            while (!stoppingToken.IsCancellationRequested)
            {
                // Each pass has its own scope, so the repositories and API service resolved here
                // read the users' current tokens, also after another worker has refreshed them.
                using var scope = _scopeFactory.CreateScope();
                var apiService = scope.ServiceProvider.GetRequiredService<IAPIService>();
                var accountRepository = scope.ServiceProvider.GetRequiredService<IAccountRepository>();
                var userRepository = scope.ServiceProvider.GetRequiredService<IUserRepository>();

                try
                {
                    // Only the newest file not yet tried in this round is sent each pass; with several
                    // queued, a newer arrival is sent before older ones. Once all have been tried, the
                    // next round tries them again.
                    var files = Directory.GetFiles(fileQPath, "*.json", SearchOption.TopDirectoryOnly);
                    if (_triedFiles.IsSupersetOf(files))
                    {
                        _triedFiles.Clear();
                    }
                    var latestFile = files.Where(f => !_triedFiles.Contains(f)).OrderByDescending(f => new FileInfo(f).CreationTime).FirstOrDefault();
                    if (latestFile == null)
                    {
                        // An empty queue goes through the catch, so idle polling happens every 10
                        // seconds.
                        throw new Exception("No files found");
                    }
                    _triedFiles.Add(latestFile);

                    // A file that cannot be read, parsed or matched to a user, account and main
                    // user is never deleted, so it is tried again in each round, after the files
                    // behind it.
                    var fileContent = await File.ReadAllTextAsync(latestFile, stoppingToken);
                    var data = JsonSerializer.Deserialize<GameEventToCloud>(fileContent, new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    });
                    if (data == null)
                    {
                        throw new Exception("Failed to deserialize GameEventToCloud " + latestFile);
                    }

                    var user = await userRepository.GetUserAsync(data.userUid);
                    if (user == null)
                    {
                        throw new Exception($"Failed to get user {data.userUid}");
                    }

                    var account = await accountRepository.GetAccountAsync(user.AccountId);
                    if (account == null)
                    {
                        throw new Exception($"Failed to get account {user.AccountId}");
                    }

                    var mainUser = account.Users.FirstOrDefault(u => u.Type == UserType.Parent);
                    if (mainUser == null)
                    {
                        throw new Exception("Failed to get main user for account " + account.Name);
                    }

                    await apiService.PostUserGames(mainUser.Token, data);
                    // The file is deleted only after the post returns; if the post throws, the
                    // file stays queued and is sent again.
                    File.Delete(latestFile);
                    // With files waiting, one is sent about every second.
                    await Task.Delay(TimeSpan.FromSeconds(1), stoppingToken);
                }
                catch (Exception ex)
                {
                    await Task.Delay(TimeSpan.FromSeconds(10), stoppingToken);
                }
            }
        }
    }
}
