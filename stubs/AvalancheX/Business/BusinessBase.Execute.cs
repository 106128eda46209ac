// Stand-in for the AvalancheX framework: execution of an editable object with criteria (DataPortal.ExecuteAsync(obj, criteria)).
namespace AvalancheX
{
    public interface IExecuteTarget
    {
        void PortalExecute(object criteria);
    }

    public abstract partial class BusinessBase<T> : IExecuteTarget
    {
        protected virtual void DataPortalExecute(object criteria) => throw new System.NotSupportedException(GetType().Name + " has no execute.");
        void IExecuteTarget.PortalExecute(object criteria) => DataPortalExecute(criteria);
    }
}
