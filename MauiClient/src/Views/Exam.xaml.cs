/*
 * Binds the page to the injected ExamViewModel and calls InitializeExam on it each time the page
 * is navigated to.
 */
using MauiClient.ViewModels;

namespace MauiClient.Views;

public partial class Exam : ContentPage
{
    public Exam(ExamViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }

    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
        ((ExamViewModel)BindingContext).InitializeExam();
    }
}
