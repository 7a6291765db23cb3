using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Zalrevel.Helpers
{
    public static class TaskExtensions
    {
        /// <summary>Throws a TimeoutException when the task has not ended after timeoutInMs.</summary>
        public static Task WithTimeoutInMs(this Task task, int timeoutInMs) => task.WaitAsync(TimeSpan.FromMilliseconds(timeoutInMs));

        public static Task<T> WithTimeoutInMs<T>(this Task<T> task, int timeoutInMs) => task.WaitAsync(TimeSpan.FromMilliseconds(timeoutInMs));

        /// <summary>Ended in any way: ran to completion, faulted or cancelled.</summary>
        public static bool IsDone(this Task task) => task.IsCompleted;

        public static bool TrySetCompleted(this TaskCompletionSource tcs) => tcs.TrySetResult();
    }

    public static class CollectionExtensions
    {
        /// <summary>Enqueues, then drops the oldest items beyond maxSize.</summary>
        public static void Enqueue<T>(this ConcurrentQueue<T> queue, T item, int maxSize)
        {
            queue.Enqueue(item);
            while (queue.Count > maxSize && queue.TryDequeue(out _))
            {
            }
        }
    }

    public static class EnumExtensions
    {
        /// <summary>The [Description] text of the value, or its name.</summary>
        public static string GetDescription(this Enum value)
            => value.GetType().GetField(value.ToString())?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();

        public static T[] AllAsArray<T>() where T : struct, Enum => Enum.GetValues<T>();
    }
}
