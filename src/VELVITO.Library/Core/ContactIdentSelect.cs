/*
 * Looks up one contact's identifying code through a command object. Execute stores IDContact and
 * runs DataPortalExecute in place when already on the server, or sends the command through the
 * data portal otherwise. Ident is then read from the command that comes back.
 */
using System;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Core
{
    /// <summary>
    /// The identifying code of a contact (pContactIdent_S), null when it has none.
    /// </summary>
    [Serializable]
    public class ContactIdentSelect : CommandBase<ContactIdentSelect>
    {
        public int IDContact { get; private set; }
        public string Ident { get; private set; }

        public static string Execute(int idContact)
        {
            var command = new ContactIdentSelect { IDContact = idContact };
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
                command.DataPortalExecute();
            else
                command = DataPortal.Execute(command);
            return command.Ident;
        }

        protected override void DataPortalExecute()
        {
            // Ident is added as a typed output entry with a null input, so the procedure can write
            // the code back into the same map; any value that is not a string leaves Ident null.
            var map = new DataMap().Add("IDContact", IDContact).Add(new DataMapping("Ident", typeof(string)), null);
            ServiceProvider.GetService<IPersister>().Execute("pContactIdent_S", map);
            Ident = map["Ident"] as string;
        }

        private ContactIdentSelect() { }
        private ContactIdentSelect(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
