using Common.Models;
using System.Linq;

namespace Common.Interfaces
{
    /// <summary>
    /// This service recieves packets from a socket server and handles them accordingly
    /// </summary>
    public interface IResponseService
    {
        /// <summary>
        /// Starts the task threads, enabling queue manipulation.
        /// </summary>
        void BeginService();

        /// <summary>
        /// Handles a response task.
        /// </summary>
        /// <param name="task">The ResponseTask object to handle</param>
        void HandleTask(ResponseTask task);
    }
}
