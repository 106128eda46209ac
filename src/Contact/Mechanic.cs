using System;
using AvalancheX;
using AvalancheX.Data;
using AvalancheX.Business.FieldManager;
using System.Runtime.Serialization;

namespace VELVITO.Library.BELSADEX.Contact
{
    /// <summary>
    /// A mechanic row for a selection list. IsSelected is UI state: it is not fetched from data and
    /// is excluded from status tracking.
    /// </summary>
    [Serializable]
    public sealed class Mechanic : BusinessBase<Mechanic>
    {
        #region property declarations

        /// <summary>
        /// Maintains metadata about <see cref="IDContact"/> property.
        /// </summary>
        private static readonly IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);

        /// <summary>
        /// Gets the ID Contact value.
        /// </summary>
        /// <value>The ID Contact.</value>
        public int IDContact
        {
            get { return ReadProperty(IDContactProperty); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="Name"/> property.
        /// </summary>
        private static readonly IPropertyInfo<string> NameProperty = RegisterProperty<string>(p => p.Name, BRATEREX.Library.BELSADEX.Properties.Resources.Mechanic_Name);

        /// <summary>
        /// Gets the Name value.
        /// </summary>
        /// <value>The Name.</value>
        public string Name
        {
            get { return ReadProperty(NameProperty); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="IsSelected"/> property.
        /// </summary>
        private static readonly IPropertyInfo<bool> IsSelectedProperty = RegisterProperty<bool>(p => p.IsSelected, new PropertyMetadata.Fetch(false), new PropertyMetadata.TrackStatus(false, false, false));

        /// <summary>
        /// Gets or sets the IsSelected value.
        /// </summary>
        /// <value>The IsSelected.</value>
        public bool IsSelected
        {
            get { return ReadProperty(IsSelectedProperty); }
            set { SetProperty(IsSelectedProperty, value); }
        }

        #endregion

        #region factory methods

        internal static Mechanic Get(DataMap map)
        {
            return new Mechanic(map);
        }

        #endregion

        #region constructors

        private Mechanic(DataMap map)
        {
            Fetch(map);
        }

        private Mechanic()
        {
        }

        #endregion

        #region serialization

        private Mechanic(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        #endregion

        #region private methods

        /// <summary>
        /// MarkOld tells the framework a fetched object is not new and not dirty, so it isn't
        /// inserted when saved.
        /// </summary>
        private void Fetch(DataMap map)
        {
            FetchValues(map);
            MarkOld();
        }

        #endregion
    }
}
