using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Composition;
using System.Composition.Hosting;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Common;
using Common.Interfaces;
using Common.Services;
using ParameterSelection.Services;
using Player.Services;
using Prism.Events;
using RecordingsServer;
using Shell;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The client's services composed the way the start composes them, against the stand-in server
    /// hosted in this process, with the INI settings pointing at it. Toasts and error dialogs,
    /// which need WPF, are recorded instead.
    /// </summary>
    public sealed class ClientFixture : IDisposable
    {
        public Server Server;
        public readonly CompositionHost Host;
        public readonly IEventAggregator Events;
        public readonly IStorageService Storage;
        public readonly ISocketService Socket;
        public readonly string AudioFolder = Path.Combine(Path.GetTempPath(), "recordings-tests-" + Guid.NewGuid().ToString("N"));

        public ClientFixture()
        {
            Server = new Server("recordings.json", 0, 0, 0);
            Server.Start();
            File.WriteAllText("testhost.ini", "[Settings]\nserverIp = 127.0.0.1\nserverPort = " + Server.UdpPort + "\nserverTCPPort = " + Server.TcpPort +
                "\nconnectionType = 0\nuserName = alice\npassword = alice-pass\naudioPath = " + AudioFolder + "\n");
            Host = Bootstrapper.Compose(new ContainerConfiguration().WithParts(typeof(StorageService), typeof(TaskService), typeof(ResponseService),
                typeof(FileService), typeof(DownloadService), typeof(SocketService), typeof(ArchiverService), typeof(RequestService),
                typeof(StreamerService), typeof(RecordedNotifications), typeof(RecordedErrors)));
            Events = Host.GetExport<IEventAggregator>();
            Storage = Host.GetExport<IStorageService>();
            Host.GetExport<IResponseService>();
            Socket = Host.GetExport<ISocketService>();
            var requests = Host.GetExport<IRequestService>();
            // As the player view model does on HideViewsSendRequest: it sends half a second later, after the request is pending.
            Events.GetEvent<HideViewsSendRequest>().Subscribe(request => Task.Run(() =>
            {
                Thread.Sleep(500);
                requests.SendPacket(request.Item1);
            }));
            Next<SocketServiceConnected, string>(() => Socket.StartService());
        }

        public T Export<T>() => Host.GetExport<T>();

        public RecordedNotifications Notifications => (RecordedNotifications)Host.GetExport<INotificationService>();

        public RecordedErrors Errors => (RecordedErrors)Host.GetExport<IErrorHandlerService>();

        /// <summary>
        /// Runs the trigger and returns the first payload of the event that matches.
        /// </summary>
        public T Next<TEvent, T>(Action trigger, Func<T, bool> match = null) where TEvent : PubSubEvent<T>, new()
        {
            return Collect<TEvent, T>(trigger, match, got => true)[0];
        }

        /// <summary>
        /// Runs the trigger and gathers the matching payloads of the event until the list is done.
        /// </summary>
        public List<T> Collect<TEvent, T>(Action trigger, Func<T, bool> match, Func<T, bool> last) where TEvent : PubSubEvent<T>, new()
        {
            var queue = new BlockingCollection<T>();
            bool live = true;
            Events.GetEvent<TEvent>().Subscribe(p =>
            {
                if (live && (match == null || match(p))) queue.Add(p);
            });
            trigger();
            var got = new List<T>();
            do
            {
                Assert.True(queue.TryTake(out var item, 10000), typeof(TEvent).Name + " did not come");
                got.Add(item);
            } while (!last(got[got.Count - 1]));
            live = false;
            return got;
        }

        public void Dispose()
        {
            Socket.ShutdownService();
            Events.GetEvent<WindowClosed>().Publish();
            Server.Dispose();
        }
    }

    [CollectionDefinition("client")]
    public class ClientCollection : ICollectionFixture<ClientFixture>
    {
    }

    [Export(typeof(INotificationService))]
    [Shared]
    public class RecordedNotifications : INotificationService
    {
        public readonly BlockingCollection<string> Messages = new BlockingCollection<string>();

        public void NotifySuccess(string message) => Messages.Add("success: " + message);
        public void NotifyInfo(string message) => Messages.Add("info: " + message);
        public void NotifyWarning(string message) => Messages.Add("warning: " + message);
        public void NotifyFail(string message) => Messages.Add("fail: " + message);

        /// <summary>
        /// Waits for the given message, passing over the others.
        /// </summary>
        public bool Saw(string message)
        {
            while (Messages.TryTake(out var next, 10000))
                if (next == message) return true;
            return false;
        }
    }

    [Export(typeof(IErrorHandlerService))]
    [Shared]
    public class RecordedErrors : IErrorHandlerService
    {
        public void DisplayMessage((string title, string error, string action) obj) { }
        public void NoDataError() { }
        public void AddServiceError(Type t) { }
    }
}
