using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SkillReporter.Core.Models.BackgroundTasks;

namespace SkillReporter.Core.Infrastructure.Helpers.BackgroundTasks
{
    /// <summary>
    /// Runs queued tasks in the order added: neighbouring parallel tasks run together, a serial
    /// task runs alone after everything before it has finished.
    /// </summary>
    public class TaskQueue
    {
        private readonly List<TaskItem> items = new List<TaskItem>();

        public event EventHandler Completed;

        public bool HaveTask => items.Any();

        public bool IsBusy { get; private set; }

        public void Add(Func<Task> task, bool isParallel)
        {
            items.Add(new TaskItem(task, isParallel));
        }

        /// <summary>
        /// IsBusy is set before the first await, so a caller that does not wait sees it at once.
        /// Completed is raised when the queue has run, whether or not a task failed.
        /// </summary>
        public async Task Execute()
        {
            IsBusy = true;
            var queued = items.ToList();
            items.Clear();

            try
            {
                var parallel = new List<Task>();
                foreach (var item in queued)
                {
                    if (item.IsParellel)
                    {
                        parallel.Add(item.Item());
                        continue;
                    }

                    await Task.WhenAll(parallel);
                    parallel.Clear();
                    await item.Item();
                }

                await Task.WhenAll(parallel);
            }
            finally
            {
                IsBusy = false;
                Completed?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
