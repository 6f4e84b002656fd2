/*
 * Holds server responses in a thread-safe blocking queue: producers call Insert, and a consumer
 * calls Pop, which waits until an item arrives. When WindowClosed fires, the queue is marked
 * complete, which releases a consumer waiting in Pop.
 */
using System.Collections.Concurrent;
using System.Composition;
using Common.Interfaces;
using Common.Models;
using Prism.Events;

namespace Common.Services
{
    [Export(typeof(ITaskService))]
    [Shared]
    public class TaskService : BaseService, ITaskService
    {
        private readonly BlockingCollection<ResponseTask> _taskQueue;
        private bool _complete;

        [ImportingConstructor]
        public TaskService()
        {
            _taskQueue = new BlockingCollection<ResponseTask>();
            _eventService.GetEvent<WindowClosed>().Subscribe(Dispose);
        }

        public int GetSize()
        {
            return _taskQueue.Count;
        }

        public void Insert(ResponseTask task)
        {
            _taskQueue.Add(task);
        }

        public bool IsCompleted()
        {
            return _complete;
        }

        public ResponseTask Pop()
        {
            return _taskQueue.Take();
        }
        
        private void Dispose()
        {
            // Set first so that consumers polling IsCompleted can stop.
            _complete = true;
            _taskQueue.CompleteAdding();
        }
    }
}
