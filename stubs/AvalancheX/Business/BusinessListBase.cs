// Stand-in for the AvalancheX framework: the editable list (children, deleted list, fetch from procedures).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using AvalancheX.Business;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;

namespace AvalancheX
{
    [Serializable]
    public abstract partial class BusinessListBase<TList, TItem> : ObservableCollection<TItem>, IDataPortalTarget, ITrackStatus
        where TList : BusinessListBase<TList, TItem>
    {
        private int _batch;
        [NonSerialized] private object _parent;

        protected BusinessListBase() { }
        protected BusinessListBase(SerializationInfo info, StreamingContext context) { }

        /// <summary>Removed children that were saved before; an update deletes them.</summary>
        public List<TItem> DeletedList { get; } = new List<TItem>();

        public object Parent => _parent;
        void ITrackStatus.SetParent(object parent) => _parent = parent;
        public bool IsNew => false;
        public virtual bool IsDirty => DeletedList.Count > 0 || this.OfType<ITrackStatus>().Any(i => i.IsDirty || i.IsNew);
        public virtual bool IsValid => this.OfType<ITrackStatus>().All(i => i.IsValid);
        public bool IsReadOnly { get; set; }

        protected override void InsertItem(int index, TItem item)
        {
            base.InsertItem(index, item);
            if (item is ITrackStatus c) { c.SetParent(this); c.ChildChanged += Item_ChildChanged; }
            if (item is INotifyPropertyChanged n) n.PropertyChanged += Item_PropertyChanged;
        }

        protected override void RemoveItem(int index)
        {
            TItem item = this[index];
            OnRemoveEventHooks(item);
            if (item is ITrackStatus c && !c.IsNew) DeletedList.Add(item);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var item in this.ToList()) OnRemoveEventHooks(item);
            DeletedList.AddRange(this.Where(i => i is ITrackStatus c && !c.IsNew));
            base.ClearItems();
        }

        private void Item_ChildChanged(object sender, ChildChangedEventArgs e) => OnChildChanged(e);
        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e) => OnChildChanged(new ChildChangedEventArgs(sender, e));

        public event EventHandler<ChildChangedEventArgs> ChildChanged;
        protected virtual void OnChildChanged(ChildChangedEventArgs e) => ChildChanged?.Invoke(this, e);

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (_batch == 0) base.OnCollectionChanged(e);
        }

        /// <summary>Holds back change notifications until disposed, then raises one Reset.</summary>
        public IDisposable CollectionChangedBatch(bool raiseReset = true)
        {
            _batch++;
            return new Batch(this, raiseReset);
        }

        private sealed class Batch : IDisposable
        {
            private BusinessListBase<TList, TItem> _list; private readonly bool _reset;
            public Batch(BusinessListBase<TList, TItem> list, bool reset) { _list = list; _reset = reset; }
            public void Dispose()
            {
                if (_list == null) return;
                if (--_list._batch == 0 && _reset) _list.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                _list = null;
            }
        }

        public void AddRange(IEnumerable<TItem> items) { foreach (var i in items) Add(i); }

        #region fetch

        protected void Fetch(string procedure, object criteria, Func<DataMap, TItem> getChild)
            => Fetch(null, procedure, -1, (criteria as DataMap) ?? (criteria as IParameterSource)?.GetParameters() ?? new DataMap(), getChild);

        protected void Fetch(string procedure, DataMap parameters, Func<DataMap, TItem> getChild, int timeout)
            => Fetch(null, procedure, timeout, parameters, getChild);

        protected void Fetch(string connectionCode, string procedure, int timeout, DataMap parameters, Func<DataMap, TItem> getChild)
        {
            var rows = ServiceProvider.GetService<IPersister>().Fetch(connectionCode, procedure, timeout, parameters ?? new DataMap());
            using (CollectionChangedBatch())
                foreach (var row in rows) Add(getChild(row));
        }

        #endregion

        #region data portal

        protected virtual void DataPortalCreate(object criteria) { }
        protected virtual void DataPortalFetch(object criteria) => throw new NotSupportedException(GetType().Name + " has no fetch.");
        protected virtual void DataPortalUpdate() => throw new NotSupportedException(GetType().Name + " has no update.");

        void IDataPortalTarget.PortalCreate(object criteria) => DataPortalCreate(criteria);
        void IDataPortalTarget.PortalFetch(object criteria) => DataPortalFetch(criteria);
        void IDataPortalTarget.PortalUpdate() => DataPortalUpdate();
        void IDataPortalTarget.PortalExecute() => throw new NotSupportedException();

        public virtual TList Save()
        {
            if (!IsValid) throw new ValidationException(GetType().Name + ": an item is not valid.");
            return DataPortal.Update((TList)this);
        }

        protected virtual void OnGetState(SerializationInfo info) { }
        protected virtual void OnSetState(SerializationInfo info) { }

        #endregion
    }
}
