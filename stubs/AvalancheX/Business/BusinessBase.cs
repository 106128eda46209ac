// Stand-in for the AvalancheX framework: the editable business object (new/dirty/old tracking, rules, notification, persistence helpers).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;
using AvalancheX.Validation;

namespace AvalancheX.Business
{
    public class ChildChangedEventArgs : EventArgs
    {
        public ChildChangedEventArgs(object childObject, PropertyChangedEventArgs propertyArgs, System.Collections.Specialized.NotifyCollectionChangedEventArgs collectionArgs = null)
        {
            ChildObject = childObject;
            PropertyChangedArgs = propertyArgs;
            CollectionChangedArgs = collectionArgs;
        }
        public object ChildObject { get; }
        public PropertyChangedEventArgs PropertyChangedArgs { get; }
        public System.Collections.Specialized.NotifyCollectionChangedEventArgs CollectionChangedArgs { get; }
    }

    /// <summary>What a parent needs of its children.</summary>
    public interface ITrackStatus
    {
        bool IsDirty { get; }
        bool IsValid { get; }
        bool IsNew { get; }
        bool IsReadOnly { get; }
        void SetParent(object parent);
        event EventHandler<ChildChangedEventArgs> ChildChanged;
    }

    /// <summary>Thrown when a fetch finds no row.</summary>
    [Serializable]
    public class DataNotFoundException : AvalancheException
    {
        public DataNotFoundException(string message) : base(message) { }
    }
}

namespace AvalancheX
{
    [Serializable]
    public abstract partial class BusinessBase<T> : ManagedObjectBase<T>, INotifyPropertyChanged, INotifyDataErrorInfo, ITrackStatus
        where T : BusinessBase<T>
    {
        private bool _isNew = true, _isSelfDirty = true, _isDeleted, _rulesAdded, _isReadOnly;
        private int _busy;
        [NonSerialized] private object _parent;
        [NonSerialized] private ValidationRules _validationRules;
        [NonSerialized] private PropertyChangedEventHandler _propertyChanged;
        [NonSerialized] private EventHandler<ChildChangedEventArgs> _childChanged;

        protected BusinessBase() { }
        protected BusinessBase(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #region state

        public bool IsNew => _isNew;
        public bool IsDeleted => _isDeleted;
        public virtual bool IsSelfDirty => _isSelfDirty;
        public virtual bool IsDirty => _isSelfDirty || FieldManager.Values.OfType<ITrackStatus>().Any(c => c.IsDirty);
        public virtual bool IsValid { get { EnsureRules(); return ValidationRules.IsValid && FieldManager.Values.OfType<ITrackStatus>().All(c => c.IsValid); } }
        public virtual bool IsSavable => IsDirty && IsValid && !IsBusy;
        public virtual bool IsBusy => _busy > 0 && ApplicationContext.ExecutionLocation != ApplicationContext.ExecutionLocations.Server; // the busy mark is the caller's, not the server copy's
        public virtual bool IsReadOnly { get => _isReadOnly; set { _isReadOnly = value; OnPropertyChanged(nameof(IsReadOnly)); } }
        public bool SuppressReadOnly { get; set; }
        public object Parent => _parent;

        void ITrackStatus.SetParent(object parent) => _parent = parent;

        protected virtual void MarkOld() { _isNew = false; _isSelfDirty = false; FieldManager.MarkClean(); }
        protected virtual void MarkNew() { _isNew = true; _isDeleted = false; _isSelfDirty = true; }
        protected void MarkClean() { _isSelfDirty = false; FieldManager.MarkClean(); }
        protected void MarkDeleted() { _isDeleted = true; _isSelfDirty = true; }
        internal void MarkAfterSave() { if (_isDeleted) MarkNew(); else MarkOld(); }

        public virtual void Delete() => MarkDeleted();

        /// <summary>Marks the object busy while the block is open.</summary>
        protected IDisposable BusyBlock { get { _busy++; OnPropertyChanged(nameof(IsBusy)); return new Disposer(() => { _busy--; OnPropertyChanged(nameof(IsBusy)); }); } }

        private sealed class Disposer : IDisposable
        {
            private Action _a;
            public Disposer(Action a) { _a = a; }
            public void Dispose() { _a?.Invoke(); _a = null; }
        }

        #endregion

        #region property access

        public virtual bool CanWriteProperty(string propertyName) => !(IsReadOnly || Parent is IList && Parent is ITrackStatus p && p.IsReadOnly) || SuppressReadOnly; // an item of a read-only list is read-only too
        public virtual bool CanExecuteMethod(string methodName) => true;
        public bool CanExecuteMethod(string methodName, bool throwOnFalse)
        {
            bool ok = CanExecuteMethod(methodName);
            if (!ok && throwOnFalse) throw new System.Security.SecurityException("Method " + methodName + " cannot be executed.");
            return ok;
        }

        protected void SetProperty<P>(IPropertyInfo<P> pi, P value) => SetProperty(pi, value, null);

        protected void SetProperty<P>(IPropertyInfo<P> pi, P value, Action<P, P> onChanged)
        {
            if (!CanWriteProperty(pi.Name))
                throw new System.Security.SecurityException("Property " + pi.Name + " cannot be written.");
            P old = ReadProperty(pi);
            if (Equals(old, value) && FieldManager.FieldHasValue(pi)) return;
            var f = FieldManager.Get(pi, true);
            f.Value = value;
            f.HasValue = true;
            f.IsDirty = true;
            if (pi.GetMetadata<PropertyMetadata.TrackStatus>()?.Tracked != false)
                _isSelfDirty = true;
            OnValueLoaded(pi, value);
            onChanged?.Invoke(old, value);
            PropertyHasChanged(pi);
        }

        internal override void OnValueLoaded(IPropertyInfo pi, object value)
        {
            lock (_loading) _loading.Remove(pi);
            if (value is ITrackStatus child)
            {
                child.SetParent(this);
                child.ChildChanged -= Child_ChildChanged;
                child.ChildChanged += Child_ChildChanged;
            }
            if (value is INotifyPropertyChanged npc && value is ITrackStatus)
            {
                npc.PropertyChanged -= Child_PropertyChanged;
                npc.PropertyChanged += Child_PropertyChanged;
            }
            if (value is System.Collections.Specialized.INotifyCollectionChanged ncc)
            {
                ncc.CollectionChanged -= Child_CollectionChanged;
                ncc.CollectionChanged += Child_CollectionChanged;
            }
        }

        private void Child_ChildChanged(object sender, ChildChangedEventArgs e) => OnChildChanged(e);
        private void Child_PropertyChanged(object sender, PropertyChangedEventArgs e) => OnChildChanged(new ChildChangedEventArgs(sender, e));
        private void Child_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) => OnChildChanged(new ChildChangedEventArgs(sender, null, e));

        /// <summary>Runs the property's rules (and its dependents') and raises PropertyChanged.</summary>
        protected virtual void PropertyHasChanged(IPropertyInfo pi)
        {
            EnsureRules();
            ValidationRules.CheckRules(pi.Name);
            OnErrorsChanged(pi.Name);
            OnPropertyChanged(pi);
        }

        #endregion

        #region rules

        public ValidationRules ValidationRules { get { if (_validationRules == null) { _validationRules = new ValidationRules(this); EnsureRules(); } return _validationRules; } }

        private void EnsureRules()
        {
            if (_rulesAdded) return;
            _rulesAdded = true;
            AddBusinessRules();
        }

        protected virtual void AddBusinessRules() { }

        /// <summary>Runs every rule.</summary>
        protected void CheckRules() { EnsureRules(); ValidationRules.CheckRules(); OnPropertyChanged(nameof(IsValid)); }

        public IEnumerable<BrokenRule> BrokenRulesCollection { get { EnsureRules(); return ValidationRules.BrokenRules; } }

        public bool HasErrors => !IsValid;
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        IEnumerable INotifyDataErrorInfo.GetErrors(string propertyName) => GetErrors(propertyName);
        protected virtual IEnumerable GetErrors(string propertyName)
        {
            EnsureRules();
            var e = ValidationRules.GetError(propertyName);
            return e == null ? new string[0] : new[] { e };
        }
        protected virtual void OnErrorsChanged(string propertyName) => ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));

        #endregion

        #region notification

        public event PropertyChangedEventHandler PropertyChanged { add => _propertyChanged += value; remove => _propertyChanged -= value; }
        public event EventHandler<ChildChangedEventArgs> ChildChanged { add => _childChanged += value; remove => _childChanged -= value; }

        protected virtual void OnPropertyChanged(string propertyName) => _propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        protected virtual void OnPropertyChanged(IPropertyInfo propertyInfo) => OnPropertyChanged(propertyInfo.Name);

        protected void OnPropertyChanged(Expression<Func<T, object>> property)
        {
            Expression body = property.Body;
            while (body is UnaryExpression u) body = u.Operand;
            OnPropertyChanged(((MemberExpression)body).Member.Name);
        }

        protected virtual void OnChildChanged(ChildChangedEventArgs e)
        {
            _childChanged?.Invoke(this, e);
            OnPropertyChanged(nameof(IsDirty));
        }

        #endregion

        #region lazy loading

        /// <summary>True when the property has no value yet or was reset to null (and is not loading).</summary>
        protected bool ShouldLoadPropertyAsync<P>(IPropertyInfo<P> pi)
        {
            lock (_loading) return (!FieldManager.FieldHasValue(pi) || ReadProperty((IPropertyInfo)pi) == null) && !_loading.ContainsKey(pi);
        }

        /// <summary>The running load of each property; a value loaded or set meanwhile ends its claim, so its result is dropped.</summary>
        [NonSerialized] private Dictionary<IPropertyInfo, object> _loading = new Dictionary<IPropertyInfo, object>();

        protected async Task<P> LoadPropertyAsync<P>(IPropertyInfo<P> pi, Func<Task<P>> factory)
        {
            var load = new object();
            using (BusyBlock)
            using (new Disposer(() => { lock (_loading) if (_loading.TryGetValue(pi, out var l) && l == load) _loading.Remove(pi); }))
            {
                lock (_loading) _loading[pi] = load;
                P value = await factory().ConfigureAwait(false);
                lock (_loading)
                {
                    if (!_loading.TryGetValue(pi, out var l) || l != load) return value;
                    LoadProperty(pi, value);
                }
                OnPropertyChanged(pi);
                return value;
            }
        }

        #endregion

        #region persistence helpers

        /// <summary>Loads the first row of the procedure; throws DataNotFoundException when there is none.</summary>
        protected void Fetch(string procedure, object criteria)
        {
            if (!TryFetch(procedure, criteria)) throw new DataNotFoundException(GetType().Name + ": no row from " + procedure + ".");
        }

        protected bool TryFetch(string procedure, object criteria)
        {
            DataMap map = criteria as DataMap ?? (criteria as IParameterSource)?.GetParameters() ?? new DataMap();
            var rows = ServiceProvider.GetService<IPersister>().Fetch(null, procedure, -1, map);
            if (rows.Length == 0) return false;
            FetchValues(rows[0]);
            return true;
        }

        protected void Update(string procedure) => Update(procedure, null);

        /// <summary>
        /// Runs the procedure with the properties that take part in an insert (new object) or an update,
        /// plus the extra parameters; output properties are read back.
        /// </summary>
        protected void Update(string procedure, DataMap extra)
        {
            var map = new DataMap();
            var outputs = new List<IPropertyInfo>();
            foreach (var pi in FieldManager.Properties)
            {
                if (map.ContainsKey(pi.Name) || (extra != null && extra.ContainsKey(pi.Name))) continue;
                Type output;
                if (IsNew)
                {
                    var m = pi.GetMetadata<PropertyMetadata.Insert>();
                    if (m != null && !m.Enabled) continue;
                    output = m?.Output;
                }
                else
                {
                    var m = pi.GetMetadata<PropertyMetadata.Update>();
                    if (m != null && !m.Enabled) continue;
                    output = m?.Output;
                }
                if (output != null) { map.Add(new DataMapping(pi.Name, output), ReadProperty(pi)); outputs.Add(pi); }
                else map.Add(pi.Name, ReadProperty(pi));
            }
            if (extra != null) foreach (var kv in extra) map.Add(kv.Key, kv.Value);
            ServiceProvider.GetService<IPersister>().Execute(procedure, map);
            foreach (var pi in outputs) LoadProperty(pi, DataValue.To(pi.Type, map[pi.Name]));
            if (extra != null) foreach (var kv in map.Where(k => k.Key.IsOutput).ToList()) extra[kv.Key.Name] = kv.Value;
        }

        public virtual T Save()
        {
            if (IsBusy) throw new InvalidOperationException("The object is busy.");
            if (!IsValid && !IsDeleted) throw new ValidationException(string.Join(" ", BrokenRulesCollection.Select(b => b.Description)));
            return DataPortal.Update((T)this);
        }

        internal override void PortalUpdateCore()
        {
            if (IsDeleted) DataPortalDeleteSelf();
            else DataPortalUpdate();
        }

        protected virtual void DataPortalDeleteSelf() => throw new NotSupportedException(GetType().Name + " has no delete.");

        #endregion

        /// <summary>The dial of the given code (for display texts of codes).</summary>
        protected AvalancheX.Tools.IDial GetContainerDial(string code) => ToolSupport.GetDial(code);
    }

    /// <summary>Anything whose properties can be sent as parameters.</summary>
    public interface IParameterSource
    {
        DataMap GetParameters();
    }

    [Serializable]
    public class ValidationException : AvalancheException
    {
        public ValidationException(string message) : base(message) { }
    }
}
