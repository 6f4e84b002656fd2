/*
 * Stand-in for the ToastNotifications package (not served here): only the members ToastService
 * calls. A Notifier shows each message in a small borderless window near a corner of the parent
 * window, closes it after the configured lifetime and keeps at most the configured count open.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using ToastNotifications.Lifetime;
using ToastNotifications.Position;

namespace ToastNotifications
{
    public class NotifierConfiguration
    {
        public WindowPositionProvider PositionProvider { get; set; }
        public TimeAndCountBasedLifetimeSupervisor LifetimeSupervisor { get; set; }
        public Dispatcher Dispatcher { get; set; }
    }

    public class Notifier
    {
        private readonly NotifierConfiguration _configuration = new NotifierConfiguration();
        private readonly List<Window> _open = new List<Window>();

        public Notifier(Action<NotifierConfiguration> configure)
        {
            configure(_configuration);
        }

        public void Show(string message, Color color)
        {
            _configuration.Dispatcher.Invoke(() =>
            {
                // Each message here gets its own borderless, top-most window, whereas the real
                // ToastNotifications package draws all of a notifier's toasts inside one shared
                // overlay window.
                var toast = new Window
                {
                    WindowStyle = WindowStyle.None, ResizeMode = ResizeMode.NoResize, ShowInTaskbar = false, Topmost = true,
                    SizeToContent = SizeToContent.WidthAndHeight, Background = new SolidColorBrush(color),
                    Content = new TextBlock { Text = message, Foreground = Brushes.White, Margin = new Thickness(10) }
                };
                if (_open.Count >= _configuration.LifetimeSupervisor.MaximumCount) _open[0].Close();
                toast.Closed += (s, e) => _open.Remove(toast);
                _open.Add(toast);
                toast.Show();
                _configuration.PositionProvider.Place(toast, _open.Count - 1);
                var timer = new DispatcherTimer { Interval = _configuration.LifetimeSupervisor.Lifetime };
                timer.Tick += (s, e) => { timer.Stop(); toast.Close(); };
                timer.Start();
            });
        }
    }
}

namespace ToastNotifications.Messages
{
    public static class NotifierExtensions
    {
        public static void ShowInformation(this Notifier notifier, string message) => notifier.Show(message, Colors.SteelBlue);
        public static void ShowSuccess(this Notifier notifier, string message) => notifier.Show(message, Colors.SeaGreen);
        public static void ShowWarning(this Notifier notifier, string message) => notifier.Show(message, Colors.DarkOrange);
        public static void ShowError(this Notifier notifier, string message) => notifier.Show(message, Colors.Firebrick);
    }
}

namespace ToastNotifications.Lifetime
{
    public class MaximumNotificationCount
    {
        public int Count { get; private set; }
        public static MaximumNotificationCount FromCount(int count) => new MaximumNotificationCount { Count = count };
    }

    public class TimeAndCountBasedLifetimeSupervisor
    {
        public TimeSpan Lifetime { get; }
        public int MaximumCount { get; }

        public TimeAndCountBasedLifetimeSupervisor(TimeSpan notificationLifetime, MaximumNotificationCount maximumNotificationCount)
        {
            Lifetime = notificationLifetime;
            MaximumCount = maximumNotificationCount.Count;
        }
    }
}

namespace ToastNotifications.Position
{
    public enum Corner { TopRight, TopLeft, BottomRight, BottomLeft }

    public class WindowPositionProvider
    {
        private readonly Window _parent;
        private readonly Corner _corner;
        private readonly double _offsetX;
        private readonly double _offsetY;

        public WindowPositionProvider(Window parentWindow, Corner corner, double offsetX, double offsetY)
        {
            _parent = parentWindow;
            _corner = corner;
            _offsetX = offsetX;
            _offsetY = offsetY;
        }

        /* Stacks the index-th toast away from the chosen corner of the parent window. */
        public void Place(Window toast, int index)
        {
            bool right = _corner == Corner.TopRight || _corner == Corner.BottomRight;
            bool bottom = _corner == Corner.BottomLeft || _corner == Corner.BottomRight;
            double stack = index * (toast.ActualHeight + 5);
            toast.Left = right ? _parent.Left + _parent.ActualWidth - toast.ActualWidth - _offsetX : _parent.Left + _offsetX;
            toast.Top = bottom ? _parent.Top + _parent.ActualHeight - toast.ActualHeight - _offsetY - stack : _parent.Top + _offsetY + stack;
        }
    }
}
