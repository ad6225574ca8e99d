/*
 * A content view that loads its markup and lays out its content right to left.
 */
using MauiClient.Repositories;
using MauiClient.ViewModels;
using Microsoft.Extensions.Logging;
using System.Runtime.CompilerServices;

namespace MauiClient.Views;
public partial class UserView : ContentView
{
    public UserView()
    {
        InitializeComponent();
        this.FlowDirection = FlowDirection.RightToLeft;
    }
}
