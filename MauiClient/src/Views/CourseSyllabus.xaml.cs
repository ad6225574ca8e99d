/*
 * Binds the page to the injected CourseSyllabusViewModel and calls its Initialize every time the
 * page is navigated to.
 */
using MauiClient.ViewModels;

namespace MauiClient.Views;

public partial class CourseSyllabus : ContentPage
{
    public CourseSyllabus(CourseSyllabusViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }

    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
        ((CourseSyllabusViewModel)BindingContext).Initialize();
    }
}
