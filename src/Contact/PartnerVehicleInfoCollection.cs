/*
 * Holds partner vehicle items for a set of contacts and loads them through the data portal.
 * Callers start from the static Get or GetAsync, passing contact ids and an optional owner id.
 * Both wrap these values in a Criteria object. The portal route ends in DataPortalFetch and then
 * the private Fetch, which fills the list from a stored procedure and builds each row with
 * PartnerVehicleInfo.Get.
 */
using System;
using AvalancheX;
using AvalancheX.Transport.Client;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using AvalancheX.Data;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using System.Threading.Tasks;

namespace VELVITO.Library.BELSADEX.Contact
{
  /// <summary>
  /// Partner vehicles collection
  /// </summary>
  [Serializable]
  public sealed class PartnerVehicleInfoCollection : BusinessListBase<PartnerVehicleInfoCollection, PartnerVehicleInfo>
  {
    /// <summary>
    /// Carries the contact id list and owner id to the fetch code.
    /// </summary>
    [Serializable]
    private sealed class Criteria : CriteriaBase<Criteria>
    {
      private static IPropertyInfo<int[]> IDContactListProperty = RegisterProperty<int[]>(p => p.IDContactList);
      public int[] IDContactList
      {
        get { return ReadProperty(IDContactListProperty); }
        private set { LoadProperty(IDContactListProperty, value); }
      }

      private static IPropertyInfo<int> IDOwnerProperty = RegisterProperty<int>(p => p.IDOwner);
      public int IDOwner
      {
        get { return ReadProperty(IDOwnerProperty); }
        private set { LoadProperty(IDOwnerProperty, value); }
      }

      public Criteria(int[] idContactList, int idOwner)
      {
        IDContactList = idContactList;
        IDOwner = idOwner;
      }

      /// <summary>
      /// Serialization constructor, so the criteria can be rebuilt from a SerializationInfo.
      /// </summary>
      public Criteria(SerializationInfo info, StreamingContext context)
        : base(info, context)
      { }
    }
    /// <summary>
    /// UnSelect all partner vehicles
    /// </summary>
    public void UnselectAll()
    {
      foreach (var pVehicle in this)
      {
        // Only items that are currently selected are changed.
        if (pVehicle.IsSelected)
        {
          pVehicle.IsSelected = false;
        }
      }
    }
    /// <summary>
    /// Add new select vehicle
    /// </summary>
    /// <param name="idPartner">Int</param>
    /// <param name="idContact">Int</param>
    /// <param name="contactName">String</param>
    /// <param name="isSelected">Bool</param>
    /// <returns>PartnerVehicleInfo</returns>
    public PartnerVehicleInfo AddNew(
      int idPartner, int idContact, string contactName, bool isSelected)
    {
      // An item whose IDContact already exists is returned as is, so the partner, name and
      // selection flag passed in are then ignored.
      var item = this.FirstOrDefault(i => i.IDContact == idContact);
      if (item != null) return item;
      item = PartnerVehicleInfo.New(idPartner, idContact, contactName, isSelected);
      Add(item);
      return item;
    }
    /// <summary>
    /// New empty list
    /// </summary>
    /// <returns>PartnerVehicleInfoCollection</returns>
    public static PartnerVehicleInfoCollection Empty()
    {
      return new PartnerVehicleInfoCollection();
    }
    /// <summary>
    /// Create new list
    /// </summary>
    /// <returns>PartnerVehicleInfoCollection</returns>
    public static PartnerVehicleInfoCollection New()
    {
      return new PartnerVehicleInfoCollection();
    }
    /// <summary>
    /// Get list
    /// <param name="idContactList">Int []</param>
    /// <param name="idOwner">Int</param>
    /// </summary>
    /// <returns>PartnerVehicleInfoCollection</returns>
    public static PartnerVehicleInfoCollection Get(int[] idContactList, int idOwner = int.MinValue)
    {
      // An idOwner left at its default of int.MinValue tells Fetch to use the current user's owner
      // id.
      return Get(new Criteria(idContactList, idOwner));
    }
    /// <summary>
    /// Get list asynchronously
    /// <param name="idContactList">Int []</param>
    /// <param name="idOwner">Int</param>
    /// </summary>
    /// <returns>PartnerVehicleInfoCollection</returns>
    public static async Task<PartnerVehicleInfoCollection> GetAsync(int[] idContactList, int idOwner = int.MinValue)
    {
      return await DataPortal.FetchAsync<PartnerVehicleInfoCollection>(new Criteria(idContactList, idOwner));
    }

    private static PartnerVehicleInfoCollection Get(Criteria criteria)
    {
      // Off the server the call goes through DataPortal. On the server the list is built and
      // filled directly in this process.
      if (ApplicationContext.ExecutionLocation != ApplicationContext.ExecutionLocations.Server)
        return DataPortal.Fetch<PartnerVehicleInfoCollection>(criteria);

      var list = new PartnerVehicleInfoCollection();
      list.Fetch(criteria);
      return list;
    }

    /// <summary>
    /// Private, so instances come only from the static factory methods.
    /// </summary>
    private PartnerVehicleInfoCollection()
    { /* require use of factory method */ }

    private PartnerVehicleInfoCollection(SerializationInfo info, StreamingContext context)
     : base(info, context)
    { }
    
    private void Fetch(Criteria criteria)
    {
      // Example: Get(new[] { 5, 7 }) leaves IDOwner at int.MinValue, so the current user
      // identity's IDOwner is sent instead. IDBranch always comes from the current user.
      var dataMap = new DataMap
      {
        { DataMapping.Parameter("IDContactTable"), criteria.IDContactList },
        { DataMapping.Parameter("IDOwner"), criteria.IDOwner != int.MinValue ? criteria.IDOwner : ApplicationContext.User.Identity.IDOwner },
        { DataMapping.Parameter("IDBranch"), ApplicationContext.User.Identity.IDBranch }
      };
      // Each row from pPartnerVehicleInfo_S is turned into an item by PartnerVehicleInfo.Get.
      Fetch("pPartnerVehicleInfo_S", dataMap, PartnerVehicleInfo.Get);
    }

    protected override void DataPortalFetch(object criteria)
    {
      // The cast throws InvalidCastException if the portal passes anything other than this class's
      // Criteria.
      Fetch((Criteria)criteria);
    }
  }
}
