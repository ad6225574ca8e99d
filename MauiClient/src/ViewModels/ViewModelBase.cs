/*
 * Common base giving each view model property change notification through ObservableObject.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using MauiClient.Repositories;

namespace MauiClient.ViewModels;

public class ViewModelBase<T> : ObservableObject
{
    public ViewModelBase()
    {
    }
}
