// Stand-in for the AvalancheX framework: detaching a child's event hooks of a list.
using System;
using System.ComponentModel;
using AvalancheX.Data;

namespace AvalancheX
{
    public abstract partial class BusinessListBase<TList, TItem>
    {
        /// <summary>Stops this list from hearing the item's changes (before the item joins another list).</summary>
        protected internal void OnRemoveEventHooks(TItem item)
        {
            if (item is INotifyPropertyChanged n) n.PropertyChanged -= Item_PropertyChanged;
            if (item is Business.ITrackStatus c) c.ChildChanged -= Item_ChildChanged;
        }
    }
}
