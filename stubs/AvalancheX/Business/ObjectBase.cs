// Stand-in for the AvalancheX framework: the bases of criteria, commands and managed objects.
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Validation;

namespace AvalancheX
{
    /// <summary>What the in-process data portal calls on an object.</summary>
    public interface IDataPortalTarget
    {
        void PortalCreate(object criteria);
        void PortalFetch(object criteria);
        void PortalUpdate();
        void PortalExecute();
    }

}

namespace AvalancheX.Business
{
    /// <summary>Registered properties with plain value storage (criteria, commands, data objects).</summary>
    [Serializable]
    public abstract partial class ManagedObjectBase<T> : IDataPortalTarget, IPropertyValueSource, IParameterSource where T : ManagedObjectBase<T>
    {
        [NonSerialized]
        private FieldDataManager _fieldManager;

        protected ManagedObjectBase() { }
        protected ManagedObjectBase(SerializationInfo info, StreamingContext context) { }

        public FieldDataManager FieldManager => _fieldManager ?? (_fieldManager = new FieldDataManager(GetType()));

        #region registration

        protected static PropertyInfo<P> RegisterProperty<P>(Expression<Func<T, P>> expression, params IPropertyMetadata[] metadata)
            => PropertyRegistry.Register(typeof(T), expression, null, false, default(P), metadata);

        protected static PropertyInfo<P> RegisterProperty<P>(Expression<Func<T, P>> expression, string friendlyName, params IPropertyMetadata[] metadata)
            => PropertyRegistry.Register(typeof(T), expression, friendlyName, false, default(P), metadata);

        protected static PropertyInfo<P> RegisterProperty<P>(Expression<Func<T, P>> expression, string friendlyName, P defaultValue, params IPropertyMetadata[] metadata)
            => PropertyRegistry.Register(typeof(T), expression, friendlyName, true, defaultValue, metadata);

        protected static PropertyInfo<P> RegisterProperty<P>(Expression<Func<T, object>> expression, string friendlyName, params IPropertyMetadata[] metadata)
            => PropertyRegistry.Register(typeof(T), expression, friendlyName, false, default(P), metadata);

        #endregion

        #region values

        protected P ReadProperty<P>(IPropertyInfo<P> pi)
        {
            var f = FieldManager.Get(pi, false);
            return f != null && f.HasValue ? (P)f.Value : pi.DefaultValue;
        }

        protected object ReadProperty(IPropertyInfo pi)
        {
            var f = FieldManager.Get(pi, false);
            return f != null && f.HasValue ? f.Value : pi.DefaultValue;
        }


        protected virtual void LoadProperty<P>(IPropertyInfo<P> pi, P value) => LoadProperty((IPropertyInfo)pi, value);

        protected void LoadProperty(IPropertyInfo pi, object value)
        {
            var f = FieldManager.Get(pi, true);
            f.Value = value;
            f.HasValue = true;
            OnValueLoaded(pi, value);
        }

        internal virtual void OnValueLoaded(IPropertyInfo pi, object value) { }

        object IPropertyValueSource.GetPropertyValue(IPropertyInfo pi) => ReadProperty(pi);

        /// <summary>Fills each fetchable property from the column of its name (or mapping) when the row has it.</summary>
        public virtual void FetchValues(DataMap map)
        {
            foreach (var pi in FieldManager.Properties)
            {
                var fetch = pi.GetMetadata<PropertyMetadata.Fetch>();
                if (fetch != null && !fetch.Enabled) continue;
                string column = pi.GetMetadata<PropertyMetadata.Mapping>()?.Column ?? pi.Name;
                if (!map.TryGetValue(column, out object value)) continue;
                if (fetch?.Converter != null) value = fetch.Converter.ConvertTarget(value);
                LoadProperty(pi, DataValue.To(pi.Type, value));
            }
        }

        /// <summary>The properties as procedure parameters, by name.</summary>
        public DataMap GetParameters() => GetParameters(new DataMap());

        public DataMap GetParameters(DataMap map)
        {
            foreach (var pi in FieldManager.Properties)
                if (!map.ContainsKey(pi.Name)) map.Add(pi.Name, ReadProperty(pi));
            return map;
        }

        #endregion

        #region data portal

        protected virtual void DataPortalCreate(object criteria) { }
        protected virtual void DataPortalFetch(object criteria) => throw new NotSupportedException(GetType().Name + " has no fetch.");
        protected virtual void DataPortalUpdate() => throw new NotSupportedException(GetType().Name + " has no update.");
        protected virtual void DataPortalExecute() => throw new NotSupportedException(GetType().Name + " has no execute.");

        void IDataPortalTarget.PortalCreate(object criteria) => DataPortalCreate(criteria);
        void IDataPortalTarget.PortalFetch(object criteria) => DataPortalFetch(criteria);
        void IDataPortalTarget.PortalUpdate() => PortalUpdateCore();
        void IDataPortalTarget.PortalExecute() => DataPortalExecute();

        internal virtual void PortalUpdateCore() => DataPortalUpdate();

        #endregion

        #region serialization

        protected virtual void OnGetState(SerializationInfo info) { }
        protected virtual void OnSetState(SerializationInfo info) { }

        #endregion
    }

}

namespace AvalancheX
{
    /// <summary>The base of criteria: its properties are the procedure's parameters.</summary>
    [Serializable]
    public abstract class CriteriaBase<T> : ManagedObjectBase<T> where T : CriteriaBase<T>
    {
        protected CriteriaBase() { }
        protected CriteriaBase(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>The base of commands, run by DataPortal.Execute.</summary>
    [Serializable]
    public abstract class CommandBase<T> : ManagedObjectBase<T> where T : CommandBase<T>
    {
        protected CommandBase() { }
        protected CommandBase(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
