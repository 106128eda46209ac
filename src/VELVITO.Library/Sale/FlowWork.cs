/*
 * Loads the planned work rows of one document and removes deleted ones from the database.
 * FlowWorkCollection.Get fetches the rows with pFlowWork_S by document id and turns each into a
 * FlowWork marked old. Only the state of a row can change, through SetIDState. Update writes
 * deletes only; rows still in the list, changed or not, are not saved here.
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
    /// <summary>Planned work of an order (its WorkPlan rows).</summary>
    [Serializable]
    public sealed class FlowWork : BusinessBase<FlowWork>
    {
        private static IPropertyInfo<int> IDWorkPlanProperty = RegisterProperty<int>(p => p.IDWorkPlan);
        public int IDWorkPlan => ReadProperty(IDWorkPlanProperty);

        private static IPropertyInfo<int> IDFlowProperty = RegisterProperty<int>(p => p.IDFlow);
        public int IDFlow => ReadProperty(IDFlowProperty);

        private static IPropertyInfo<int> IDStateProperty = RegisterProperty<int>(p => p.IDState);
        public int IDState => ReadProperty(IDStateProperty);

        private static IPropertyInfo<int> RowNumberProperty = RegisterProperty<int>(p => p.RowNumber);
        public int RowNumber => ReadProperty(RowNumberProperty);

        private static IPropertyInfo<DateTime> DateTimeFromProperty = RegisterProperty<DateTime>(p => p.DateTimeFrom);
        public DateTime DateTimeFrom => ReadProperty(DateTimeFromProperty);

        /// <summary>The state as the closing of the order stored it.</summary>
        public void SetIDState(int idState)
        {
            // The state is loaded as data and then announced with OnPropertyChanged, so listeners
            // see it without it going through SetProperty.
            LoadProperty(IDStateProperty, idState);
            OnPropertyChanged(IDStateProperty);
        }

        internal static FlowWork Get(DataMap row)
        {
            var w = new FlowWork();
            w.FetchValues(row);
            // Rows come from the database, so they are marked old rather than new.
            w.MarkOld();
            return w;
        }

        private FlowWork() { }
        private FlowWork(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public sealed class FlowWorkCollection : BusinessListBase<FlowWorkCollection, FlowWork>
    {
        public int IDDoc { get; set; }

        /// <summary>
        /// IDDoc is only carried along; Get uses the same id as the fetch key.
        /// </summary>
        public static FlowWorkCollection New(int idDoc) => new FlowWorkCollection { IDDoc = idDoc };

        public static FlowWorkCollection Get(int idDoc)
        {
            var c = New(idDoc);
            c.Fetch("pFlowWork_S", new DataMap { { "IDDoc", idDoc } }, FlowWork.Get);
            return c;
        }

        /// <summary>Deletes the removed plans; the plans themselves are saved by WorkPlanUpdate.</summary>
        public void Update()
        {
            // Each removed plan is deleted by its IDWorkPlan. If a delete throws, the list is not
            // cleared, so a later Update repeats the deletes already done.
            foreach (var w in DeletedList)
                ServiceProvider.GetService<IPersister>().Execute("pFlowWork_D", new DataMap { { "IDWorkPlan", w.IDWorkPlan } });
            DeletedList.Clear();
        }

        private FlowWorkCollection() { }
    }
}
