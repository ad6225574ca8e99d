using CommunityToolkit.Maui;
using Microsoft.Maui.Controls;
using System;
using Microsoft.Maui.Hosting;
using Milavo.Offline.Shared.Communication;

namespace MauiClient;

public static class MauiProgram
{
    /// <summary>
    /// Private setter: only this class can assign it.
    /// </summary>
    public static IServiceProvider ServiceProvider { get; private set; }
}
