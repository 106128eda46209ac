// Stand-in for the AvalancheX framework: the list fetch typed by the child factory.
using System;
using AvalancheX.Data;

namespace AvalancheX
{
    public abstract partial class BusinessListBase<TList, TItem>
    {
        protected void Fetch<TChild>(string procedure, DataMap parameters, Func<DataMap, TChild> getChild) where TChild : TItem
            => Fetch(null, procedure, -1, parameters, m => (TItem)getChild(m));
    }
}
