// Stand-in for the AvalancheX framework: typed fetch and detaching a child's event hooks of a list.
using System;
using System.ComponentModel;
using AvalancheX.Data;

namespace AvalancheX
{
    public abstract partial class BusinessListBase<TList, TItem>
    {
        protected void Fetch<C>(string procedure, DataMap parameters, Func<DataMap, C> getChild) where C : TItem
            => Fetch(null, procedure, -1, parameters, m => (TItem)getChild(m));

        /// <summary>Stops this list from hearing the item's changes (before the item joins another list).</summary>
        protected internal void OnRemoveEventHooks(TItem item)
        {
            if (item is INotifyPropertyChanged n) n.PropertyChanged -= Item_PropertyChanged;
        }
    }
}
