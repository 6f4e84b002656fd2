/*
 * Forwards request packets from the player to the socket service. The socket service is resolved
 * from the service locator in the constructor. Every request method sends the packet unchanged.
 * The two bool methods return true once Send returns, and DownloadAudio returns nothing.
 */
using System.Composition;
using Common.Interfaces;
using Common.Models;
using Common.Services;
using CommonServiceLocator;

namespace Player.Services
{
    [Export(typeof(IStreamerService)), Shared]
    public class StreamerService : BaseService, IStreamerService
    {
        #region fields
        private ISocketService _sender;
        #endregion

        #region public functions
        [ImportingConstructor]
        public StreamerService()
        {
            _sender = ServiceLocator.Current.TryResolve<ISocketService>();
        }

        public bool RequestAudio(RequestPacket packet)
        {
            // The result is true whenever Send returns without throwing, so callers learn nothing
            // about whether delivery succeeded.
            _sender.Send(packet);
            return true;
        }

        public bool RequestSetBurstNote(RequestPacket packet)
        {
            _sender.Send(packet);
            return true;
        }

        public void DownloadAudio(RequestPacket p)
        {
            _sender.Send(p);
        }
        #endregion
    }
}
