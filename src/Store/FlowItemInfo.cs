using AvalancheX.Data;
using System;

namespace VELVITO.Library.BELSADEX.Store {
    /// <summary>
    /// Flow item information for the flow shown in the browser.
    /// </summary>
    [Serializable]
    public sealed class FlowItemInfo : FlowItemInfoBase<FlowItemInfo> {
        /// <summary>
        /// Creates an instance of the FlowItemInfo data element.
        /// </summary>
        /// <param name="map">A DataMap containing the items for this element.</param>
        /// <returns>The new instance.</returns>
        internal static FlowItemInfo Get(DataMap map) {
            // Every call builds a new instance; nothing is cached or shared. The map's handling,
            // including a null map, is left entirely to the base constructor. Because all
            // constructors are private, this factory and deserialization are the only ways to
            // create a FlowItemInfo outside this class.
            return new FlowItemInfo(map);
        }

        #region Constructors

        /// <summary>
        /// Static constructor of <see cref="FlowItemInfo"/>.
        /// </summary>
        static FlowItemInfo() {
        }

        /// <summary>
        /// Constructor for creating an empty <see cref="FlowItemInfo"/> object.
        /// </summary>
        private FlowItemInfo() {
        }

        /// <summary>
        /// Constructor for creating an FlowItemInfo object from a DataMap.
        /// </summary>
        /// <param name="map">The DataMap from which the FlowItemInfo is created.</param>
        private FlowItemInfo(DataMap map) : base(map) {
        }

        /// <summary>
        /// Constructor for serializing an <see cref="FlowItemInfo"/> object.
        /// </summary>
        /// <param name="info">Serialization information.</param>
        /// <param name="context">Streaming context.</param>
        private FlowItemInfo(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context) {
        }

        #endregion
    }
}
