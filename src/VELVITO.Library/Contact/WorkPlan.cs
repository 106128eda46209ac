/*
 * Base for a booking of a work source over a time span. A plan gets its ids in one of three ways:
 * from Create, which takes only IDWorkPlan from a Criteria; from a fetched row, through the
 * DataMap constructor and the overridable Fetch; or from MarkAsSaved after a save done elsewhere.
 * The two ids have no public setters, while the work type, source, description and the two times
 * are editable through SetProperty. Fetching and saving are left to derived classes.
 */
using System;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;

namespace VELVITO.Library.Contact
{
    /// <summary>
    /// A plan that books a work source for a time (calendar item).
    /// </summary>
    [Serializable]
    public abstract class WorkPlan : BusinessBase<WorkPlan>
    {
        /// <summary>
        /// The property fields are protected so that derived plans can read and load them directly.
        /// </summary>
        protected static IPropertyInfo<int> IDWorkPlanProperty = RegisterProperty<int>(p => p.IDWorkPlan);
        protected static IPropertyInfo<int> IDWorkRequirementProperty = RegisterProperty<int>(p => p.IDWorkRequirement);
        protected static IPropertyInfo<int> IDWorkTypeProperty = RegisterProperty<int>(p => p.IDWorkType);
        protected static IPropertyInfo<int> IDWorkSourceProperty = RegisterProperty<int>(p => p.IDWorkSource);
        protected static IPropertyInfo<string> DescriptionProperty = RegisterProperty<string>(p => p.Description);
        protected static IPropertyInfo<DateTime> DateTimeFromProperty = RegisterProperty<DateTime>(p => p.DateTimeFrom);
        protected static IPropertyInfo<DateTime> DateTimeTillProperty = RegisterProperty<DateTime>(p => p.DateTimeTill);

        public int IDWorkPlan { get { return ReadProperty(IDWorkPlanProperty); } }

        public int IDWorkRequirement { get { return ReadProperty(IDWorkRequirementProperty); } }

        public int IDWorkType
        {
            get { return ReadProperty(IDWorkTypeProperty); }
            set { SetProperty(IDWorkTypeProperty, value); }
        }

        public int IDWorkSource
        {
            get { return ReadProperty(IDWorkSourceProperty); }
            set { SetProperty(IDWorkSourceProperty, value); }
        }

        public string Description
        {
            get { return ReadProperty(DescriptionProperty); }
            set { SetProperty(DescriptionProperty, value); }
        }

        public DateTime DateTimeFrom
        {
            get { return ReadProperty(DateTimeFromProperty); }
            set { SetProperty(DateTimeFromProperty, value); }
        }

        public DateTime DateTimeTill
        {
            get { return ReadProperty(DateTimeTillProperty); }
            set { SetProperty(DateTimeTillProperty, value); }
        }

        protected WorkPlan() { }

        protected WorkPlan(DataMap map)
        {
            // Fetch is virtual, so a derived override runs here, before the derived constructor's
            // own body has run.
            Fetch(map);
        }

        protected WorkPlan(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Records the ids the save gave and marks the plan as saved.
        /// </summary>
        public void MarkAsSaved(int idWorkPlan, int idWorkRequirement)
        {
            // Both ids are loaded before MarkOld, so the plan is marked saved only once it carries
            // the ids it was given.
            LoadProperty(IDWorkPlanProperty, idWorkPlan);
            LoadProperty(IDWorkRequirementProperty, idWorkRequirement);
            MarkOld();
        }

        protected virtual void Create(Criteria criteria)
        {
            // Only the plan id is taken from the criteria; IDWorkRequirement and the editable
            // values keep their defaults until something else sets them.
            LoadProperty(IDWorkPlanProperty, criteria.IDWorkPlan);
        }

        protected virtual void Fetch(DataMap map)
        {
            FetchValues(map);
        }

        /// <summary>
        /// Being protected, the criteria can be built only by this class and by derived plans.
        /// </summary>
        [Serializable]
        protected sealed class Criteria : CriteriaBase<Criteria>
        {
            private static readonly IPropertyInfo<int> IDWorkPlanProperty = RegisterProperty<int>(p => p.IDWorkPlan);
            public int IDWorkPlan
            {
                get { return ReadProperty(IDWorkPlanProperty); }
                private set { LoadProperty(IDWorkPlanProperty, value); }
            }

            public Criteria(int idWorkPlan)
            {
                IDWorkPlan = idWorkPlan;
            }

            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { }
        }
    }
}
