/*
 * Changes a contact's state and a work source's state in one command, then drops the cached dials
 * that depend on them. The static Execute methods build the command and run it: on the server they
 * call Execute directly, and elsewhere they go through DataPortal, whose result replaces the local
 * instance. Execute always runs the object state update first, then the stored procedure, then one
 * change-log entry per dial code. The updated Version is returned to the caller.
 */
using System;
using System.Threading.Tasks;

using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Caching;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;

using VELVITO.Library.Core;

namespace VELVITO.Library.BELSADEX.Contact
{
    [Serializable]
    public sealed class VehicleWorkPlaceStateUpdate : CommandBase<VehicleWorkPlaceStateUpdate>
    {
        #region Constructors

        /// <summary>
        /// The constructors are private, so callers go through the static Execute methods.
        /// </summary>
        private VehicleWorkPlaceStateUpdate()
        {
        }

        private VehicleWorkPlaceStateUpdate(int idWorkSource, int idContact, int idState, int version)
        {
            IDWorkSource = idWorkSource;
            IDContact = idContact;
            IDState = idState;
            Version = version;
        }

        /// <summary>
        /// Rebuilds the command from serialized data through the base class.
        /// </summary>
        private VehicleWorkPlaceStateUpdate(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context): base(info, context)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// The setters are private and go through LoadProperty, so the values are set only by the
        /// constructor and by UpdateObjectState.
        /// </summary>
        public int IDWorkSource
        {
            get { return ReadProperty(IDWorkSourceProperty); }
            private set { LoadProperty(IDWorkSourceProperty, value); }
        }

        public int IDContact
        {
            get { return ReadProperty(IDContactProperty); }
            private set { LoadProperty(IDContactProperty, value); }
        }

        public int IDState
        {
            get { return ReadProperty(IDStateProperty); }
            private set { LoadProperty(IDStateProperty, value); }
        }

        public int Version
        {
            get { return ReadProperty(VersionProperty); }
            private set { LoadProperty(VersionProperty, value); }
        }

        #endregion

        #region Factory Methods

        public static int Execute(
            int idWorkSource,
            int idContact,
            int idState,
            int version)
        {
            var command = new VehicleWorkPlaceStateUpdate(
                idWorkSource, idContact, idState, version);
            // On the server the steps run directly through Execute, without the transaction scope
            // that DataPortalExecute opens.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                command.Execute();
            }
            else
            {
                // The returned instance carries the Version computed where the command ran, so it
                // must replace the local one.
                command = DataPortal.Execute<VehicleWorkPlaceStateUpdate>(command);
            }

            // Clearing also happens here on the calling side, so that side's dial cache is dropped
            // after a remote run.
            command.ClearAffectedDials();
            return command.Version;
        }

        public static async Task<int> ExecuteAsync(
            int idWorkSource,
            int idContact,
            int idState,
            int version)
        {
            var command = new VehicleWorkPlaceStateUpdate(
                idWorkSource, idContact, idState, version);
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                command.Execute();
            }
            else
            {
                command = await DataPortal.ExecuteAsync(command);
            }

            command.ClearAffectedDials();
            return command.Version;
        }

        #endregion

        #region Code

        private void ClearAffectedDials()
        {
            foreach (var dialCode in GetAffectedDialCodes())
            {
                DialCache.RemoveDial(dialCode);
            }
        }

        /// <summary>
        /// One list drives both cache removal and change logging, which keeps the two in step.
        /// </summary>
        private string[] GetAffectedDialCodes()
        {
            return new string[]
            {
                "WorkSourceDial",
                "WorkSourceDialX",
                "WorkSourceOwnerDial",
                "WorkSourceOwnerDialX"
            };
        }

        private void UpdateObjectState()
        {
            // The new version returned by ObjectStateUpdate replaces the one passed in, and it is
            // the value the factory methods return.
            Version = ObjectStateUpdate.Execute(IDContact, IDState, Version);
        }

        private void UpdateWorkSourceState()
        {
            var persister = ServiceProvider.GetService<IPersister>();

            var parameters = new DataMap(2)
            {
                { "IDWorkSource", IDWorkSource },
                { "IDState", IDState }
            };

            persister.Execute("pWorkSource_State_U", parameters, -1, true);
        }

        private void UpdateToolChangeLog()
        {
            foreach (var dialCode in GetAffectedDialCodes())
            {
                ToolChangeLog.Execute(dialCode);
            }
        }

        private void Execute()
        {
            UpdateObjectState();
            UpdateWorkSourceState();
            UpdateToolChangeLog();
        }

        /// <summary>
        /// Complete is reached only when all three steps finish without throwing. The dials are
        /// cleared after the scope is disposed.
        /// </summary>
        protected override void DataPortalExecute()
        {
            var transactionScopeFactory = ServiceProvider.GetService<ITransactionScopeFactory>();
            using (var scope = transactionScopeFactory.Create())
            {
                Execute();
                scope.Complete();
            }

            ClearAffectedDials();
        }

        #endregion

        #region Property definitions

        /// <summary>
        /// These registrations back ReadProperty and LoadProperty in the properties above.
        /// </summary>
        static readonly IPropertyInfo<int> IDWorkSourceProperty =
            RegisterProperty<int>(p => p.IDWorkSource);
        static readonly IPropertyInfo<int> IDContactProperty =
            RegisterProperty<int>(p => p.IDContact);
        static readonly IPropertyInfo<int> IDStateProperty =
            RegisterProperty<int>(p => p.IDState);
        static readonly IPropertyInfo<int> VersionProperty =
            RegisterProperty<int>(p => p.Version);

        #endregion
    }
}
