// Stand-in for WinUI's Microsoft.UI.Xaml.DispatcherTimer, which the exam's question timer uses:
// it ticks through MAUI's dispatcher, so it runs wherever the client runs. The namespaces that the
// timer's file imports from WinUI are declared empty.
namespace Microsoft.UI.Xaml
{
    public class DispatcherTimer
    {
        private readonly Microsoft.Maui.Dispatching.IDispatcherTimer _timer =
            Microsoft.Maui.Dispatching.Dispatcher.GetForCurrentThread()!.CreateTimer();

        public DispatcherTimer() => _timer.Tick += (_, _) => Tick?.Invoke(this, EventArgs.Empty);

        public event EventHandler<object>? Tick;

        public TimeSpan Interval
        {
            get => _timer.Interval;
            set => _timer.Interval = value;
        }

        public void Start() => _timer.Start();

        public void Stop() => _timer.Stop();
    }
}

namespace Microsoft.UI.Xaml.Controls
{
}

namespace Microsoft.UI.Xaml.Media
{
}
