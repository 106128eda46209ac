/*
 * Loads one page of WorkTerm rows by running the stored procedure pWorkTerm_BELSADEX_S, filtered
 * by work type, vehicle kind, tyre dimension, time window, terms count and branch, and keeps the
 * overall row count it returns. Callers use the callback Get, the synchronous Get or GetAsync, and
 * each of these wraps its arguments in Criteria. The data portal routes that criteria to
 * DataPortalFetch and then to Fetch, while the synchronous Get calls Fetch in place when it is
 * already on the server. Fetch fills the list through WorkTerm.Get and stores the TotalCount
 * output in _totalCount, which OnGetState and OnSetState carry across serialization.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.BELSADEX.Sale
{
    [Serializable]
    public sealed class WorkTermCollection : BusinessListBase<WorkTermCollection, WorkTerm>
    {
        /// <summary>
        /// Int32.MinValue marks a count that was never loaded, as for a list made by Empty; after a
        /// fetch the field holds the procedure's TotalCount output.
        /// </summary>
        int _totalCount = Int32.MinValue;
        public int TotalCount
        {
            get { return _totalCount; }
        }

        /// <summary>
        /// Carries the nine filter and paging values from a Get overload to Fetch, including across
        /// the data portal; each property is set once, in the constructor, through a private
        /// setter.
        /// </summary>
        [Serializable]
        sealed class Criteria : CriteriaBase<Criteria>
        {
            static IPropertyInfo<Int32> IDWorkTypeProperty = RegisterProperty<Int32>(p => p.IDWorkType);
            static IPropertyInfo<Int32> IDVehicleKindProperty = RegisterProperty<Int32>(p => p.IDVehicleKind);
            static IPropertyInfo<Int32> TyreDimensionProperty = RegisterProperty<Int32>(p => p.TyreDimension);
            static IPropertyInfo<DateTime> DateTimeFromProperty = RegisterProperty<DateTime>(p => p.DateTimeFrom);
            static IPropertyInfo<DateTime> DateTimeTillProperty = RegisterProperty<DateTime>(p => p.DateTimeTill);
            static IPropertyInfo<Int32> TermsCountProperty = RegisterProperty<Int32>(p => p.TermsCount);
            static IPropertyInfo<Int32> PageProperty = RegisterProperty<Int32>(p => p.Page);
            static IPropertyInfo<Int32> PageSizeProperty = RegisterProperty<Int32>(p => p.PageSize);
            static IPropertyInfo<Int32> IDBranchProperty = RegisterProperty<Int32>(p => p.IDBranch);

            public Int32 IDWorkType
            {
                get { return ReadProperty<Int32>(IDWorkTypeProperty); }
                private set { LoadProperty<Int32>(IDWorkTypeProperty, value); }
            }
            public Int32 IDVehicleKind
            {
                get { return ReadProperty<Int32>(IDVehicleKindProperty); }
                private set { LoadProperty<Int32>(IDVehicleKindProperty, value); }
            }
            public Int32 TyreDimension
            {
                get { return ReadProperty<Int32>(TyreDimensionProperty); }
                private set { LoadProperty<Int32>(TyreDimensionProperty, value); }
            }
            public DateTime DateTimeFrom
            {
                get { return ReadProperty<DateTime>(DateTimeFromProperty); }
                private set { LoadProperty<DateTime>(DateTimeFromProperty, value); }
            }
            public DateTime DateTimeTill
            {
                get { return ReadProperty<DateTime>(DateTimeTillProperty); }
                private set { LoadProperty<DateTime>(DateTimeTillProperty, value); }
            }
            public Int32 TermsCount
            {
                get { return ReadProperty<Int32>(TermsCountProperty); }
                private set { LoadProperty<Int32>(TermsCountProperty, value); }
            }
            public Int32 Page
            {
                get { return ReadProperty<Int32>(PageProperty); }
                private set { LoadProperty<Int32>(PageProperty, value); }
            }
            public Int32 PageSize
            {
                get { return ReadProperty<Int32>(PageSizeProperty); }
                private set { LoadProperty<Int32>(PageSizeProperty, value); }
            }
            public Int32 IDBranch
            {
                get { return ReadProperty<Int32>(IDBranchProperty); }
                private set { LoadProperty<Int32>(IDBranchProperty, value); }
            }


            /// <summary>
            /// The arguments are stored as given, with no range checks, and Page and PageSize reach
            /// the procedure unchanged.
            /// </summary>
            public Criteria(Int32 idWorkType, Int32 idVehicleKind, Int32 tyreDimension, DateTime dateTimeFrom, DateTime dateTimeTill, Int32 termsCount, Int32 page, Int32 pageSize, Int32 idBranch)
            {
                IDWorkType = idWorkType;
                IDVehicleKind = idVehicleKind;
                TyreDimension = tyreDimension;
                DateTimeFrom = dateTimeFrom;
                DateTimeTill = dateTimeTill;
                TermsCount = termsCount;
                Page = page;
                PageSize = pageSize;
                IDBranch = idBranch;
            }

            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }
        }

        /// <summary>
        /// The returned list has no rows and its TotalCount is Int32.MinValue, because nothing was
        /// fetched.
        /// </summary>
        public static WorkTermCollection Empty()
        {
            return new WorkTermCollection();
        }


        /// <summary>
        /// This method returns at once and the result arrives later through the callback. It always
        /// goes through the data portal, without the server check that the synchronous Get makes.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<WorkTermCollection>> callback, Int32 idWorkType, Int32 idVehicleKind, Int32 tyreDimension, DateTime dateTimeFrom, DateTime dateTimeTill, Int32 termsCount, Int32 page, Int32 pageSize, Int32 idBranch)
        {
            DataPortal.BeginFetch<WorkTermCollection>(new Criteria(idWorkType, idVehicleKind, tyreDimension, dateTimeFrom, dateTimeTill, termsCount, page, pageSize, idBranch), callback);
        }

        public static WorkTermCollection Get(Int32 idWorkType, Int32 idVehicleKind, Int32 tyreDimension, DateTime dateTimeFrom, DateTime dateTimeTill, Int32 termsCount, Int32 page, Int32 pageSize, Int32 idBranch)
        {
            return Get(new Criteria(idWorkType, idVehicleKind, tyreDimension, dateTimeFrom, dateTimeTill,  termsCount, page, pageSize, idBranch));
        }

        /// <summary>
        /// On the server Fetch runs directly on a new list; elsewhere DataPortal.Fetch takes the
        /// criteria and ends in DataPortalFetch.
        /// </summary>
        static WorkTermCollection Get(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                WorkTermCollection result = new WorkTermCollection();
                result.Fetch(criteria);
                return result;
            }


            return DataPortal.Fetch<WorkTermCollection>(criteria);
        }

        /// <summary>
        /// Like the callback Get, this always uses the data portal, but it returns a Task for the
        /// fetched list.
        /// </summary>
        public static Task<WorkTermCollection> GetAsync(Int32 idWorkType, Int32 idVehicleKind, Int32 tyreDimension, DateTime dateTimeFrom, DateTime dateTimeTill, Int32 termsCount, Int32 page, Int32 pageSize, Int32 idBranch)
        {
            return DataPortal.FetchAsync<WorkTermCollection>(new Criteria(idWorkType, idVehicleKind, tyreDimension, dateTimeFrom, dateTimeTill, termsCount, page, pageSize, idBranch));
        }

        WorkTermCollection()
        {
        }

        WorkTermCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        protected override void OnGetState(SerializationInfo info)
        {
            base.OnGetState(info);

            // The count is written only once it has been loaded. A deserialized list starts at
            // Int32.MinValue from the field initializer. So an Empty list sent across keeps a
            // TotalCount of Int32.MinValue, while a fetched list with a count of 42 arrives with
            // 42.
            if (this._totalCount != Int32.MinValue)
            {
                info.AddValue("_totalCount", this._totalCount);
            }

        }

        protected override void OnSetState(SerializationInfo info)
        {
            base.OnSetState(info);

            // Checking the name set first lets state without _totalCount load without error; in
            // that case the field keeps its initial Int32.MinValue.
            if (info.GetNameSet().Contains("_totalCount"))
            {
                this._totalCount = info.GetValue<Int32>("_totalCount");
            }
        }

        void Fetch(Criteria criteria)
        {
            // The ten entries, nine inputs plus the TotalCount output, match the 10 given to the
            // constructor. The output slot is typed Int32 and starts as null.
            DataMap parameters = new DataMap(10)
            .Add("IDWorkType", criteria.IDWorkType)
            .Add("IDVehicleKind", criteria.IDVehicleKind)
            .Add("TyreDimension", criteria.TyreDimension)
            .Add("DateTimeFrom", criteria.DateTimeFrom)
            .Add("DateTimeTill", criteria.DateTimeTill)
            .Add("TermsCount", criteria.TermsCount)
            .Add("Page", criteria.Page)
            .Add("PageSize", criteria.PageSize)
            .Add("IDBranch", criteria.IDBranch)
            .Add(new DataMapping("TotalCount", typeof(Int32)), null);

            // Each returned row is passed to WorkTerm.Get to build a WorkTerm.
            base.Fetch("pWorkTerm_BELSADEX_S", parameters, WorkTerm.Get);

            // The procedure must set TotalCount, because the unboxing cast needs a boxed Int32
            // there and throws if the entry is still null.
            this._totalCount = (Int32)parameters["TotalCount"];
        }

        protected override void DataPortalFetch(object criteria)
        {
            this.Fetch((Criteria)criteria);
        }
    }
}
