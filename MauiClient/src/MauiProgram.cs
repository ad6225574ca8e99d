using CommunityToolkit.Maui;
using Microsoft.Maui.Controls;
using System;
using Microsoft.Maui.Hosting;
using Milavo.Offline.Shared.Communication;
using MauiClient.Repositories;
using MauiClient.ViewModels;
using MauiClient.Views;
using Microsoft.AspNetCore.DataProtection.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace MauiClient;

public static class MauiProgram
{
    /// <summary>
    /// Builds the app with the toolkit, the hub's client, the repository, and every view model and
    /// page, each one instance for the app's life.
    /// </summary>
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .UseMauiCommunityToolkit()
            .UseMauiCommunityToolkitMediaElement();
        builder.Logging.AddDebug();

        builder.Services.AddSingleton<IApplicationDiscriminator, ClientFolderDiscriminator>();
        builder.Services.AddCommunication();
        builder.Services.AddSingleton<DataRepository>();

        builder.Services.AddSingleton<LoginViewModel>();
        builder.Services.AddSingleton<SecondPageViewModel>();
        builder.Services.AddSingleton<CourseListViewModel>();
        builder.Services.AddSingleton<CourseSyllabusViewModel>();
        builder.Services.AddSingleton<CourseViewModel>();
        builder.Services.AddSingleton<ExamViewModel>();

        builder.Services.AddSingleton<LoginPage>();
        builder.Services.AddSingleton<SecondPage>();
        builder.Services.AddSingleton<CourseListPage>();
        builder.Services.AddSingleton<CourseSyllabus>();
        builder.Services.AddSingleton<CourseView>();
        builder.Services.AddSingleton<Exam>();

        var app = builder.Build();
        ServiceProvider = app.Services;
        return app;
    }

    /// <summary>
    /// Private setter: only this class can assign it.
    /// </summary>
    public static IServiceProvider ServiceProvider { get; private set; }
}

/// <summary>
/// Data protection, which keeps the stored account, tells apps apart by the host's content root,
/// and MAUI's host environment has none; the client's own folder takes its place.
/// </summary>
file sealed class ClientFolderDiscriminator : IApplicationDiscriminator
{
    public string? Discriminator => AppContext.BaseDirectory;
}
