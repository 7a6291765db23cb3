using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Zalrevel.Helpers.Logging;

namespace Zalrevel.Helpers
{
    /// <summary>
    /// Base of the notifying models: each property keeps its value under its own name and raises
    /// PropertyChanged when SetValue stores a different value.
    /// </summary>
    public abstract class BindableObject : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected T GetValue<T>(T defaultValue = default, [CallerMemberName] string propertyName = null)
        {
            lock (_values)
                return _values.TryGetValue(propertyName, out var value) ? (T)value : defaultValue;
        }

        /// <summary>
        /// Returns false when the property already holds an equal value; nothing is raised then.
        /// </summary>
        protected bool SetValue<T>(T value, [CallerMemberName] string propertyName = null)
        {
            lock (_values)
            {
                if (_values.TryGetValue(propertyName, out var current) && EqualityComparer<T>.Default.Equals((T)current, value))
                    return false;
                _values[propertyName] = value;
            }
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Completes once the property holds the value; throws a TimeoutException after timeoutInMs.
        /// </summary>
        protected async Task WaitForPropertyToBeOfValue<T>(string propertyName, T value, int timeoutInMs, string category = null)
        {
            var tcs = new TaskCompletionSource();
            void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == propertyName && EqualityComparer<T>.Default.Equals(GetValue<T>(default, propertyName), value))
                    tcs.TrySetResult();
            }

            PropertyChanged += OnPropertyChanged;
            try
            {
                if (EqualityComparer<T>.Default.Equals(GetValue<T>(default, propertyName), value))
                    return;
                await tcs.Task.WithTimeoutInMs(timeoutInMs);
            }
            catch (TimeoutException)
            {
                Logger.Log(LogLevel.Warning, category, GetType().Name, $"{propertyName} did not become {value} within {timeoutInMs} ms");
                throw;
            }
            finally
            {
                PropertyChanged -= OnPropertyChanged;
            }
        }
    }
}
