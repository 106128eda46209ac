/*
 * Changes an object's state through a command that carries the object id, the target state and the
 * version the caller holds. pObjectState_U receives these together with the signed-in user and
 * writes a version back, which Execute returns. The caller should keep that returned version for
 * its next call.
 */
using System;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Core
{
    /// <summary>Sets the state of an object whose version is the given one; returns the new version.</summary>
    [Serializable]
    public sealed class ObjectStateUpdate : CommandBase<ObjectStateUpdate>
    {
        private static readonly IPropertyInfo<int> IDObjectProperty = RegisterProperty<int>(p => p.IDObject);
        public int IDObject { get => ReadProperty(IDObjectProperty); private set => LoadProperty(IDObjectProperty, value); }

        private static readonly IPropertyInfo<int> IDStateProperty = RegisterProperty<int>(p => p.IDState);
        public int IDState { get => ReadProperty(IDStateProperty); private set => LoadProperty(IDStateProperty, value); }

        private static readonly IPropertyInfo<int> VersionProperty = RegisterProperty<int>(p => p.Version);
        public int Version { get => ReadProperty(VersionProperty); private set => LoadProperty(VersionProperty, value); }

        private ObjectStateUpdate() { }
        private ObjectStateUpdate(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public static int Execute(int idObject, int idState, int version)
        {
            var cmd = new ObjectStateUpdate { IDObject = idObject, IDState = idState, Version = version };
            // On the server the command runs in place; elsewhere the data portal carries it
            // across, and cmd is replaced by the returned instance, which holds the new version.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server) cmd.DataPortalExecute();
            else cmd = DataPortal.Execute(cmd);
            return cmd.Version;
        }

        protected override void DataPortalExecute()
        {
            // IDUser is taken from the current identity rather than from a parameter; Version is
            // keyed with its type so the procedure can write it back into the map.
            var map = new DataMap(4)
            {
                { "IDObject", IDObject },
                { "IDState", IDState },
                { "IDUser", ApplicationContext.User.Identity.IDUser },
                { ("Version", typeof(int)), Version }
            };
            ServiceProvider.GetService<IPersister>().Execute("pObjectState_U", map);
            // The unboxing cast throws if the procedure leaves anything other than an int in
            // Version.
            Version = (int)map["Version"];
        }
    }
}
