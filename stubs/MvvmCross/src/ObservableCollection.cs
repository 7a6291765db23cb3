// Stand-in for MvvmCross's MvxObservableCollection: change events raised on the UI thread, bulk changes as one reset.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using MvvmCross.Base;

namespace MvvmCross.ViewModels
{
    public class MvxObservableCollection<T> : ObservableCollection<T>
    {
        public MvxObservableCollection()
        {
        }

        public MvxObservableCollection(IEnumerable<T> items) : base(items)
        {
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e) =>
            MvxMainThreadDispatcher.Run(() => base.OnCollectionChanged(e));

        protected override void OnPropertyChanged(PropertyChangedEventArgs e) =>
            MvxMainThreadDispatcher.Run(() => base.OnPropertyChanged(e));

        public void AddRange(IEnumerable<T> items) => Change(() =>
        {
            foreach (var item in items)
                Items.Add(item);
        });

        /// <summary>Replaces the content with the items; null leaves it empty.</summary>
        public void SwitchTo(IEnumerable<T> items) => Change(() =>
        {
            var newItems = items?.ToList();
            Items.Clear();
            newItems?.ForEach(Items.Add);
        });

        public void RemoveItems(IEnumerable<T> items) => Change(() =>
        {
            foreach (var item in items.ToList())
                Items.Remove(item);
        });

        private void Change(System.Action change)
        {
            CheckReentrancy();
            change();
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
