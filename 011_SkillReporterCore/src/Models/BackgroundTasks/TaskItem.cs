/*
 * Pairs a function that produces a Task with a flag marking the item as parallel; the constructors
 * set either or both.
 */
using System;
using System.Threading.Tasks;

namespace SkillReporter.Core.Models.BackgroundTasks
{
    public class TaskItem
    {
        /// <summary>
        /// A delegate rather than a Task, so the work starts only when it is invoked.
        /// </summary>
        public Func<Task> Item { get; set; }
        public bool IsParellel { get; set; }

        public TaskItem()
        {
        }

        public TaskItem(Func<Task> task)
        {
            Item = task;
        }

        public TaskItem(Func<Task> task, bool isParellel) : this(task)
        {
            IsParellel = isParellel;
        }
    }
}
