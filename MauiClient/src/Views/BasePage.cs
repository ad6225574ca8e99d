using MauiClient.Repositories;

namespace MauiClient.Views;

/// <summary>
/// The base of the pages that show the station's state: above the page's own content, a bar with
/// the repository's online state, in its colour, and the file sync's latest message.
/// </summary>
public class BasePage : ContentPage
{
    public BasePage(DataRepository repo)
    {
        ControlTemplate = new ControlTemplate(() =>
        {
            var online = new Label { Padding = 6 };
            online.SetBinding(Label.TextProperty, new Binding(nameof(DataRepository.OnlineColorString), source: repo));
            online.SetBinding(BackgroundColorProperty, new Binding(nameof(DataRepository.OnlineColor), source: repo));
            var syncStatus = new Label { Padding = 6 };
            syncStatus.SetBinding(Label.TextProperty, new Binding(nameof(DataRepository.SyncStatus), source: repo));

            var content = new ContentPresenter();
            Grid.SetRow(content, 1);
            return new Grid
            {
                RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star) },
                Children = { new HorizontalStackLayout { online, syncStatus }, content }
            };
        });
    }
}
