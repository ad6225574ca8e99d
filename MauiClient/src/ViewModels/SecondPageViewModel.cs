/*
 * Backs the page listing the signed-in account's users. Users is read through Repo.Account, so a
 * repository change to Users or Account is raised again as a Users change to refresh bindings.
 * Choosing a user records it as the account's selected user before navigating to the course list.
 * Logout clears the selection and the account before deleting the stored account.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Milavo.Offline.Shared.Communication.DTO;
using MauiClient.Repositories;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;

namespace MauiClient.ViewModels;
#pragma warning disable MVVMTK0045 // Using [ObservableProperty] on fields is not AOT compatible for WinRT
public partial class SecondPageViewModel : ViewModelBase<SecondPageViewModel>
{
    [ObservableProperty]
    private DataRepository _repo;

    public SecondPageViewModel(ILogger<SecondPageViewModel> logger, DataRepository repo)
    {
        Repo = repo ?? throw new ArgumentNullException(nameof(repo));
        Repo.PropertyChanged += (s, e) =>
        {
            if (e.PropertyName == nameof(Repo.Users) || e.PropertyName == nameof(Repo.Account))
            {
                OnPropertyChanged(nameof(Users));
            }
        };
    }

    public ObservableCollection<UserDTO>? Users => Repo.Account?.Users;

    [RelayCommand]
    private async Task Logout()
    {
        if (Repo.Account != null) Repo.Account.SelectedUser = null;
        Repo.Account = null;

        await Repo.DeleteAccount();
        await Shell.Current.GoToAsync("//Login");
    }

    [RelayCommand]
    private async Task NavigateToCourseList(UserDTO user)
    {
        if (Repo.Account != null) Repo.Account.SelectedUser = user;
        await Shell.Current.GoToAsync($"//CourseList?ref={Guid.NewGuid()}");
    }

    public async Task OnAppearing()
    {
        OnPropertyChanged(nameof(Users));
        OnPropertyChanged(nameof(Repo.Account));
        OnPropertyChanged(nameof(Users));

        // With exactly one user the list is skipped and that user's course list opens directly.
        if (Repo.Account != null && Repo.Account.Users != null && Repo.Account.Users.Count == 1)
        {
            await NavigateToCourseList(Repo.Account.Users.FirstOrDefault());
        }
    }
}
#pragma warning restore MVVMTK0045
