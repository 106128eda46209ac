/*
 * A base list of work plans that adds a busy flag. Only derived lists can set it, through
 * MarkBusy, and clear it, through MarkIdle; it is a plain field and raises no change notification.
 */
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
        private bool _busy;

        public bool IsBusy => _busy;

        protected void MarkBusy() => _busy = true;

        protected void MarkIdle() => _busy = false;

        protected WorkPlanCollectionBase() { }

        protected WorkPlanCollectionBase(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
