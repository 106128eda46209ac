// Stand-in for the AvalancheX framework: lazy loading of a property declared with a base type from a factory of a derived type.
using System;
using System.Threading.Tasks;
using AvalancheX.Business.FieldManager;

namespace AvalancheX
{
    public abstract partial class BusinessBase<T>
    {
        protected Task<TBase> LoadBasePropertyAsync<TBase, P>(IPropertyInfo<TBase> pi, Func<Task<P>> factory) where P : TBase
            => LoadPropertyAsync(pi, async () => (TBase)await factory().ConfigureAwait(false));
    }
}
