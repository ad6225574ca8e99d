/*
 * Binds the course page to its view model and keeps the web view's height tied to its width. A
 * one-second timer reports media playback progress as a percentage to the view model. Resizing,
 * arriving at the page and web view navigation all re-run the height calculation.
 */
using CommunityToolkit.Maui.Views;
using MauiClient.Repositories;
using MauiClient.ViewModels;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using System.Timers;
using Timer = System.Timers.Timer;

namespace MauiClient.Views;

public partial class CourseView : BasePage
{
	public CourseView(CourseViewModel viewModel, DataRepository repo) : base(repo)
	{
		InitializeComponent();
		BindingContext = viewModel;
		FlowDirection = FlowDirection.RightToLeft;
		SizeChanged += OnSizeChanged;
		Dispatcher.Dispatch(() =>
		{
			Timer timer = new Timer(1000);
			timer.Elapsed += (s, e) =>
			{
				// Requiring positive duration and position avoids dividing by zero.
				if (MediaPlayer.Duration > TimeSpan.Zero && MediaPlayer.Position > TimeSpan.Zero)
				{
					MainThread.BeginInvokeOnMainThread(() =>
					{
						// For example, a position of 30s in a 120s clip gives 25.
						viewModel.PercentViewed = (MediaPlayer.Position.TotalSeconds / MediaPlayer.Duration.TotalSeconds) * 100;
					});
				}
			};
			timer.Start();
		});
	}

	private void OnSizeChanged(object sender, EventArgs e)
	{
		if (MainWebView.IsVisible)
		{
			// For example, a width of 500 gives a height of 312; a hidden view collapses to zero
			// height.
			MainWebView.HeightRequest = MainWebView.Width * 0.624;
		}
		else
		{
			MainWebView.HeightRequest = 0;
		}
	}

	protected override void OnNavigatedTo(NavigatedToEventArgs args)
	{
		base.OnNavigatedTo(args);
		((CourseViewModel)BindingContext).Initialize();
		// Sizes again on each arrival at the page, not only on resize.
		OnSizeChanged(null, EventArgs.Empty);
	}

	private async void OnWebViewNavigated(object sender, WebNavigatedEventArgs e)
	{
		OnSizeChanged(sender, EventArgs.Empty);
	}

	private void OnWebViewNavigating(object sender, WebNavigatingEventArgs e)
	{
		OnSizeChanged(sender, EventArgs.Empty);
	}
}
