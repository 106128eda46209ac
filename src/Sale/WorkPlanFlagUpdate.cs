/*
 * Sets the work flag of one document on the server, with all steps inside one transaction scope.
 * The command carries the document id and the requested flag, and Execute or ExecuteAsync sends it
 * through the data portal. DataPortalExecute reads the document's state and version and combines
 * the stored flag with the requested one using WorkFlagSupport.SetWorkFlag. It then requires state
 * 0 and runs pOrderOut_GPD_Before_I, pObjectFlag_Reset and pObject_U, in that order, before
 * completing the scope.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;
using BRATEREX.Library.BELSADEX.Doc;

namespace VELVITO.Library.BELSADEX.Sale
{
	/// <summary>
	/// WorkPlanFlagUpdate (command).<br/>
	/// Sets the work flag of a document.
	/// </summary>
	[Serializable]
	public sealed class WorkPlanFlagUpdate : CommandBase<WorkPlanFlagUpdate>
    {
        #region Property Info Fields

        /// <summary>
        /// Registered properties are the command's state, sent with it through the data portal.
        /// </summary>
        private static IPropertyInfo<Int32> IDDocProperty = RegisterProperty<Int32>(p => p.IDDoc);
        private static IPropertyInfo<Int32> WorkFlagProperty = RegisterProperty<Int32>(p => p.WorkFlag);

        #endregion

        #region Property Info Properties

        public Int32 IDDoc
        {
            get { return ReadProperty(IDDocProperty); }
            private set { LoadProperty(IDDocProperty, value); }
        }

		/// <summary>
		/// Kept as an Int32 and cast to DocFlag in DataPortalExecute.
		/// </summary>
		public Int32 WorkFlag
        {
            get { return ReadProperty(WorkFlagProperty); }
            private set{ LoadProperty(WorkFlagProperty, value); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Blocks until the command has run; ExecuteAsync below is the awaitable form.
        /// </summary>
        public static void Execute(Int32 idDoc, Int32 workFlag)
        {
            DataPortal.Execute(new WorkPlanFlagUpdate(idDoc, workFlag));
        }

        public static async Task ExecuteAsync(Int32 idDoc, Int32 workFlag)
        {
	        await DataPortal.ExecuteAsync(new WorkPlanFlagUpdate(idDoc, workFlag));
        }

		#endregion

		#region Ctor

		private WorkPlanFlagUpdate(Int32 idDoc, Int32 workFlag)
        {
            IDDoc = idDoc;
            WorkFlag = workFlag;
        }

        private WorkPlanFlagUpdate()
        { }

        #endregion

		#region Flow Control

		private WorkPlanFlagUpdate(SerializationInfo info, StreamingContext context) : base(info, context)
		{

		}

		#endregion

		#region DataPortal partial methods

		/// <summary>
		/// Reads IDState and Version from the document's Object row. First throws when no row
		/// matches IDDoc, so a missing document ends the command with an exception before anything
		/// is written.
		/// </summary>
		private (Int32 IDState, Int32 Version) GetObjectData()
        {
	        var persister = ServiceProvider.GetService<IPersister>();

			return persister.Fetch("SELECT IDState, Version FROM Object WHERE IDObject = @IDObject", "Text", new DataMapping[]
			                                                                                                {
				                                                                                                ("IDState", typeof(Int32)),
				                                                                                                ("Version", typeof(Int32)),
			                                                                                                }, new DataMap(1)
			                                                                                                   {
				                                                                                                   {"IDObject", IDDoc},
			                                                                                                   }, -1)
			                   .Select(i =>
			                    (
				                    (Int32)i["IDState"],
				                    (Int32)i["Version"]
			                    ))
			                   .First();
        }

        private void CheckState(Int32 idState)
        {
	        // Any state other than 0 stops the command with a warning-only exception whose message
	        // comes from the DocMustBeOpenedException resource.
	        if (idState != 0)
	        {
		        throw new AvalancheException(BRATEREX.Library.GPD.Properties.Resources.DocMustBeOpenedException, AvalancheX.ExceptionReportMode.WarningOnly);
	        }
        }

        private Int32 GetObjectFlag()
        {
	        var rows = ServiceProvider.GetService<IPersister>()
	                                  .Fetch("SELECT Flag FROM ObjectFlag WHERE IDObject = @IDObject", "Text", new DataMapping[] {("Flag", typeof(Int32))}, new DataMap(1) {{"IDObject", IDDoc},}, -1);
	        // Returns 0 when there is no ObjectFlag row, when the value is not an Int32, or when
	        // it equals Int32.MinValue. A stored 5 gives 5, and a missing row gives 0.
	        return rows.Length > 0 && rows[0]["Flag"] is Int32 flag && flag != Int32.MinValue ? flag : 0;
        }

        private void ResetObjectFlag(Int32 flag)
        {
	        // Writes the combined flag produced in DataPortalExecute.
	        ServiceProvider.GetService<IPersister>()
	                        .Execute("pObjectFlag_Reset", new DataMap(2)
	                                                      {
		                                                      {"IDObject", IDDoc},
		                                                      {"Flag", flag},
	                                                      }, -1, true);
        }

        private void UpdateObject(Int32 version)
        {
	        // Passes the version read at the start together with the current user's id.
	        ServiceProvider.GetService<IPersister>()
	                       .Execute("pObject_U", new DataMap(3)
	                                             {
		                                             {"IDObject", IDDoc},
		                                             {"IDUser", ApplicationContext.User.Identity.IDUser},
		                                             {"Version", version},
	                                             }, -1, true);
        }

        private void OrderOutBeforeInsert(Int32 newFlag)
        {
	        // Runs before the flag is written and receives the new flag value as FlagNewValue.
	        ServiceProvider.GetService<IPersister>()
	                       .Execute("pOrderOut_GPD_Before_I", new DataMap(3)
	                                                          {
		                                                          {nameof(IDDoc), IDDoc},
		                                                          {"FlagNewValue", newFlag},
	                                                          }, -1, true);
        }

        protected override void DataPortalExecute()
        {
	        using (var tran = ServiceProvider.GetService<ITransactionScopeFactory>()
	                                         .Create())
	        {
		        var (idState, version) = GetObjectData();

		        // The new flag is derived from the currently stored flag rather than replacing it
		        // outright; SetWorkFlag decides how the two combine.
		        var flag = WorkFlagSupport.SetWorkFlag(GetObjectFlag(), (DocFlag)WorkFlag);

		        // The state check comes after both reads but before any write, so a non-zero state
		        // stops the command before any of the procedures run.
		        CheckState(idState);

		        OrderOutBeforeInsert(flag);

		        ResetObjectFlag(flag);
		        UpdateObject(version);

		        // Complete is reached only when every step above has run without throwing.
		        tran.Complete();
	        }
        }

        #endregion
    }
}
