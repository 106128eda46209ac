using System;
using System.Runtime.Serialization;
using AvalancheX;

namespace VELVITO.Library.Contact
{
    /// <summary>
    /// The editable list of work plans (calendar).
    /// </summary>
    [Serializable]
    public abstract class WorkPlanCollectionBase<TList, TItem> : BusinessListBase<TList, TItem>
        where TList : WorkPlanCollectionBase<TList, TItem>
        where TItem : WorkPlan
    {
        private int _busy;

        public bool IsBusy => _busy > 0;

        protected void MarkBusy() => _busy++;

        protected void MarkIdle() => _busy--;

        protected WorkPlanCollectionBase() { }

        protected WorkPlanCollectionBase(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
