/*
 * Holds a branch id, a work-source id and a from/till time range as read-only values, loaded from
 * one DataMap through the internal Get factory.
 */
using System;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;

namespace VELVITO.Library.BELSADEX.Sale
{
  [Serializable]
  public sealed class WorkTerm : BusinessBase<WorkTerm>
  {
    private static IPropertyInfo<int> IDBranchProperty;
    private static IPropertyInfo<int> IDWorkSourceProperty;
    private static IPropertyInfo<DateTime> DateTimeFromProperty;
    private static IPropertyInfo<DateTime> DateTimeTillProperty;

    /// <summary>
    /// The properties have no setters; the only code here that fills them is Fetch.
    /// </summary>
    public int IDBranch
    {
      get
      {
        return this.ReadProperty<int>(WorkTerm.IDBranchProperty);
      }
    }

    public int IDWorkSource
    {
      get
      {
        return this.ReadProperty<int>(WorkTerm.IDWorkSourceProperty);
      }
    }

    public DateTime DateTimeFrom
    {
      get
      {
        return this.ReadProperty<DateTime>(WorkTerm.DateTimeFromProperty);
      }
    }

    public DateTime DateTimeTill
    {
      get
      {
        return this.ReadProperty<DateTime>(WorkTerm.DateTimeTillProperty);
      }
    }

    private WorkTerm(DataMap map)
    {
      this.Fetch(map);
    }

    private WorkTerm()
    {
    }

    private WorkTerm(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
      : base(info, context)
    {
    }

    /// <summary>
    /// Internal factory that builds the term from one map; the map supplies the values FetchValues
    /// copies into the registered properties.
    /// </summary>
    internal static WorkTerm Get(DataMap map)
    {
      return new WorkTerm(map);
    }

    /// <summary>
    /// MarkOld is called only after FetchValues, so the status change happens once the values are
    /// in place.
    /// </summary>
    private void Fetch(DataMap map)
    {
      this.FetchValues(map);
      this.MarkOld();
    }

    /// <summary>
    /// Registers the four properties; their descriptor fields are unset until this runs.
    /// </summary>
    static WorkTerm()
    {
      WorkTerm.IDBranchProperty = RegisterProperty<int>(p => p.IDBranch);
      WorkTerm.IDWorkSourceProperty = RegisterProperty<int>(p => p.IDWorkSource);
      WorkTerm.DateTimeFromProperty = RegisterProperty<DateTime>(p => p.DateTimeFrom);
      WorkTerm.DateTimeTillProperty = RegisterProperty<DateTime>(p => p.DateTimeTill);
    }
  }
}
