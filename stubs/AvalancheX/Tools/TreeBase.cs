// Stand-in for the AvalancheX framework: trees (rows linked by ID and IDParent) and their items.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;

namespace AvalancheX.Tools
{
    /// <summary>An item of a tree: ID, IDParent, Code, Name and IsSelected from the row; Level and ChildItems set by the tree.</summary>
    [Serializable]
    public abstract class TreeBase<T> : BusinessBase<T>, IDialEntry where T : TreeBase<T>
    {
        private static readonly IPropertyInfo<int> IDProperty = RegisterProperty<int>(e => e.ID);
        private static readonly IPropertyInfo<int> IDParentProperty = RegisterProperty<int>(e => e.IDParent);
        protected static readonly IPropertyInfo<string> CodeProperty = RegisterProperty<string>(e => e.Code);
        protected static readonly IPropertyInfo<string> NameProperty = RegisterProperty<string>(e => e.Name);
        protected static readonly IPropertyInfo<bool> IsSelectedProperty = RegisterProperty<bool>(e => e.IsSelected);

        protected TreeBase() { }
        protected TreeBase(DataMap map) { FetchValues(map); MarkOld(); }
        protected TreeBase(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public int ID => ReadProperty(IDProperty);
        public int IDParent => ReadProperty(IDParentProperty);
        public string Code { get => ReadProperty(CodeProperty); set => SetProperty(CodeProperty, value); }
        public string Name { get => ReadProperty(NameProperty); set => SetProperty(NameProperty, value); }
        public object Value => ID;
        public string DisplayText => Name;
        public bool IsSelected { get => ReadProperty(IsSelectedProperty); set => SetProperty(IsSelectedProperty, value); }

        /// <summary>1 for a root, one more for each level below.</summary>
        public int Level { get; internal set; } = 1;
        public List<T> ChildItems { get; } = new List<T>();

        public virtual bool IsSelectable => true;

        /// <summary>Fills the properties from the row; override to add to it.</summary>
        protected new virtual void FetchValues(DataMap map) => base.FetchValues(map);

        /// <summary>Saves the item; the tree's save calls it for each item.</summary>
        protected virtual void Update() { }

        internal void UpdateItem() => Update();
    }

    /// <summary>A tree (or a tree dial): a list of items, each linked to its parent's ChildItems after a fetch.</summary>
    [Serializable]
    public abstract class TreeCollectionBase<T, C> : BusinessListBase<T, C>, IDial
        where T : TreeCollectionBase<T, C>
        where C : TreeBase<C>
    {
        protected TreeCollectionBase() { }
        protected TreeCollectionBase(SerializationInfo info, StreamingContext context) : base(info, context) { }

        [Serializable]
        public class Criteria : CriteriaBase<Criteria>
        {
            private static readonly IPropertyInfo<string> CodeProperty = RegisterProperty<string>(c => c.Code);
            public string Code => ReadProperty(CodeProperty);
            public Criteria(string code) { LoadProperty(CodeProperty, code); }
        }

        /// <summary>Loads the tree of a dial code from p{Code}_S.</summary>
        protected virtual void Fetch(Criteria criteria) => Fetch("p" + criteria.Code + "_S", criteria, GetGetChildMethod());

        protected new void Fetch(string procedure, object criteria, Func<DataMap, C> getChild) { base.Fetch(procedure, criteria, getChild); BuildTree(); }
        protected new void Fetch(string procedure, DataMap parameters, Func<DataMap, C> getChild, int timeout) { base.Fetch(procedure, parameters, getChild, timeout); BuildTree(); }
        protected new void Fetch(string connectionCode, string procedure, int timeout, DataMap parameters, Func<DataMap, C> getChild) { base.Fetch(connectionCode, procedure, timeout, parameters, getChild); BuildTree(); }

        protected override void DataPortalFetch(object criteria) => Fetch((Criteria)criteria);

        protected virtual Func<DataMap, C> GetGetChildMethod() => map => (C)Activator.CreateInstance(typeof(C), BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new object[] { map }, null);

        /// <summary>Saves each item.</summary>
        protected override void DataPortalUpdate() { foreach (var item in this) item.UpdateItem(); }

        public C GetItem(int id) => this.FirstOrDefault(i => i.ID == id);

        /// <summary>The first item whose property has the value, or null.</summary>
        public C GetEntry(string property, object value)
        {
            var p = typeof(C).GetProperties().First(x => x.Name == property);
            object v = DataValue.To(p.PropertyType, value);
            return this.FirstOrDefault(e => Equals(p.GetValue(e), v));
        }

        IDialEntry IDial.GetEntry(string property, object value) => GetEntry(property, value);

        protected void OnPropertyChanged(string propertyName) => OnPropertyChanged(new PropertyChangedEventArgs(propertyName));

        private void BuildTree()
        {
            var byID = new Dictionary<int, C>();
            foreach (var item in this) { item.ChildItems.Clear(); byID[item.ID] = item; }
            foreach (var item in this)
                if (byID.TryGetValue(item.IDParent, out var parent)) parent.ChildItems.Add(item);
            foreach (var root in this.Where(i => !byID.ContainsKey(i.IDParent))) SetLevel(root, 1);
        }

        private static void SetLevel(C item, int level)
        {
            item.Level = level;
            foreach (var child in item.ChildItems) SetLevel(child, level + 1);
        }
    }
}
