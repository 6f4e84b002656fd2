using Common.Models;
using System.Linq;

namespace Common.Interfaces
{
    /// <summary>
    /// This service manages the queue that holds ResponseTask objects.
    /// </summary>
    public interface ITaskService
    {
        /// <summary>
        /// Dequeue a Response task from the service
        /// </summary>
        /// <returns>the dequeued ResponseTask object</returns>
        ResponseTask Pop();

        /// <summary>
        /// Inserts a ResponseTask into the queue
        /// </summary>
        /// <param name="task">The ResponseTask to lower</param>
        void Insert(ResponseTask task);

        /// <summary>
        /// Wraps the queue count call
        /// </summary>
        /// <returns>whether or not there are more tasks in the service.</returns>
        bool IsCompleted();

        /// <summary>
        /// Gets the task queue's size
        /// </summary>
        /// <returns>the count of tasks in the queue</returns>
        int GetSize();
    }
}
