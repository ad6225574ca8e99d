using System.Collections.Concurrent;
using System.Reflection;
using MauiClient;
using MauiClient.Repositories;
using MauiClient.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Dispatching;
using Milavo.Offline.Shared.Communication;
using Xunit;

namespace Milavo.Offline.Tests;

[CollectionDefinition("client")]
public class ClientCollection : ICollectionFixture<Headless>
{
}

/// <summary>
/// The client as its Windows head starts it, run headless against a station whose service runs in
/// the client's Server folder: the app's own services from MauiProgram, its App, AppShell and
/// pages, with the platform's dispatcher, app information and window stood in.
/// </summary>
public class Headless : ClientStation
{
    public override string ServiceFolder => Path.Combine(AppContext.BaseDirectory, "Server");

    public MauiApp App { get; private set; } = null!;
    public ConcurrentQueue<string> Log { get; } = new();
    public DataRepository Repo => Get<DataRepository>();
    public string Location => Shell.Current.CurrentState.Location.OriginalString;

    public override async Task InitializeAsync()
    {
        await base.InitializeAsync();
        // What earlier stations pushed into the client's shared collections is gone, as in a new
        // process.
        Milavo.Offline.Shared.Communication.Client.CompletedUnits.Clear();
        Milavo.Offline.Shared.Communication.Client.TakenExams.Clear();
        DispatcherProvider.SetCurrent(new InlineDispatcherProvider());
        typeof(AppInfo).GetMethod("SetCurrent", BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, [new StationAppInfo()]);
    }

    public T Get<T>() where T : notnull => App.Services.GetRequiredService<T>();

    /// <summary>
    /// Launches the app anew, with or without the account stored by an earlier login, and shows
    /// its first page.
    /// </summary>
    public Page StartApp(bool keepStoredAccount = false)
    {
        var stored = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Milavo Client", "token.dat");
        if (!keepStoredAccount) File.Delete(stored);
        App = MauiProgram.CreateMauiApp();
        Get<ILoggerFactory>().AddProvider(new QueueLoggerProvider(Log));
        var window = (Window)Get<IApplication>().CreateWindow(null);
        window.Handler = new ContextHandler(new MauiContext(App.Services));
        return Shown();
    }

    /// <summary>
    /// A new app, logged in through its login page.
    /// </summary>
    public async Task<Page> StartLoggedInAsync(string email = "dana@example.com", string password = "dana-pass")
    {
        StartApp();
        await SignInAsync(email, password);
        return Shown();
    }

    /// <summary>
    /// Signs in through the login page's view model of the app started last.
    /// </summary>
    public async Task SignInAsync(string email = "dana@example.com", string password = "dana-pass")
    {
        var login = Get<LoginViewModel>();
        (login.Username, login.Password) = (email, password);
        await login.LoginCommand.ExecuteAsync(null);
    }

    /// <summary>
    /// Waits until the account sync has brought the loaded account these courses.
    /// </summary>
    public Task SyncedAsync(params int[] courses) =>
        Until(() => courses.All(id => Repo.Account?.Courses.Any(c => c.Id == id && c.Chapters.Count > 0) == true), 60, "the account's courses");

    /// <summary>
    /// The page that the shell shows now, made as the platform makes it when it shows it.
    /// </summary>
    public Page Shown() => ((IShellContentController)Shell.Current.CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent();

    /// <summary>
    /// Navigates to a route, its page made first, so that the page hears it was navigated to.
    /// </summary>
    public async Task<Page> GoToAsync(string route)
    {
        var content = Shell.Current.Items.SelectMany(i => i.Items).SelectMany(s => s.Items).Single(c => c.Route == route);
        ((IShellContentController)content).GetOrCreateContent();
        await Shell.Current.GoToAsync("//" + route);
        return Shown();
    }

    /// <summary>
    /// Whether a page asked for an alert: headless, an alert stays pending and never completes.
    /// </summary>
    public static bool AlertPending(Page page) =>
        ((System.Collections.IList)typeof(Page).GetField("_pendingActions", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(page)!).Count > 0;

    private sealed class InlineDispatcherProvider : IDispatcherProvider
    {
        private readonly InlineDispatcher _dispatcher = new();
        public IDispatcher? GetForCurrentThread() => _dispatcher;
    }

    /// <summary>
    /// Runs work at once on the calling thread; delayed work and timers on the thread pool.
    /// </summary>
    private sealed class InlineDispatcher : IDispatcher
    {
        public bool IsDispatchRequired => false;
        public bool Dispatch(Action action) { action(); return true; }
        public bool DispatchDelayed(TimeSpan delay, Action action) { Task.Delay(delay).ContinueWith(_ => action()); return true; }
        public IDispatcherTimer CreateTimer() => new PoolTimer();
    }

    private sealed class PoolTimer : IDispatcherTimer
    {
        private Timer? _timer;
        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => _timer != null;
        public event EventHandler? Tick;
        public void Start() => _timer = new Timer(_ => Tick?.Invoke(this, EventArgs.Empty), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        public void Stop() { _timer?.Dispose(); _timer = null; }
    }

    private sealed class StationAppInfo : IAppInfo
    {
        public string PackageName => "MauiClient";
        public string Name => "MauiClient";
        public string VersionString => Version.ToString();
        public Version Version => typeof(MauiProgram).Assembly.GetName().Version!;
        public string BuildString => Version.Build.ToString();
        public AppTheme RequestedTheme => AppTheme.Light;
        public AppPackagingModel PackagingModel => AppPackagingModel.Unpackaged;
        public LayoutDirection RequestedLayoutDirection => LayoutDirection.RightToLeft;
        public void ShowSettingsUI() { }
    }

    /// <summary>
    /// Stands in for the window's platform handler: it carries the app's services, from which
    /// Shell makes its pages.
    /// </summary>
    private sealed class ContextHandler(IMauiContext context) : IElementHandler
    {
        public object? PlatformView => null;
        public IElement? VirtualView { get; private set; }
        public IMauiContext? MauiContext => context;
        public void SetMauiContext(IMauiContext mauiContext) { }
        public void SetVirtualView(IElement view) => VirtualView = view;
        public void UpdateValue(string property) { }
        public void Invoke(string command, object? args = null) { }
        public void DisconnectHandler() { }
    }

    private sealed class QueueLoggerProvider(ConcurrentQueue<string> log) : ILoggerProvider, ILogger
    {
        public ILogger CreateLogger(string categoryName) => this;
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;
        public bool IsEnabled(LogLevel logLevel) => true;
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter) =>
            log.Enqueue(formatter(state, exception));
        public void Dispose() { }
    }
}
