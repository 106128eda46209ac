/*
 * Edits one vehicle work place record built on Core.Contact: work source type, sort order, lists
 * of work type and vehicle kind IDs, a reservation delay and a maximum tyre dimension. New fills a
 * record with defaults and a contact ID taken by decrementing _lastNewIDContact. Get and GetAsync
 * load an existing record by contact ID through pVehicleWorkPlaceEdit_S. DataPortalUpdate wraps
 * Update in a transaction, and Update writes through pVehicleWorkPlaceEdit_IU and reads back
 * Version, plus IDWorkSource for a new record. State changes go separately through
 * IObjectStateUpdate, using the same IDs and Version.
 */
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Services;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;
using VELVITO.Library.Core;
using VELVITO.Library.BELSADEX.Shared;
using BRATEREX.Library.BELSADEX.Properties;

namespace VELVITO.Library.BELSADEX.Contact
{
    [Serializable]
    [RunLocal(DataPortalOperation.All)]
    public sealed class VehicleWorkPlaceEdit : Core.Contact, IObjectStateUpdate
    {
        #region Properties

        /// <summary>
        /// No setter. It carries Insert metadata with an int Output, and Update loads it from the
        /// map after pVehicleWorkPlaceEdit_IU only for a new record.
        /// </summary>
        private static readonly IPropertyInfo<int> IDWorkSourceProperty =
            RegisterProperty<int>(p => (p as VehicleWorkPlaceEdit)!.IDWorkSource, new PropertyMetadata.Insert() { Output = typeof(int) });
        public int IDWorkSource => ReadProperty(IDWorkSourceProperty);

        private static readonly IPropertyInfo<int> IDWorkSourceTypeProperty =
            RegisterProperty<int>(p => (p as VehicleWorkPlaceEdit)!.IDWorkSourceType, Resources.VehicleWorkPlaceEdit_IDWorkSourceType);
        /// <summary>
        /// The setter exists, but CanWriteProperty allows writes only while the record is new.
        /// </summary>
        public int IDWorkSourceType
        {
            get { return ReadProperty(IDWorkSourceTypeProperty); }
            set { SetProperty(IDWorkSourceTypeProperty, value); }
        }

        private static readonly IPropertyInfo<int> SortProperty =
            RegisterProperty<int>(p => (p as VehicleWorkPlaceEdit)!.Sort);
        public int Sort
        {
            get { return ReadProperty(SortProperty); }
            set { SetProperty(SortProperty, value); }
        }


        private static readonly IPropertyInfo<int[]> IDWorkTypeListProperty =
            RegisterProperty<int[]>(p => (p as VehicleWorkPlaceEdit)!.IDWorkTypeList, Resources.VehicleWorkPlaceEdit_IDWorkTypeList);
        public int[] IDWorkTypeList
        {
            get { return ReadProperty(IDWorkTypeListProperty); }
            set
            {
                // A null on either side is turned into an empty array before comparing, so null
                // and an empty list reach the comparer in the same form. SetProperty runs only
                // when the comparer reports the two arrays different.
                if (!ArrayStructuralEqualityComparer<int>.Default.Equals(IDWorkTypeList ?? [], value ?? []))
                    SetProperty(IDWorkTypeListProperty, value);
            }
        }

        private static readonly IPropertyInfo<int[]> IDVehicleKindListProperty =
            RegisterProperty<int[]>(p => (p as VehicleWorkPlaceEdit)!.IDVehicleKindList, Resources.VehicleWorkPlaceEdit_IDVehicleKindList);
        public int[] IDVehicleKindList
        {
            get { return ReadProperty(IDVehicleKindListProperty); }
            set
            {
                // Uses the same null-as-empty comparison as IDWorkTypeList, so the two list
                // setters behave alike.
                if (!ArrayStructuralEqualityComparer<int>.Default.Equals(IDVehicleKindList ?? [], value ?? []))
                    SetProperty(IDVehicleKindListProperty, value);
            }
        }

        private static readonly IPropertyInfo<int> ReservationWorkDaysDelayProperty =
            RegisterProperty<int>(p => (p as VehicleWorkPlaceEdit)!.ReservationWorkDaysDelay, Resources.VehicleWorkPlaceEdit_ReservationWorkDaysDelay);
        public int ReservationWorkDaysDelay
        {
            get { return ReadProperty(ReservationWorkDaysDelayProperty); }
            set { SetProperty(ReservationWorkDaysDelayProperty, value); }
        }

        private static readonly IPropertyInfo<int> MaxTyreDimensionProperty =
            RegisterProperty<int>(p => (p as VehicleWorkPlaceEdit)!.MaxTyreDimension, Resources.VehicleWorkPlaceEdit_MaxTyreDimension);
        public int MaxTyreDimension
        {
            get { return ReadProperty(MaxTyreDimensionProperty); }
            set { SetProperty(MaxTyreDimensionProperty, value); }
        }

        #endregion

        #region Validation Rules
        /// <summary>
        /// Combines this class's rule with the base result. IDWorkSourceType is writable only on a
        /// new record, and every property, that one included, still needs the base to allow the
        /// write.
        /// </summary>
        public override bool CanWriteProperty(string propertyName)
        {
            var result = true;
            if (propertyName == nameof(IDWorkSourceType))
            {
                result = IsNew;
            }


            return result && base.CanWriteProperty(propertyName);
        }

        protected override void AddBusinessRules()
        {
            base.AddBusinessRules();
            // IDWorkSourceType must have a value, and the two values below may not be negative.
            // For example, a ReservationWorkDaysDelay of -1 breaks its rule, while 0 passes.
            ValidationRules.AddRule(AvalancheX.Validation.CommonRules.ValueRequired<int>, new AvalancheX.Validation.RuleArgs(IDWorkSourceTypeProperty));
            ValidationRules.AddRule(AvalancheX.Validation.CommonRules.MinValue<int>, new AvalancheX.Validation.CommonRules.MinValueRuleArgs<int>(ReservationWorkDaysDelayProperty, 0));
            ValidationRules.AddRule(AvalancheX.Validation.CommonRules.MinValue<int>, new AvalancheX.Validation.CommonRules.MinValueRuleArgs<int>(MaxTyreDimensionProperty, 0));
        }

        #endregion

        #region Factory methods

        /// <summary>
        /// On the server the object is created in place; elsewhere DataPortal.Create is asked for
        /// it.
        /// </summary>
        public static VehicleWorkPlaceEdit New()
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var result = new VehicleWorkPlaceEdit();
                result.Create();
                return result;
            }
            else
                return DataPortal.Create<VehicleWorkPlaceEdit>();
        }

        /// <summary>
        /// Gets Object or one of the objects depending of Criteria
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<VehicleWorkPlaceEdit>> callback, int idContact)
        {
            DataPortal.BeginFetch<VehicleWorkPlaceEdit>(new Criteria(idContact), callback);
        }

        /// <summary>
        /// Gets Object or one of the objects depending of Criteria
        /// </summary>
        public static VehicleWorkPlaceEdit Get(int idContact)
        {
            return Get(new Criteria(idContact));
        }

        /// <summary>
        /// Gets Object or one of the objects depending of Criteria
        /// </summary>
        private static VehicleWorkPlaceEdit Get(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var result = new VehicleWorkPlaceEdit();
                result.Fetch(criteria);
                return result;
            }
            else
                return DataPortal.Fetch<VehicleWorkPlaceEdit>(criteria);
        }

        /// <summary>
        /// Gets Object or one of the objects depending of Criteria
        /// </summary>
        public static Task<VehicleWorkPlaceEdit> GetAsync(int idContact)
        {
            return GetAsync(new Criteria(idContact));
        }

        /// <summary>
        /// Gets Object or one of the objects depending of Criteria
        /// </summary>
        private static Task<VehicleWorkPlaceEdit> GetAsync(Criteria criteria)
        {
            // The server branch runs the same synchronous Fetch on a thread-pool task via
            // Task.Run, so both branches hand the caller a Task.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                return Task.Run(() =>
                    {
                        var result = new VehicleWorkPlaceEdit();
                        result.Fetch(criteria);
                        return result;
                    });
            }
            else
                return DataPortal.FetchAsync<VehicleWorkPlaceEdit>(criteria);
        }

        #endregion

        #region Constructors

        private VehicleWorkPlaceEdit()
        { /* Require use of factory methods */ }

        private VehicleWorkPlaceEdit(SerializationInfo info, StreamingContext context)
            :
                base(info, context)
        {
        }
        #endregion

        #region Data Access

        private void Create()
        {
            // The pre-decrement gives each new record an ID one below the one handed out by the
            // previous New call.
            LoadProperty(IDContactProperty, --_lastNewIDContact);
            LoadProperty(IDObjectTypeProperty, (int)Shared.Enums.ObjectType.VehicleWorkPlace);
            LoadProperty(IDStateProperty, (int)Shared.Enums.VehicleWorkPlaceState.New);
            LoadProperty(NameProperty, Resources.VehicleWorkPlaceEdit_NewName);
            // Both lists start as empty arrays rather than null.
            LoadProperty(IDWorkTypeListProperty, System.Array.Empty<int>());
            LoadProperty(IDVehicleKindListProperty, System.Array.Empty<int>());
            // Rules run after the defaults are loaded, so the validation state reflects these
            // starting values.
            CheckRules();
        }

        private void Fetch(Criteria criteria)
        {
            Fetch("pVehicleWorkPlaceEdit_S", criteria);
            // MarkOld comes after loading; Update later tests IsNew to decide whether to read back
            // IDWorkSource.
            MarkOld();
        }

        public override void Update()
        {
            // Nothing is written when the object is not dirty. When IsDirty is true but
            // IsSelfDirty is false, the procedure is skipped and only MarkOld runs.
            if (!IsDirty)
                return;

            if (IsSelfDirty)
            {
                // Passes the current user ID and Version, with Version entered with typeof(int)
                // beside its name. After the call, map["Version"] is cast to int and loaded into
                // VersionProperty.
                DataMap map = new(2)
                {
                    {"IDUser", ApplicationContext.User.Identity.IDUser},
                    {("Version", typeof(int)), Version}
                };

                Update("pVehicleWorkPlaceEdit_IU", map);
                // Checked before the MarkOld at the end, so a new record still takes this branch
                // on this pass.
                if (IsNew)
                {
                    LoadProperty(IDWorkSourceProperty, (int)map["IDWorkSource"]);
                }
                LoadProperty(Core.Contact.VersionProperty, (int)map["Version"]);
            }

            MarkOld();
        }

        protected override void DataPortalCreate(object criteria)
        {
            Create();
        }

        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }

        protected override void DataPortalUpdate()
        {
            // ts.Complete is reached only when Update returns without throwing.
            using (ITransactionScope ts = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                Update();
                ts.Complete();
            }
        }
        #endregion

        /// <summary>
        /// Explicit interface members, reachable only through IObjectStateUpdate. Both pass
        /// IDWorkSource, IDContact, the requested state and the current Version to
        /// VehicleWorkPlaceStateUpdate and return its result.
        /// </summary>
        int IObjectStateUpdate.Execute(int idState)
        {
            return VehicleWorkPlaceStateUpdate.Execute(IDWorkSource, IDContact, idState, Version);
        }
        Task<int> IObjectStateUpdate.ExecuteAsync(int idState)
        {
            return VehicleWorkPlaceStateUpdate.ExecuteAsync(IDWorkSource, IDContact, idState, Version);
        }
    }
}
