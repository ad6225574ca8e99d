/*
 * A popup menu with profile, studio and logout handlers, each of which only closes the popup; no
 * further action is taken here.
 */
using CommunityToolkit.Maui.Views;

namespace MauiClient.Views;

public partial class UserMenuPopup : Popup
{
    public UserMenuPopup()
    {
        InitializeComponent();
    }

    private void OnProfileClicked(object sender, EventArgs e)
    {
        Close();
    }

    private void OnStudioClicked(object sender, EventArgs e)
    {
        Close();
    }

    private void OnLogoutClicked(object sender, EventArgs e)
    {
        Close();
    }
}
