using System.Text.Json;
using Microsoft.Extensions.Hosting;
using Milavo.Offline.Services.CloudClient;
using Milavo.Offline.Services.CloudClient.Models;
using Milavo.Offline.Services.Common.Repositories;
using Milavo.Offline.Services.SignalR;
using Milavo.Offline.Shared.Communication;
using Milavo.Offline.Shared.Communication.DTO.Exams;
using Microsoft.Extensions.DependencyInjection;

namespace Milavo.Offline.Services.Background;

/// <summary>
/// Sends queued exam results to the cloud one file at a time, deleting each file only after the
/// post returns.
/// </summary>
public class ExamQService : BackgroundService
{
    private readonly NotificationService _notificationService;
    readonly IServiceScopeFactory _scopeFactory;
    private readonly HttpClient _httpClient;
    // The queued files taken in the current round.
    private readonly HashSet<string> _triedFiles = new();

    public ExamQService(NotificationService notificationService, IServiceScopeFactory scopeFactory)
    {
        _httpClient = new HttpClient();
        _scopeFactory = scopeFactory ?? throw new ArgumentNullException(nameof(scopeFactory));
        _notificationService = notificationService ?? throw new ArgumentNullException(nameof(notificationService));
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        var path = FileTools.GetQueueFolder("exams");
        Directory.CreateDirectory(path);
        while (!stoppingToken.IsCancellationRequested)
        {
            // Each pass has its own scope, so the repositories and API client resolved here read
            // the users' current tokens, also after another worker has refreshed them.
            using var scope = _scopeFactory.CreateScope();
            var apiService = scope.ServiceProvider.GetRequiredService<IAPIService>();
            var accountRepository = scope.ServiceProvider.GetRequiredService<IAccountRepository>();
            var userRepository = scope.ServiceProvider.GetRequiredService<IUserRepository>();
            try
            {
                // A round takes each queued file once, so a file that keeps failing doesn't hold back
                // the others; once all have been tried, the next round tries them again.
                var files = Directory.GetFiles(path, "*.json", SearchOption.TopDirectoryOnly);
                if (_triedFiles.IsSupersetOf(files))
                {
                    _triedFiles.Clear();
                }

                // Takes the newest file not yet tried in this round, by creation time, so under a
                // backlog recent exams are sent before older ones.
                var filePath = files
                    .Where(f => !_triedFiles.Contains(f))
                    .OrderByDescending(f => new FileInfo(f).CreationTime)
                    .FirstOrDefault();

                // An empty folder is handled like a failure: the throw leads to the ten-second
                // wait before the folder is scanned again.
                if (filePath == null)
                {
                    throw new Exception("No files found");
                }
                _triedFiles.Add(filePath);
                
                var fileContent = await File.ReadAllTextAsync(filePath, stoppingToken);
                var options = new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                };

                var data = JsonSerializer.Deserialize<UserExamFromLocalApp>(fileContent, options);
                if (data == null)
                {
                    throw new Exception("Failed to deserialize UserExamFromLocalApp " + filePath);
                }

                var user = await userRepository.GetUserAsync(data.UserUid);
                if(user == null)
                {
                    throw new Exception($"Failed to get user {data.UserUid}");
                }

                var account = await accountRepository.GetAccountAsync(user.AccountId);
                if(account == null)
                {
                    throw new Exception($"Failed to get account {user.AccountId}");
                }

                // Posts are made with the token of the account's first Parent user, its main user, not
                // the user who took the exam.
                var mainUser = account.Users.FirstOrDefault(u => u.Type == Common.Entities.UserType.Parent);
                if (mainUser == null)
                {
                    throw new Exception("Failed to get main user for account " + account.Name);
                }

                await apiService.PostUserExams(mainUser.Token, data);

                // Deleting only after a successful post means a failed post leaves the file in
                // place, so it is tried again on a later pass.
                File.Delete(filePath);
                await Task.Delay(TimeSpan.FromSeconds(1), stoppingToken);
            }
            catch
            {
                await Task.Delay(TimeSpan.FromSeconds(10), stoppingToken);
            }
        }
    }
}
