using System;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;

using VELVITO.Library.Core;
using VELVITO.Library.Common;
using Resources = BRATEREX.Library.Properties.Resources;
using GpdResources = BRATEREX.Library.GPD.Properties.Resources;

namespace VELVITO.Library.BELSADEX.Contact
{
    /// <summary>
    /// Read-only row of a vehicle's document history; every property has only a getter, so values
    /// enter only through FetchValues from a data map, never through the public API.
    /// </summary>
    [Serializable]
    public sealed class PartnerVehicleFlowItemInfo : BusinessBase<PartnerVehicleFlowItemInfo>
    {
        #region Business methods
        #region properties

        /// <summary> 
        /// Property info for the <see cref="IDFlow" /> property. 
        /// </summary>
        private static readonly IPropertyInfo<int> IDFlowProperty = RegisterProperty<int>(p => p.IDFlow);
        public int IDFlow { get { return this.ReadProperty(IDFlowProperty); } }

        /// <summary> 
        /// Property info for the <see cref="IDDoc" /> property. 
        /// </summary>
        private static readonly IPropertyInfo<int> IDDocProperty = RegisterProperty<int>(p => p.IDDoc);
        public int IDDoc { get { return this.ReadProperty(IDDocProperty); } }

        /// <summary> 
        /// Property info for the <see cref="IDBranch" /> property. 
        /// </summary>
        private static readonly IPropertyInfo<int> IDBranchProperty = 
            RegisterProperty<int>(p => p.IDBranch);
        /// <summary>
        /// IDBranch is filled from the row like the other values; rows from the second data source
        /// carry whatever that procedure returns.
        /// </summary>
        public int IDBranch { get { return this.ReadProperty(IDBranchProperty); } }

        /// <summary> 
        /// Property info for the <see cref="DocNumber" /> property. 
        /// </summary>
        private static readonly IPropertyInfo<string> DocNumberProperty =
            RegisterProperty<string>(p => p.DocNumber, GpdResources.PartnerVehicleFlowItemInfo_DocNumber);
        public string DocNumber { get { return this.ReadProperty(DocNumberProperty); } }

        /// <summary> 
        /// Property info for the <see cref="DocNote" /> property. 
        /// </summary>
        private static readonly IPropertyInfo<string> DocNoteProperty = RegisterProperty<string>(p => p.DocNote,
                                                                                                 GpdResources.PartnerVehicleFlowItemInfo_DocNote);
        public string DocNote { get { return this.ReadProperty(DocNoteProperty); } }

        /// <summary> 
        /// Property info for the <see cref="DocNoteInternal" /> property. 
        /// </summary>
        private static readonly IPropertyInfo<string> DocNoteInternalProperty = RegisterProperty<string>(
            p => p.DocNoteInternal, GpdResources.PartnerVehicleFlowItemInfo_DocNoteInternal);
        public string DocNoteInternal { get { return this.ReadProperty(DocNoteInternalProperty); } }

        /// <summary> 
        /// Property info for the <see cref="DocDate" /> property. 
        /// </summary>
        private static readonly IPropertyInfo<DateTime> DocDateProperty = RegisterProperty<DateTime>(p => p.DocDate,
                                                                                                     Resources.DocData_DocDate);
        public DateTime DocDate { get { return this.ReadProperty(DocDateProperty); } }

        /// <summary> 
        /// Property info for the <see cref="DocKMState" /> property. 
        /// </summary>
        private static readonly IPropertyInfo<int> DocKMStateProperty = 
            RegisterProperty<int>(p => p.DocKMState, Resources.ContactVehicle_KMState);
        /// <summary>
        /// Odometer reading recorded on the document, shown under the shared vehicle odometer
        /// label.
        /// </summary>
        public int DocKMState { get { return this.ReadProperty(DocKMStateProperty); } }

        /// <summary> 
        /// Property info for the <see cref="Amount" /> property. 
        /// </summary>
        private static readonly IPropertyInfo<decimal> AmountProperty = RegisterProperty<decimal>(p => p.Amount, 
                                                                                      GpdResources.PartnerVehicleFlowItemInfo_Amount);
        /// <summary>
        /// Amount, PriceTotalExclVAT and PriceTotalInclVAT are separate columns read as delivered;
        /// nothing here derives one from another.
        /// </summary>
        public decimal Amount { get { return this.ReadProperty(AmountProperty); } }

        /// <summary> 
        /// Property info for the <see cref="IDItem" /> property. 
        /// </summary>
        private static readonly IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem);
        public int IDItem { get { return this.ReadProperty(IDItemProperty); } }

        /// <summary> 
        /// Property info for the <see cref="ItemCode" /> property. 
        /// </summary>
        private static readonly IPropertyInfo<string> ItemCodeProperty
            = RegisterProperty<string>(p => p.ItemCode, GpdResources.PartnerVehicleFlowItemInfo_ItemCode);
        public string ItemCode { get { return this.ReadProperty(ItemCodeProperty); } }

        /// <summary> 
        /// Property info for the <see cref="ItemName" /> property. 
        /// </summary>
        private static readonly IPropertyInfo<string> ItemNameProperty
            = RegisterProperty<string>(p => p.ItemName, GpdResources.PartnerVehicleFlowItemInfo_ItemName);
        public string ItemName { get { return this.ReadProperty(ItemNameProperty); } }

        /// <summary> 
        /// Property info for the <see cref="UnitCode" /> property. 
        /// </summary>
        private static readonly IPropertyInfo<string> UnitCodeProperty = RegisterProperty<string>(p => p.UnitCode,
                                                                                                   Resources.ItemUnit_IDUnit);
        public string UnitCode { get { return this.ReadProperty(UnitCodeProperty); } }

        /// <summary> 
        /// Property info for the <see cref="PriceTotalExclVAT" /> property. 
        /// </summary>
        private static readonly IPropertyInfo<decimal> PriceTotalExclVATProperty = RegisterProperty<decimal>(p => p.PriceTotalExclVAT,
                                                                                                              Resources.StoreInFlow_PriceTotalExclVAT);
        public decimal PriceTotalExclVAT { get { return this.ReadProperty(PriceTotalExclVATProperty); } }

        /// <summary> 
        /// Property info for the <see cref="PriceTotalInclVAT" /> property. 
        /// </summary>
        private static readonly IPropertyInfo<decimal> PriceTotalInclVATProperty = RegisterProperty<decimal>(p => p.PriceTotalInclVAT,
                                                                                                              Resources.Doc_PriceTotalInclVAT);
        public decimal PriceTotalInclVAT { get { return this.ReadProperty(PriceTotalInclVATProperty); } }
        #endregion
        #endregion

        #region Data Access (Factory)

        /// <summary>
        /// Only the owning collection builds items, passing this method as the row factory for each
        /// record a stored procedure returns.
        /// </summary>
        internal static PartnerVehicleFlowItemInfo Get(DataMap map)
        {
            return new PartnerVehicleFlowItemInfo(map);
        }

        private PartnerVehicleFlowItemInfo(DataMap map)
        {
            // A fetched item must leave construction already populated and marked old, so the list
            // treats it as existing data.
            this.Fetch(map);
        }
        #endregion

        #region Data Access - Copy (called from parent)

        /// <summary>
        /// Kept private so items can be created only by Get or by deserialization.
        /// </summary>
        private PartnerVehicleFlowItemInfo()
        {
            // Prevent direct creation
        }

        /// <summary>
        /// Needed because the base supports serialization through this constructor; without it an
        /// item could not be rebuilt after crossing the data portal.
        /// </summary>
        private PartnerVehicleFlowItemInfo(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Method added to allow the de-serialization of the Child business object in SL as well. 
        }

        #endregion

        #region Data Access - Helpers
        private void Fetch(DataMap map)
        {
            // Copies every registered property whose name matches a key in the map; unmatched map
            // entries are skipped by the framework, not by this code.
            this.FetchValues(map);

            // Clears the new and dirty state so loaded rows never count as pending inserts.
            this.MarkOld();
        }

        #endregion
    }
}
