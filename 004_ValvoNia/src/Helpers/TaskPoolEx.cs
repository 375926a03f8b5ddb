/*
 * Runs async work items with at most threadsMaxCount running at once and holds the rest under
 * caller-supplied ids. Add wraps each delegate in a holder and returns the task of the holder's
 * TaskCompletionSource. The item starts at once if a slot is free; otherwise it goes into the
 * queue. When a running item ends, TaskCompleted frees its slot and CheckQueue starts waiting
 * items in the order they were added. Completed fires when nothing is running or queued.
 * ClearWaitingQueue and RemoveTaskFromPool drop items that have not started.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ValvoNia.Helpers
{
    internal class TaskPoolEx
    {
        private interface IInternalTask
        {
            Task Execute();
        }

        private class InternalTaskHolder : IInternalTask
        {
            public Func<Task> Task { get; set; }
            public string TaskId { get; set; } = "";

            public TaskCompletionSource<IDisposable> Waiter { get; set; }

            public async Task Execute()
            {
                // A failure of the delegate is stored on the waiter rather than thrown. The caller
                // sees it through the task Add returned, and StartTask still reaches
                // TaskCompleted.
                try
                {
                    await Task();
                    Waiter.SetResult(null);
                }
                catch (Exception e)
                {
                    Waiter.SetException(e);
                }
            }
        }

        private class InternalTaskHolderGeneric<T> : IInternalTask
        {
            public Func<Task<T>> Task { get; set; }
            public TaskCompletionSource<T> Waiter { get; set; }

            public async Task Execute()
            {
                T result = await Task();
                Waiter.SetResult(result);
            }
        }

        private readonly HashSet<IInternalTask> workingTasks = new HashSet<IInternalTask>();

        /// <summary>
        /// Keeps waiting holders in the order they were added, so CheckQueue can start them first
        /// in, first out.
        /// </summary>
        private readonly List<IInternalTask> awaitingTasks = new List<IInternalTask>();

        /// <summary>
        /// Maps each waiting item's taskId to its holder; removing an entry here keeps that item
        /// from starting.
        /// </summary>
        private readonly ConcurrentDictionary<string, IInternalTask> queue = new ConcurrentDictionary<string, IInternalTask>();

        private readonly object tasksMutex = new object();
        private readonly object checkMutex = new object();

        private readonly int threadsMaxCount;

        public event EventHandler Completed;

        public TaskPoolEx(int threadsMaxCount)
        {
            this.threadsMaxCount = threadsMaxCount;
        }

        public Task Add(Func<Task> task, string taskId)
        {
            lock (tasksMutex)
            {
                var taskHolder = new InternalTaskHolder
                {
                    TaskId = taskId,
                    Task = task,
                    Waiter = new TaskCompletionSource<IDisposable>()
                };
                awaitingTasks.Add(taskHolder);
                // For example, with threadsMaxCount 2 and two items running, a third Add is queued
                // and its returned task stays pending until a slot frees.
                if (workingTasks.Count < threadsMaxCount)
                {
                    StartTask(taskHolder);
                }
                else
                {
                    queue.TryAdd(taskId, taskHolder);
                }
                return taskHolder.Waiter.Task;
            }
        }

        /// <summary>
        /// StartTask runs synchronously up to the delegate's first await, so the holder has moved
        /// from awaitingTasks to workingTasks before the caller's lock is released.
        /// </summary>
        private async void StartTask(IInternalTask task)
        {
            awaitingTasks.Remove(task);
            workingTasks.Add(task);
            await task.Execute();
            TaskCompleted(task);
        }

        private void TaskCompleted(IInternalTask task)
        {
            lock (tasksMutex)
            {
                workingTasks.Remove(task);                
                // Refills freed slots before the emptiness check, so Completed fires only when no
                // queued item could be started.
                CheckQueue();
                if (queue.Count == 0 && workingTasks.Count == 0)
                {
                    OnCompleted();
                }
            }
        }

        private void CheckQueue()
        {
            lock (checkMutex)
            {
                // Each pass looks at awaitingTasks[0], and StartTask removes that entry, so the
                // next pass sees the following item.
                while (awaitingTasks.Count > 0 && queue.Count > 0 && workingTasks.Count < threadsMaxCount)
                {
                    IInternalTask task;
                    if (queue.TryRemove(((InternalTaskHolder) awaitingTasks[0]).TaskId, out task))
                    {
                        StartTask(task);
                    }
                }
            }
        }

        protected void OnCompleted()
        {
            Completed?.Invoke(this, null);
        }

        public void ClearWaitingQueue()
        {
            List<IInternalTask> tasks = new List<IInternalTask>();
            // Matches are collected first and removed afterwards, because removing from
            // awaitingTasks while enumerating it would throw.
            foreach (IInternalTask pair in awaitingTasks)
            {                
                if (queue.TryRemove(((InternalTaskHolder)pair).TaskId, out IInternalTask task))
                    tasks.Add(task);
            }
            foreach (IInternalTask task in tasks)
                awaitingTasks.Remove(task);
        }

        public void RemoveTaskFromPool(string taskId)
        {
            // Affects only items still waiting; a running item or an unknown id is left untouched.
            if (queue.TryRemove(taskId, out IInternalTask task))
                awaitingTasks.Remove(task);
        }
    }
}
