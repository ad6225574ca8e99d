/*
 * Binds the page to the CourseListViewModel it is constructed with.
 */
using MauiClient.ViewModels;

namespace MauiClient.Views;

public partial class CourseListPage : ContentPage
{
    public CourseListPage(CourseListViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }
}
