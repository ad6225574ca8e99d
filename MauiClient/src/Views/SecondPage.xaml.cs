using MauiClient.ViewModels;
#if ANDROID
using Android.Webkit;
#endif

namespace MauiClient.Views;

public partial class SecondPage : BasePage
{
    public SecondPage(SecondPageViewModel viewModel, Repositories.DataRepository repo) : base(repo)
    {
        InitializeComponent();
        this.BindingContext = viewModel;
        this.FlowDirection = FlowDirection.RightToLeft;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        ((SecondPageViewModel)BindingContext).OnAppearing();
    }

}
