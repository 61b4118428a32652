using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Ixdalin.AMCIPConfig.Core.Common
{
    /// <summary>
    /// Defines the <see cref="BulkObservableCollection{T}"/> class.
    /// </summary>
    internal class BulkObservableCollection<T> : ICollection<T>, INotifyCollectionChanged, IDisposable
    {
        #region Fields
        private readonly InternalBulkObservableCollection<T> _collection;
        #endregion

        #region Events
        /// <summary>
        /// Occurs when an item is added, removed, changed, moved, or the entire list is refreshed.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="BulkObservableCollection{T}"/> class.
        /// </summary>
        public BulkObservableCollection()
        {
            _collection = new InternalBulkObservableCollection<T>();
            // Events are raised with the inner collection as sender, not this wrapper.
            _collection.CollectionChanged += OnCollectionChanged;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BulkObservableCollection{T}"/> class that 
        /// contains elements copied from the specified collection.
        /// </summary>
        /// <param name="items">The collection from which the elements are copied. The collection itself cannot be <see langword="null"/>, 
        /// but it can contain elements that are <see langword="null"/>, if type <typeparamref name="T"/> is a reference type.</param>
        /// <exception cref="ArgumentNullException"><paramref name="items"/> is <see langword="null"/>.</exception>
        public BulkObservableCollection(IEnumerable<T> items) : this()
        {
            // Goes through the bulk path, so nulls in the items are skipped and the one Reset
            // fires before any handler can be attached.
            AddRange(items);
        }
        #endregion

        #region ICollection Properties
        /// <summary>
        /// Gets the number of elements actually contained in the list.
        /// </summary>
        public int Count => _collection.Count;

        /// <summary>
        /// Gets a value indicating whether the list is read-only.
        /// </summary>
        public bool IsReadOnly => false;
        #endregion

        #region ICollection Methods
        /// <summary>
        /// Adds an item to the <see cref="ICollection{T}"/>.
        /// </summary>
        /// <param name="item">The object to add to the <see cref="ICollection{T}"/>.</param>
        /// <exception cref="ArgumentNullException"><paramref name="item"/> is <see langword="null"/>.</exception>
        public void Add(T item)
            => _collection.Add(item ?? throw new ArgumentNullException(nameof(item)));

        /// <summary>
        /// Adds the items to the <see cref="ICollection{T}"/>.
        /// </summary>
        /// <param name="items">Items to add.</param>
        public void AddRange(IEnumerable<T> items)
            => _collection.AddRange(items);

        /// <summary>
        /// Removes all items from the <see cref="ICollection{T}"/>.
        /// </summary>
        public void Clear()
            => _collection.ClearAll();

        /// <summary>
        /// Determines whether the <see cref="ICollection{T}"/> contains a specific value.
        /// </summary>
        /// <param name="item">The object to locate in the <see cref="ICollection{T}"/>.</param>
        /// <returns><see langword="true" /> if item is found in the <see cref="ICollection{T}"/>; otherwise, <see langword="false" />.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="item"/> is <see langword="null"/>.</exception>
        public bool Contains(T item)
            => _collection.Contains(item ?? throw new ArgumentNullException(nameof(item)));

        /// <summary>
        /// Copies the elements of the <see cref="ICollection{T}"/> to an <see cref="System.Array"/>, starting at a particular <see cref="System.Array"/> index.
        /// </summary>
        /// <param name="array">The one-dimensional <see cref="System.Array"/> that is the destination of the elements copied from <see cref="ICollection{T}"/>. The <see cref="System.Array"/> must have zero-based indexing.</param>
        /// <param name="arrayIndex">The zero-based index in array at which copying begins.</param>
        public void CopyTo(T[] array, int arrayIndex)
            => _collection.CopyTo(array, arrayIndex);

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// An enumerator that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<T> GetEnumerator()
            => _collection.GetEnumerator();

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="System.Collections.IEnumerator"/> object that can be used to iterate through the 
        /// collection.
        /// </returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            => _collection.GetEnumerator();

        /// <summary>
        /// Removes the first occurrence of a specific object from the <see cref="ICollection{T}"/>.
        /// </summary>
        /// <param name="item">The object to remove from the <see cref="ICollection{T}"/>.</param>
        /// <returns><see langword="true" /> if item was successfully removed from the <see cref="ICollection{T}"/>;
        /// otherwise, <see langword="false" />. This method also returns false if item is not found in the original 
        /// <see cref="ICollection{T}"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="item"/> is <see langword="null"/>.</exception>
        public bool Remove(T item)
            => _collection.Remove(item ?? throw new ArgumentNullException(nameof(item)));

        /// <summary>
        /// Removes the items from the <see cref="ICollection{T}"/>.
        /// </summary>
        /// <param name="items">Items to remove.</param>
        public void RemoveRange(IEnumerable<T> items)
            => _collection.RemoveRange(items);

        /// <summary>
        /// Removes event handler.
        /// </summary>
        public void Dispose()
        {
            // Unsubscribes first, so the Reset raised by the Clear call below never reaches this
            // wrapper's subscribers.
            _collection.CollectionChanged -= OnCollectionChanged;
            Clear();
        }
        #endregion

        #region Event handling Methods
        /// <summary>
        /// Raises the <see cref="CollectionChanged"/> event with the provided arguments.
        /// </summary>
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            => CollectionChanged?.Invoke(sender, e);
        #endregion

        #region InternalBulkObservableCollection Class
        /// <summary>
        /// Wraps ObservableCollection so bulk operations can run its per-item methods while
        /// collapsing their notifications into one Reset.
        /// </summary>
        private class InternalBulkObservableCollection<T1> : ObservableCollection<T1>
        {
            #region Fields
            /// <summary>
            /// Plain bool with no locking. Calling bulk operations concurrently, or nesting them,
            /// can clear it early and let per-item events through.
            /// </summary>
            private bool _suppressNotifications;
            #endregion

            #region Methods
            public void AddRange(IEnumerable<T1> items)
                => BulkExecute(items, x => base.Add(x));

            /// <summary>
            /// Each item goes through base.Remove, which removes only its first occurrence. Items
            /// that are not present are ignored, yet a Reset is still raised.
            /// </summary>
            public void RemoveRange(IEnumerable<T1> items)
                => BulkExecute(items, x => base.Remove(x));

            /// <summary>
            /// Clear runs inside BulkExecute, so the base class's own Reset is suppressed and only
            /// the one raised by BulkExecute reaches listeners.
            /// </summary>
            public void ClearAll()
                => BulkExecute(() => Clear());

            /// <summary>
            /// While the flag is set, every per-item notification from the base class is dropped.
            /// The only event a bulk call raises is the Reset sent from BulkExecute after the flag
            /// is cleared.
            /// </summary>
            protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
            {
                if (_suppressNotifications)
                    return;

                base.OnCollectionChanged(e);
            }

            /// <summary>
            /// The sequence is enumerated only once, inside the suppressed block.
            /// </summary>
            private void BulkExecute(IEnumerable<T1> items, Action<T1> action)
            {
                // Checked before suppression starts, so a null sequence throws without raising a
                // Reset.
                if (items == null)
                    throw new ArgumentNullException(nameof(items));

                BulkExecute(() =>
                {
                    // Null elements are skipped without error. For example, AddRange over { a,
                    // null, b } adds two items and raises one Reset. This differs from Add, Remove
                    // and Contains, which throw on null.
                    // The items are copied first, so a lazy filter over this same collection is
                    // not read while the collection changes.
                    foreach (var item in items.Where(x => x != null).ToList())
                        action(item);
                });
            }

            /// <summary>
            /// Sets the flag before running the action and clears it in finally, so each bulk call
            /// raises exactly one Reset. The Reset fires even when the action throws partway, so
            /// listeners re-read the collection after a partial change.
            /// </summary>
            private void BulkExecute(Action action)
            {
                try
                {
                    _suppressNotifications = true;
                    action();
                }
                finally
                {
                    // The flag must be cleared before raising Reset, because OnCollectionChanged
                    // would otherwise swallow that event too.
                    _suppressNotifications = false;
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }
            }
            #endregion
        }
        #endregion
    }
}
