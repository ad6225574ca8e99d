/*
 * Drives the sign-in screen. On construction it tries to restore an account and skip straight to
 * the second page. The Login command checks credentials through the shared repository and stores
 * the account uid. CheckUpdate compares a remote version file against the installed app version.
 * Repo.Loading is set for the length of each load and cleared in finally blocks, so a failed call
 * does not leave the loading state on.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Milavo.Offline.Shared.Communication;
using MauiClient.Repositories;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace MauiClient.ViewModels;

#pragma warning disable MVVMTK0045
public partial class LoginViewModel : ViewModelBase<LoginViewModel>
{
    private readonly ITokenStorageService _tokenStorage;
    private readonly ILogger<LoginViewModel> _logger;

    [ObservableProperty]
    private string username = string.Empty;

    [ObservableProperty]
    private string password = string.Empty;

    [ObservableProperty]
    private bool isLoading = false;

    [ObservableProperty]
    private DataRepository _repo;

    public LoginViewModel(ILogger<LoginViewModel> logger, DataRepository repo, ITokenStorageService tokenStorage)
    {
        Repo = repo ?? throw new ArgumentNullException(nameof(repo));
        _tokenStorage = tokenStorage ?? throw new ArgumentNullException(nameof(tokenStorage));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        
        // LoadData is async void, so the constructor returns as soon as it first awaits, and the
        // restore finishes later.
        LoadDataCommand.Execute(null);
    }

    [RelayCommand]
    private async void LoadData()
    {
        try
        {
            Repo.Loading = true;
            // A non-null account skips the login form; null leaves the user on this page.
            var account = await Repo.LoadAccount();
            if (account != null)
            {
                await Shell.Current.GoToAsync("//SecondPage");
            }
        }
        finally
        {
            Repo.Loading = false;
        }
    }

    internal async Task CheckUpdate()
    {
        HttpClient httpClient = new HttpClient();
        // The one-second timeout keeps the check short; a timeout throws and lands in the catch
        // below.
        httpClient.Timeout = TimeSpan.FromSeconds(1);
        try
        {
            Version cloudVersion = new Version();
            string urlDownload = "";

            // Any HTTP or parse failure lands in the catch below and the app carries on.
            var response = await httpClient.GetStringAsync($"https://updates.example/local-app/{TenantTools.TenantID}.txt");

            if (!string.IsNullOrEmpty(response))
            {
                // The version should be on the first non-empty line and the download address on
                // the second. Lines are split on the platform newline, so a file with other line
                // endings may yield fewer than two parts, leaving cloudVersion at its default.
                var parts = response.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

                if (parts.Length >= 2)
                {
                    cloudVersion = Version.Parse(parts[0].Trim());
                    urlDownload = parts[1].Trim();
                }

            }

            // new Version() is 0.0, below any installed version, so a missing, empty or short file
            // never triggers the prompt.
            if (cloudVersion > AppInfo.Version)
            {
                string message = "לחצו על הכפתור להורדת הגרסה החדשה";
                await Application.Current.MainPage.DisplayAlert("התחדשנו...", message, "המשך", FlowDirection.RightToLeft);
                await Browser.OpenAsync(urlDownload, BrowserLaunchMode.External);
                // The process ends once the download page has opened, so the current version is
                // not used further.
                Environment.Exit(0);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to load remote version file");
        }
    }

    [RelayCommand]
    private async Task Login()
    {
        try
        {
            Repo.Loading = true;
            
            // On a QA tenant only usernames with the QA_ prefix may sign in; the prefix is
            // stripped from what is sent, not from the field, e.g. "QA_dana" is sent as "dana".
            var username = this.Username;
            if (TenantTools.IsQA)
            {
                if (!username.StartsWith("QA_"))
                {
                    await Application.Current.MainPage.DisplayAlert("התחברות", "לא ניתן להתחבר למערכת QA", "המשך", FlowDirection.RightToLeft);
                    return;
                }
                else
                    username = username.Substring(3, username.Length - 3);
            }
            var acc = await Repo.LoadAccount(username, Password);
            if (acc != null)
            {
                // The account is stored before navigating; if it can't be, the login still holds
                // and only the next start asks for it again.
                try
                {
                    await _tokenStorage.SaveTokenAsync(acc.Uid);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to store the account");
                }
                await Shell.Current.GoToAsync("//SecondPage");
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert("התחברות", "בעיה בפרטי הכניסה", "המשך", FlowDirection.RightToLeft);
            }
        }
        finally
        {
            Repo.Loading = false;
        }
    }

    [RelayCommand]
    private async Task SignUp()
    {
        await Browser.OpenAsync("https://signup.example/");
    }
}
#pragma warning restore MVVMTK0045
