/*
 * Binds the page to the injected LoginViewModel and awaits its CheckUpdate each time the page
 * appears.
 */
using MauiClient.ViewModels;

namespace MauiClient.Views;

public partial class LoginPage : ContentPage
{
    public LoginPage(LoginViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await ((LoginViewModel)BindingContext).CheckUpdate();
    }
}
