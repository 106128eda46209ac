/*
 * Edits a vehicle contact on top of the shared contact base, adding the plate (SPZ) and the
 * odometer state (KMState). GetAsync loads it through the data portal into Fetch, which reads
 * pContactVehicle_S and marks it old. Create stamps the vehicle object type, a validation rule
 * requires SPZ, and Update writes through pContactVehicle_IU only when the object itself has
 * changed.
 */
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Transport.Client;
using AvalancheX.Validation;

namespace VELVITO.Library.Contact
{
    /// <summary>A vehicle contact (type 1200): plate and odometer state.</summary>
    [Serializable]
    public class ContactVehicle : Core.Contact
    {
        /// <summary>
        /// These property infos are public, so other code can address the fields directly.
        /// </summary>
        public static readonly IPropertyInfo<string> SPZProperty = RegisterProperty<string>(p => ((ContactVehicle)p).SPZ);
        public string SPZ
        {
            get => ReadProperty(SPZProperty);
            set => SetProperty(SPZProperty, value);
        }

        public static readonly IPropertyInfo<int> KMStateProperty = RegisterProperty<int>(p => ((ContactVehicle)p).KMState);
        public int KMState
        {
            get => ReadProperty(KMStateProperty);
            set => SetProperty(KMStateProperty, value);
        }

        protected ContactVehicle() { }
        protected ContactVehicle(SerializationInfo info, StreamingContext context) : base(info, context) { }


        /// <summary>
        /// The Criteria carries only the contact id.
        /// </summary>
        public static Task<ContactVehicle> GetAsync(int idContact) => DataPortal.FetchAsync<ContactVehicle>(new Criteria(idContact));

        /// <summary>
        /// Create is hidden with new, so a call made through the base type skips stamping the
        /// vehicle type.
        /// </summary>
        protected new void Create()
        {
            LoadProperty(IDObjectTypeProperty, (int)Core.ContactTypeEnum.Vehicle);
            base.Create();
        }

        protected override void AddBusinessRules()
        {
            base.AddBusinessRules();
            // The base rules are added first, then the rule that requires SPZ.
            ValidationRules.AddRule(CommonRules.ValueRequired<string>, new RuleArgs(SPZProperty));
        }

        protected override void Fetch(Criteria criteria)
        {
            Fetch("pContactVehicle_S", criteria);
            // MarkOld follows the read so that a loaded vehicle is not taken for a new one.
            MarkOld();
        }

        public override void Update()
        {
            // MarkOld runs even when nothing was written.
            if (IsSelfDirty) UpdateContact("pContactVehicle_IU");
            MarkOld();
        }
    }
}
