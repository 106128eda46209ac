/*
 * Tracks the mechanics assigned to order lines and writes their inserts and deletes. A mechanic
 * added in memory can hold a reference to its order line, because a line not saved yet has only a
 * negative temporary id. Execute copies the line's current id just before calling the procedure.
 * The collection's Update therefore needs the order's lines saved first. It deletes removed
 * mechanics, then inserts new ones, skipping those whose line was taken out of the order.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;

namespace VELVITO.Library.Sale
{
    /// <summary>A mechanic (work source) of an order line.</summary>
    [Serializable]
    public sealed class FlowWorkSource : BusinessBase<FlowWorkSource>
    {
        private static IPropertyInfo<int> IDFlowProperty = RegisterProperty<int>(p => p.IDFlow);
        public int IDFlow => ReadProperty(IDFlowProperty);

        private static IPropertyInfo<int> IDWorkSourceProperty = RegisterProperty<int>(p => p.IDWorkSource);
        public int IDWorkSource => ReadProperty(IDWorkSourceProperty);

        /// <summary>The line of the order, whose id is taken when the mechanic is saved (a new line has its id only then).</summary>
        [NonSerialized]
        private OrderOutFlow _flow;

        /// <summary>
        /// The line reference may be null; IDFlow then stays the id given here.
        /// </summary>
        internal static FlowWorkSource New(int idFlow, int idWorkSource, OrderOutFlow flow)
        {
            var w = new FlowWorkSource();
            w.LoadProperty(IDFlowProperty, idFlow);
            w.LoadProperty(IDWorkSourceProperty, idWorkSource);
            w._flow = flow;
            return w;
        }

        internal static FlowWorkSource Get(DataMap row)
        {
            var w = new FlowWorkSource();
            w.FetchValues(row);
            w.MarkOld();
            return w;
        }

        /// <summary>Whether the line was removed from the order before it was saved (its mechanic is then not saved).</summary>
        internal bool IsOfRemovedFlow(OrderOut order) => _flow != null && order != null && !order.FlowCollection.Contains(_flow);

        /// <summary>
        /// With a line reference, IDFlow is refreshed first, so a mechanic of a line saved in the
        /// same pass gets that line's database id instead of the negative one. All properties go to
        /// the procedure through GetParameters, and the mechanic is marked old afterwards, after a
        /// delete too.
        /// </summary>
        internal void Execute(string procedure)
        {
            if (_flow != null)
                LoadProperty(IDFlowProperty, _flow.ID);
            ServiceProvider.GetService<IPersister>().Execute(procedure, GetParameters());
            MarkOld();
        }

        private FlowWorkSource() { }
        private FlowWorkSource(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public sealed class FlowWorkSourceCollection : BusinessListBase<FlowWorkSourceCollection, FlowWorkSource>
    {
        public FlowWorkSource AddNew(int idFlow, int idWorkSource)
        {
            if (IsReadOnly) throw new InvalidOperationException();
            // The line is looked up in the parent order by id. Without an OrderOut parent, or with
            // no matching line, the reference is null and idFlow is used as it is.
            var w = FlowWorkSource.New(idFlow, idWorkSource, (Parent as OrderOut)?.FlowCollection.FirstOrDefault(f => f.ID == idFlow));
            Add(w);
            return w;
        }

        public static FlowWorkSourceCollection New() => new FlowWorkSourceCollection();

        public static FlowWorkSourceCollection Get(int idDoc)
        {
            var c = New();
            c.Fetch("pFlowWorkSource_S", new DataMap { { "IDDoc", idDoc } }, FlowWorkSource.Get);
            return c;
        }

        public void Update()
        {
            // Deletes run before inserts and go through Execute too, so they also refresh IDFlow
            // from a held line.
            foreach (var w in DeletedList) w.Execute("pFlowWorkSource_D");
            DeletedList.Clear();
            // Only new mechanics are written; ones already saved are never updated. A new mechanic
            // of a removed line is skipped but stays in the list, still new.
            foreach (var w in this.Where(i => i.IsNew && !i.IsOfRemovedFlow(Parent as OrderOut))) w.Execute("pFlowWorkSource_I");
        }

        private FlowWorkSourceCollection() { }
    }
}
