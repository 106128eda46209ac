/*
 * Sends one flow work-plan change for a document through the data portal and runs it in a single
 * transaction, returning the resulting work-plan id and two flags. Execute and ExecuteAsync build
 * the command from their arguments and read the outputs from the instance the portal returns. On
 * the executing side, DataPortalExecute first reads the document's state and version and requires
 * the state to be 0. It then re-reads the live work plan for the requirement and rejects the
 * change if that plan is gone. Only then does it call pFlowWorkPlan_IU, optionally write the note
 * text, and update the Object row with the version read at the start.
 */
using System;
using BRATEREX.Library.GPD.Properties;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;
using System.Threading.Tasks;


namespace VELVITO.Library.BELSADEX.Sale
{
  [Serializable]
  public sealed class WorkPlanUpdate : CommandBase<WorkPlanUpdate>
  {
    /// <summary>
    /// Property descriptors assigned in the static constructor; each public property below keeps
    /// its value through one of them via ReadProperty and LoadProperty, not in a plain field.
    /// </summary>
    private static IPropertyInfo<int> IDDocProperty;
    private static IPropertyInfo<int> IDFlowProperty;
    private static IPropertyInfo<int> IDStateFlowProperty;
    private static IPropertyInfo<int> RowNumberProperty;
    private static IPropertyInfo<int> IDWorkRequirementProperty;
    private static IPropertyInfo<int> IDWorkPlanProperty;
    private static IPropertyInfo<int> IDWorkTypeProperty;
    private static IPropertyInfo<int> IDWorkSourceProperty;
    private static IPropertyInfo<string> WorkCodeProperty;
    private static IPropertyInfo<string> WorkNameProperty;
    private static IPropertyInfo<string> DescriptionProperty;
    private static IPropertyInfo<DateTime> DateTimeFromProperty;
    private static IPropertyInfo<DateTime> DateTimeTillProperty;
    private static IPropertyInfo<string> DocNoteProperty;
    private static IPropertyInfo<bool> ShouldUpdateDocNoteProperty;
    private static IPropertyInfo<bool> HasConflictProperty;
    private static IPropertyInfo<bool> HasMoreFlowWorkPlansProperty;

    /// <summary>
    /// Document id, sent as IDObject when reading state and version and when updating the Object
    /// row, and as IDDoc to both procedures.
    /// </summary>
    public int IDDoc
    {
      get
      {
        return this.ReadProperty<int>(WorkPlanUpdate.IDDocProperty);
      }
      private set
      {
        this.LoadProperty<int>(WorkPlanUpdate.IDDocProperty, value);
      }
    }

    public int IDFlow
    {
      get
      {
        return this.ReadProperty<int>(WorkPlanUpdate.IDFlowProperty);
      }
      private set
      {
        this.LoadProperty<int>(WorkPlanUpdate.IDFlowProperty, value);
      }
    }

    /// <summary>
    /// Sent to pFlowWorkPlan_IU as its IDState parameter; this is separate from the document state
    /// that CheckState tests.
    /// </summary>
    public int IDStateFlow
    {
      get
      {
        return this.ReadProperty<int>(WorkPlanUpdate.IDStateFlowProperty);
      }
      private set
      {
        this.LoadProperty<int>(WorkPlanUpdate.IDStateFlowProperty, value);
      }
    }

    public int RowNumber
    {
      get
      {
        return this.ReadProperty<int>(WorkPlanUpdate.RowNumberProperty);
      }
      private set
      {
        this.LoadProperty<int>(WorkPlanUpdate.RowNumberProperty, value);
      }
    }

    /// <summary>
    /// int.MinValue means no requirement: RefreshIDWorkPlan then skips its lookup and CheckWorkPlan
    /// never throws.
    /// </summary>
    public int IDWorkRequirement
    {
      get
      {
        return this.ReadProperty<int>(WorkPlanUpdate.IDWorkRequirementProperty);
      }
      private set
      {
        this.LoadProperty<int>(WorkPlanUpdate.IDWorkRequirementProperty, value);
      }
    }

    /// <summary>
    /// The caller's value may be replaced twice, first by RefreshIDWorkPlan from the database and
    /// then by the pFlowWorkPlan_IU output; int.MinValue stands for no plan.
    /// </summary>
    public int IDWorkPlan
    {
      get
      {
        return this.ReadProperty<int>(WorkPlanUpdate.IDWorkPlanProperty);
      }
      private set
      {
        this.LoadProperty<int>(WorkPlanUpdate.IDWorkPlanProperty, value);
      }
    }

    public int IDWorkType
    {
      get
      {
        return this.ReadProperty<int>(WorkPlanUpdate.IDWorkTypeProperty);
      }
      private set
      {
        this.LoadProperty<int>(WorkPlanUpdate.IDWorkTypeProperty, value);
      }
    }

    public int IDWorkSource
    {
      get
      {
        return this.ReadProperty<int>(WorkPlanUpdate.IDWorkSourceProperty);
      }
      private set
      {
        this.LoadProperty<int>(WorkPlanUpdate.IDWorkSourceProperty, value);
      }
    }

    public string WorkCode
    {
      get
      {
        return this.ReadProperty<string>(WorkPlanUpdate.WorkCodeProperty);
      }
      private set
      {
        this.LoadProperty<string>(WorkPlanUpdate.WorkCodeProperty, value);
      }
    }

    public string WorkName
    {
      get
      {
        return this.ReadProperty<string>(WorkPlanUpdate.WorkNameProperty);
      }
      private set
      {
        this.LoadProperty<string>(WorkPlanUpdate.WorkNameProperty, value);
      }
    }

    public string Description
    {
      get
      {
        return this.ReadProperty<string>(WorkPlanUpdate.DescriptionProperty);
      }
      private set
      {
        this.LoadProperty<string>(WorkPlanUpdate.DescriptionProperty, value);
      }
    }

    public DateTime DateTimeFrom
    {
      get
      {
        return this.ReadProperty<DateTime>(WorkPlanUpdate.DateTimeFromProperty);
      }
      private set
      {
        this.LoadProperty<DateTime>(WorkPlanUpdate.DateTimeFromProperty, value);
      }
    }

    public DateTime DateTimeTill
    {
      get
      {
        return this.ReadProperty<DateTime>(WorkPlanUpdate.DateTimeTillProperty);
      }
      private set
      {
        this.LoadProperty<DateTime>(WorkPlanUpdate.DateTimeTillProperty, value);
      }
    }

    public string DocNote
    {
      get
      {
        return this.ReadProperty<string>(WorkPlanUpdate.DocNoteProperty);
      }
      private set
      {
        this.LoadProperty<string>(WorkPlanUpdate.DocNoteProperty, value);
      }
    }

    /// <summary>
    /// When false, DocNote is carried but never written.
    /// </summary>
    public bool ShouldUpdateDocNote
    {
      get
      {
        return this.ReadProperty<bool>(WorkPlanUpdate.ShouldUpdateDocNoteProperty);
      }
      private set
      {
        this.LoadProperty<bool>(WorkPlanUpdate.ShouldUpdateDocNoteProperty, value);
      }
    }

    /// <summary>
    /// Output only: set after pFlowWorkPlan_IU when the procedure returns a bool, otherwise left as
    /// it was.
    /// </summary>
    public bool HasConflict
    {
      get
      {
        return this.ReadProperty<bool>(WorkPlanUpdate.HasConflictProperty);
      }
      private set
      {
        this.LoadProperty<bool>(WorkPlanUpdate.HasConflictProperty, value);
      }
    }

    public bool HasMoreFlowWorkPlans
    {
      get
      {
        return this.ReadProperty<bool>(WorkPlanUpdate.HasMoreFlowWorkPlansProperty);
      }
      private set
      {
        this.LoadProperty<bool>(WorkPlanUpdate.HasMoreFlowWorkPlansProperty, value);
      }
    }

    /// <summary>
    /// The only place caller values enter the command; the three outputs are not set here.
    /// </summary>
    private WorkPlanUpdate(int idDoc, int idFlow, int idStateFlow, int rowNumber, int idWorkRequirement, int idWorkPlan, int idWorkType, int idWorkSource, string workCode, string workName, string description, DateTime dateTimeFrom, DateTime dateTimeTill, string docNote, bool shouldUpdateDocNote)
    {
      this.IDDoc = idDoc;
      this.IDFlow = idFlow;
      this.IDStateFlow = idStateFlow;
      this.RowNumber = rowNumber;
      this.IDWorkRequirement = idWorkRequirement;
      this.IDWorkPlan = idWorkPlan;
      this.IDWorkType = idWorkType;
      this.IDWorkSource = idWorkSource;
      this.WorkCode = workCode;
      this.WorkName = workName;
      this.Description = description;
      this.DateTimeFrom = dateTimeFrom;
      this.DateTimeTill = dateTimeTill;
      this.DocNote = docNote;
      this.ShouldUpdateDocNote = shouldUpdateDocNote;
    }

    /// <summary>
    /// Used when the command is rebuilt from serialized form; it only forwards to the base.
    /// </summary>
    private WorkPlanUpdate(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
      : base(info, context)
    {
    }

    /// <summary>
    /// Returns the outputs from the instance DataPortal.Execute hands back, not from the one built
    /// here, which is why the variable is reassigned.
    /// </summary>
    public static (int IDWorkPlan, bool HasConflict, bool HasMoreFlowWorkPlans) Execute(int idDoc, int idFlow, int idStateFlow, int rowNumber, int idWorkRequirement, int idWorkPlan, int idWorkType, int idWorkSource, string workCode, string workName, string description, DateTime dateTimeFrom, DateTime dateTimeTill, string docNote, bool shouldUpdateDocNote)
    {
      WorkPlanUpdate workPlanUpdate = new WorkPlanUpdate(idDoc, idFlow, idStateFlow, rowNumber, idWorkRequirement, idWorkPlan, idWorkType, idWorkSource, workCode, workName, description, dateTimeFrom, dateTimeTill, docNote, shouldUpdateDocNote);
      workPlanUpdate = DataPortal.Execute<WorkPlanUpdate>(workPlanUpdate);
      return (workPlanUpdate.IDWorkPlan, workPlanUpdate.HasConflict, workPlanUpdate.HasMoreFlowWorkPlans);
    }

    /// <summary>
    /// Same flow as Execute, but awaits the portal and reads the outputs from the awaited result.
    /// </summary>
    public static async Task<(int IDWorkPlan, bool HasConflict, bool HasMoreFlowWorkPlans)> ExecuteAsync(int idDoc, int idFlow, int idStateFlow, int rowNumber, int idWorkRequirement, int idWorkPlan, int idWorkType, int idWorkSource, string workCode, string workName, string description, DateTime dateTimeFrom, DateTime dateTimeTill, string docNote, bool shouldUpdateDocNote)
    {
      WorkPlanUpdate workPlanUpdate = new WorkPlanUpdate(idDoc, idFlow, idStateFlow, rowNumber, idWorkRequirement, idWorkPlan, idWorkType, idWorkSource, workCode, workName, description, dateTimeFrom, dateTimeTill, docNote, shouldUpdateDocNote);
      WorkPlanUpdate result = await DataPortal.ExecuteAsync<WorkPlanUpdate>(workPlanUpdate);
      return (result.IDWorkPlan, result.HasConflict, result.HasMoreFlowWorkPlans);
    }

    /// <summary>
    /// Runs before any instance exists and fills every descriptor field above; a new property needs
    /// both a field and a registration line here.
    /// </summary>
    static WorkPlanUpdate()
    {
      WorkPlanUpdate.IDDocProperty = RegisterProperty<int>(p => p.IDDoc);
      WorkPlanUpdate.IDFlowProperty = RegisterProperty<int>(p => p.IDFlow);
      WorkPlanUpdate.IDStateFlowProperty = RegisterProperty<int>(p => p.IDStateFlow);
      WorkPlanUpdate.RowNumberProperty = RegisterProperty<int>(p => p.RowNumber);
      WorkPlanUpdate.IDWorkRequirementProperty = RegisterProperty<int>(p => p.IDWorkRequirement);
      WorkPlanUpdate.IDWorkPlanProperty = RegisterProperty<int>(p => p.IDWorkPlan);
      WorkPlanUpdate.IDWorkTypeProperty = RegisterProperty<int>(p => p.IDWorkType);
      WorkPlanUpdate.IDWorkSourceProperty = RegisterProperty<int>(p => p.IDWorkSource);
      WorkPlanUpdate.WorkCodeProperty = RegisterProperty<string>(p => p.WorkCode);
      WorkPlanUpdate.WorkNameProperty = RegisterProperty<string>(p => p.WorkName);
      WorkPlanUpdate.DescriptionProperty = RegisterProperty<string>(p => p.Description);
      WorkPlanUpdate.DateTimeFromProperty = RegisterProperty<DateTime>(p => p.DateTimeFrom);
      WorkPlanUpdate.DateTimeTillProperty = RegisterProperty<DateTime>(p => p.DateTimeTill);
      WorkPlanUpdate.DocNoteProperty = RegisterProperty<string>(p => p.DocNote);
      WorkPlanUpdate.ShouldUpdateDocNoteProperty = RegisterProperty<bool>(p => p.ShouldUpdateDocNote);
      WorkPlanUpdate.HasConflictProperty = RegisterProperty<bool>(p => p.HasConflict);
      WorkPlanUpdate.HasMoreFlowWorkPlansProperty = RegisterProperty<bool>(p => p.HasMoreFlowWorkPlans);
    }

    /// <summary>
    /// Reads IDState and Version of the document's Object row; if no row matches IDDoc, indexing
    /// rows[0] throws before anything is written.
    /// </summary>
    private (int IDState, int Version) GetObjectData()
    {
      IPersister service = ServiceProvider.GetService<IPersister>();
      DataMapping[] columns = new DataMapping[2]
      {
        ("IDState", typeof (int)),
        ("Version", typeof (int))
      };
      DataMap parameters = new DataMap(1);
      parameters.Add("IDObject", this.IDDoc);
      DataMap[] rows = service.Fetch("SELECT IDState, Version FROM Object WHERE IDObject = @IDObject", "Text", columns, parameters);
      return ((int) rows[0]["IDState"], (int) rows[0]["Version"]);
    }

    /// <summary>
    /// Replaces the caller's IDWorkPlan with the id stored for the requirement, counting only rows
    /// with IDState &gt; -1 and taking the first row returned. Example: if requirement 7 has only a
    /// row at IDState -1, IDWorkPlan becomes int.MinValue.
    /// </summary>
    private void RefreshIDWorkPlan()
    {
      // No requirement given, so the caller's IDWorkPlan is kept as passed.
      if (this.IDWorkRequirement == int.MinValue)
        return;
      IPersister service = ServiceProvider.GetService<IPersister>();
      DataMapping[] columns = new DataMapping[1]
      {
        ("IDWorkPlan", typeof (int))
      };
      DataMap parameters = new DataMap(1);
      parameters.Add("IDWorkRequirement", this.IDWorkRequirement);
      DataMap[] rows = service.Fetch("SELECT IDWorkPlan FROM WorkPlan WHERE IDWorkRequirement = @IDWorkRequirement AND IDState > -1", "Text", columns, parameters);
      this.IDWorkPlan = rows.Length == 0 ? int.MinValue : (int) rows[0]["IDWorkPlan"];
    }

    /// <summary>
    /// Only state 0 is accepted; any other value aborts the transaction before any write.
    /// </summary>
    private void CheckState(int idState)
    {
      if (idState != 0)
        throw new AvalancheException(Resources.DocMustBeOpenedException);
    }

    /// <summary>
    /// Throws when a requirement was given but RefreshIDWorkPlan found no live plan for it. With no
    /// requirement, an int.MinValue IDWorkPlan passes and is sent to the procedure unchanged.
    /// </summary>
    private void CheckWorkPlan()
    {
      if (this.IDWorkPlan == int.MinValue && this.IDWorkRequirement != int.MinValue)
        throw new AvalancheException(Resources.WorkPlanUpdate_WorkPlanDeleted);
    }

    /// <summary>
    /// Calls pFlowWorkPlan_IU with the command's values plus the current user's id, then reads
    /// three values back from the same parameter map.
    /// </summary>
    private void UpdateFlowWorkPlan()
    {
      IPersister service = ServiceProvider.GetService<IPersister>();

      DataMap parameters = new DataMap(16);
      parameters.Add("IDDoc", this.IDDoc);
      parameters.Add("IDUser", ApplicationContext.User.Identity.IDUser);
      parameters.Add("IDFlow", this.IDFlow);
      parameters.Add("RowNumber", this.RowNumber);
      parameters.Add("IDWorkRequirement", this.IDWorkRequirement);
      // Added with an explicit type, like the two null-valued flags below, and read back from the
      // map once the procedure has run.
      parameters.Add(("IDWorkPlan", typeof (int)), this.IDWorkPlan);
      parameters.Add("IDWorkType", this.IDWorkType);
      parameters.Add("Code", this.WorkCode);
      parameters.Add("Name", this.WorkName);
      parameters.Add("Description", this.Description);
      parameters.Add("IDWorkSource", this.IDWorkSource);
      parameters.Add("DateTimeFrom", this.DateTimeFrom);
      parameters.Add("DateTimeTill", this.DateTimeTill);
      parameters.Add("IDState", this.IDStateFlow);
      // Both flags start as typed nulls; whatever the procedure leaves in them feeds HasConflict
      // and HasMoreFlowWorkPlans.
      parameters.Add(("HasConflict", typeof (bool)), null);
      parameters.Add(("HasMoreFlowWorkPlans", typeof (bool)), null);

      service.Execute("pFlowWorkPlan_IU", parameters);
      // Each output is applied only when it has the expected type, so a null leaves the property
      // unchanged; for IDWorkPlan that keeps the refreshed or passed-in id.
      object output = parameters["IDWorkPlan"];
      if (output is int idWorkPlan)
        this.IDWorkPlan = idWorkPlan;
      output = parameters["HasConflict"];
      if (output is bool hasConflict)
        this.HasConflict = hasConflict;
      output = parameters["HasMoreFlowWorkPlans"];
      if (!(output is bool hasMoreFlowWorkPlans))
        return;
      this.HasMoreFlowWorkPlans = hasMoreFlowWorkPlans;
    }

    /// <summary>
    /// Writes DocNote through pDocText_IUD under text type 10010, only when the caller asked for
    /// it.
    /// </summary>
    private void UpdateDocNoteIfRequired()
    {
      if (!this.ShouldUpdateDocNote)
        return;
      DataMap parameters = new DataMap(3);
      parameters.Add("IDDoc", this.IDDoc);
      parameters.Add("IDTextType", 10010);
      parameters.Add("Text", this.DocNote);
      ServiceProvider.GetService<IPersister>().Execute("pDocText_IUD", parameters);
    }

    /// <summary>
    /// Calls pObject_U with the version read at the start of the transaction, so it gets the value
    /// that GetObjectData saw before any of this command's writes.
    /// </summary>
    private void UpdateObject(int version)
    {
      DataMap parameters = new DataMap(3);
      parameters.Add("IDObject", this.IDDoc);
      parameters.Add("IDUser", ApplicationContext.User.Identity.IDUser);
      parameters.Add("Version", version);
      ServiceProvider.GetService<IPersister>().Execute("pObject_U", parameters);
    }

    /// <summary>
    /// The order matters. State and version are read before any write, and the work plan is
    /// refreshed before CheckWorkPlan tests it. UpdateObject comes last with the earlier version.
    /// Complete is reached only if no step throws; otherwise the scope is disposed without being
    /// completed.
    /// </summary>
    protected override void DataPortalExecute()
    {
      using (ITransactionScope transactionScope = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
      {
        var (idState, version) = this.GetObjectData();
        this.CheckState(idState);
        this.RefreshIDWorkPlan();
        this.CheckWorkPlan();
        this.UpdateFlowWorkPlan();
        this.UpdateDocNoteIfRequired();
        this.UpdateObject(version);
        transactionScope.Complete();
      }
    }
  }
}
