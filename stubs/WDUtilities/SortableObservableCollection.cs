// Stands in for SortableObservableCollection<T> of the device maker's WDUtilities library, which
// cannot be had. Own code written from its caller, DeviceDiscovery.AvailableDevices.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace WDUtilities
{
    /// <summary>
    /// An ObservableCollection that can keep its items in order as they are inserted.
    /// </summary>
    public class SortableObservableCollection<T> : ObservableCollection<T>
    {
        #region Methods (1) 

        // Public Methods (1) 

        /// <summary>
        /// Inserts item before the first item that sorts after it, so items that compare equal
        /// keep the order in which they were inserted.
        /// </summary>
        public void InsertSorted(T item, IComparer<T> comparer)
        {
            int index = 0;
            while (index < Count && comparer.Compare(this[index], item) <= 0)
                index++;
            InsertItem(index, item);
        }

        #endregion Methods 
    }
}
