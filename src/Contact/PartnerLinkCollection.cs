/*
 * Loads and edits the links of one partner to other partners. The three Get… overrides replace the
 * base mapping only for ContactTypeVehicle and send every other contact type to the base class.
 * AddNew uses those overrides to fill in any argument left at its "not given" value. The static
 * factories run Create or Fetch directly on the server and go through DataPortal elsewhere. Fetch
 * stores the partner id that AddNew later gives to each new link. Update saves through the base
 * class and then drops links whose IsVehicleAnotherOwner is set.
 */
#region

using System;
using System.Linq;
using AvalancheX.Data;
using VELVITO.Library.Contact;
using VELVITO.Library.Core;

#endregion

namespace VELVITO.Library.BELSADEX.Contact
{
    /// <summary>
    /// Kolekce entit typu
    /// <see cref="PartnerLink" />
    /// </summary>
    [Serializable]
    public sealed class PartnerLinkCollection : PartnerLinkCollectionBase<PartnerLinkCollection, PartnerLink>, AvalancheX.Business.ObjectLogging.ILogChange
    {
        /// <summary>
        /// ContactTypeVehicle is the only contact type the overrides below handle themselves; the
        /// two internal constants are their results and can be read elsewhere in the assembly.
        /// </summary>
        private const int ContactTypeVehicle = 1200;
        internal const int PartnerTypeVehicle = 3200;
        internal const int PartnerLinkTypeVehicle = 3201;

        /// <summary>
        /// Part of the ILogChange contract: every instance reports the PartnerLink log type,
        /// whatever it holds.
        /// </summary>
        public AvalancheX.Business.ObjectLogging.LogType LogType
        {
            get { return AvalancheX.Business.ObjectLogging.LogType.PartnerLink; }
        }

        /// <summary>
        /// Gives the partner type for a contact type. For example, 1200 (ContactTypeVehicle) gives
        /// 3200 (PartnerTypeVehicle), and any other value gives whatever base.GetPartnerType
        /// returns. AddNew calls this only when idPartnerType is Int32.MinValue.
        /// </summary>
        protected override int GetPartnerType(int idContactType)
        {
            int result;
            switch (idContactType)
            {
                case ContactTypeVehicle:
                    result = PartnerTypeVehicle;
                    break;
                default:
                    result = base.GetPartnerType(idContactType);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Vehicle contacts get PartnerLinkDirection.None and all other contact types use the base
        /// rule. AddNew calls this only when its direction argument is Unknown.
        /// </summary>
        protected override PartnerLinkDirection GetPartnerLinkDirection(int idContactType)
        {
            PartnerLinkDirection retval;
            switch (idContactType)
            {
                case ContactTypeVehicle:
                    retval = PartnerLinkDirection.None;
                    break;
                default:
                    retval = base.GetPartnerLinkDirection(idContactType);
                    break;
            }
            return retval;
        }

        /// <summary>
        /// Vehicle contacts map to link type 3201 (PartnerLinkTypeVehicle) and all others use the
        /// base rule. AddNew calls this only when idPartnerLinkType is Int32.MinValue.
        /// </summary>
        protected override int GetPartnerLinkType(int idContactType)
        {
            int result;
            switch (idContactType)
            {
                case ContactTypeVehicle:
                    result = PartnerLinkTypeVehicle;
                    break;
                default:
                    result = base.GetPartnerLinkType(idContactType);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Int32.MinValue and PartnerLinkDirection.Unknown mean "not given". Each such argument
        /// except idPartnerLink and idOwner is replaced by the matching Get… result for
        /// idContactType. Example: AddNew(1200) builds a link of type 3201 with direction None and
        /// partner type 3200, and passes idPartnerLink and idOwner on as Int32.MinValue. The link
        /// belongs to _idPartner, so Fetch should have run first.
        /// </summary>
        public override PartnerLink AddNew(int idContactType, PartnerLinkDirection direction = PartnerLinkDirection.Unknown,
           int idPartnerLink = Int32.MinValue, int idPartnerLinkType = Int32.MinValue, int idPartnerType = Int32.MinValue, int idOwner = Int32.MinValue)
        {
            var result = PartnerLink.New(_idPartner,
                idPartnerLinkType == Int32.MinValue ? GetPartnerLinkType(idContactType) : idPartnerLinkType,
                idPartnerLink,
                direction == PartnerLinkDirection.Unknown ? GetPartnerLinkDirection(idContactType) : direction,
                idPartnerType == Int32.MinValue ? GetPartnerType(idContactType) : idPartnerType, idContactType, idOwner);

            // The new link is added to this collection before it is returned, so the caller gets
            // the same instance the collection holds.
            Add(result);
            return result;
        }

        /// <summary>Vytvoření nové entity</summary>
        /// <returns>Nová entita</returns>
        public new static PartnerLinkCollection New()
        {
            // On the server the collection is built and initialised in-process; any other location
            // asks DataPortal to create it.
            if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Server)
            {
                var result = new PartnerLinkCollection();
                result.Create();
                return result;
            }
            return AvalancheX.Transport.Client.DataPortal.Create<PartnerLinkCollection>();
        }

        /// <summary>Načtení existující entity</summary>
        /// <param name="callback">Asynchroní callback</param>
        /// <param name="idPartner">Id společnosti</param>
        public static void Get(EventHandler<AvalancheX.Transport.Client.DataPortalResult<PartnerLinkCollection>> callback, int idPartner, PartnerLinkDirection direction)
        {
            // Callback variant: the criteria are built here and the fetch always goes through
            // DataPortal, which passes its result to the callback.
            AvalancheX.Transport.Client.DataPortal.BeginFetch<PartnerLinkCollection>(new Criteria(idPartner, direction), callback);
        }

        /// <summary>Načtení existující entity</summary>
        /// <param name="idPartner">Id společnosti</param>
        /// <returns>Existující entita</returns>
        public static PartnerLinkCollection Get(int idPartner, PartnerLinkDirection direction)
        {
            return Get(new Criteria(idPartner, direction));
        }

        /// <summary>Načtení existující entity</summary>
        /// <param name="criteria">Kriteria</param>
        /// <returns>Existující entita</returns>
        private static PartnerLinkCollection Get(Criteria criteria)
        {
            // On the server Fetch is called directly without a DataPortal round trip; elsewhere
            // DataPortal.Fetch receives the same criteria.
            if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Server)
            {
                var result = new PartnerLinkCollection();
                result.Fetch(criteria);
                return result;
            }
            return AvalancheX.Transport.Client.DataPortal.Fetch<PartnerLinkCollection>(criteria);
        }

        /// <summary>Načtení existující entity</summary>
        /// <param name="idPartner">Id společnosti</param>
        /// <returns>Asynchroní task s výsledkem-existující entitou</returns>
        public static System.Threading.Tasks.Task<PartnerLinkCollection> GetAsync(int idPartner, PartnerLinkDirection direction)
        {
            // Unlike Get, this always goes through DataPortal.FetchAsync, whatever the execution
            // location.
            return AvalancheX.Transport.Client.DataPortal.FetchAsync<PartnerLinkCollection>(new Criteria(idPartner, direction));
        }

        #region Vlastní rozšíření logiky

        #endregion
        #region CSP Části

        #region Konstruktory

        /// <summary>
        /// Private, so instances come only from New, Get or GetAsync.
        /// </summary>
        private PartnerLinkCollection()
        { /* Použijte "ClassName.New" */ }

        private PartnerLinkCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        #endregion

        #region Data Access

        /// <summary>Načtení existující entity</summary>
        /// <param name="criteria">Kriteria</param>
        protected override void Fetch(Criteria criteria)
        {
            // _idPartner is stored before loading because AddNew later gives it to every link it
            // creates.
            _idPartner = criteria.IDPartner;
            // A Direction whose int value is Int32.MinValue is sent as null, and any other
            // direction is sent as the enum value. Each returned row becomes a child through
            // GetGetChildMethod.
            Fetch("pPartnerLink_GPD_S",
                new DataMap {{"IDPartner", _idPartner}, {"Direction", (int)criteria.Direction != Int32.MinValue ? (object)criteria.Direction : null}},
                GetGetChildMethod());
        }

        /// <summary>
        /// Turns each row from pPartnerLink_GPD_S into a PartnerLink through PartnerLink.Get.
        /// </summary>
        protected override Func<DataMap, PartnerLink> GetGetChildMethod()
        {
            return PartnerLink.Get;
        }

        /// <summary>
        /// Aktualizace entity v databázi
        /// </summary>
        public override void Update()
        {
            // The base update runs first, so the links removed below have already been through it.
            base.Update();

            // The removals run inside the CollectionChangedBatch scope, which ends when the using
            // block is disposed.
            using (CollectionChangedBatch())
            {
                // při aktualizaci začne se nově vlastněné auto mazat z kolekce
                foreach (var partner in this.Where(p => p.IsVehicleAnotherOwner).ToArray())
                {
                    // The loop walks a ToArray snapshot so that removing items does not change the
                    // sequence being enumerated. After Remove, the link is also taken out of
                    // DeletedList, so it only leaves this collection and is not kept among the
                    // deleted items.
                    Remove(partner);
                    DeletedList.Remove(partner);
                }
            }
        }

        #endregion
        #endregion

    }
}
