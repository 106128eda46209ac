/*
 * Carries the arguments of one order out-flow entry: an item, a store, an item action, an amount
 * with its amount action, and a note. Both constructors are private, so the static Get factory is
 * the only way to build one. Get assigns all six values through private setters, and the instance
 * then exposes them read-only. Serialization goes through the base type's constructor so that the
 * registered field values survive transport.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;

using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Security;
using AvalancheX.Validation;
using VX = VELVITO.Library.BELSADEX.Sale;

namespace VELVITO.Library.BELSADEX.Sale
{
    [Serializable]
    public sealed class AddOrderOutFlowData : ManagedObjectBase<AddOrderOutFlowData>
    {
        #region PropertyInfo Fields

        /// <summary>
        /// Each registration ties a typed field slot to its property through the lambda. The getter
        /// and setter below must use the matching slot, or they read and write a different field.
        /// </summary>
        private static IPropertyInfo<Int32> IDItemProperty = RegisterProperty<Int32>(p => p.IDItem);
        private static IPropertyInfo<Int32> IDStoreProperty = RegisterProperty<Int32>(p => p.IDStore);
        private static IPropertyInfo<OrderOutFlowItemAction> ItemActionProperty = RegisterProperty<OrderOutFlowItemAction>(p => p.ItemAction);
        private static IPropertyInfo<Decimal> AmountProperty = RegisterProperty<Decimal>(p => p.Amount);
        private static IPropertyInfo<OrderOutFlowAmountAction> AmountActionProperty = RegisterProperty<OrderOutFlowAmountAction>(p => p.AmountAction);
        private static IPropertyInfo<String> FlowNoteProperty = RegisterProperty<String>(p => p.FlowNote);

        #endregion

        #region Factory methods

        /// <summary>
        /// No value is checked: a null flowNote or a negative amount is stored exactly as passed,
        /// so any validation has to happen in the caller or in whatever consumes the object.
        /// </summary>
        public static AddOrderOutFlowData Get(Int32 idItem, Int32 idStore, OrderOutFlowItemAction itemAction
                                            , Decimal amount, OrderOutFlowAmountAction amountAction
                                            , String flowNote)
        {
            return new AddOrderOutFlowData()
            {
                IDItem = idItem,
                IDStore = idStore,
                ItemAction = itemAction,
                Amount = amount,
                AmountAction = amountAction,
                FlowNote = flowNote
            };
        }

        #endregion

        #region Propertie
        public Int32 IDItem
        {
            get { return ReadProperty(IDItemProperty); }
            // LoadProperty writes the slot directly, and because the setter is private, only the
            // factory's object initializer sets it.
            private set { LoadProperty(IDItemProperty, value); }
        }

        public Int32 IDStore
        {
            get { return ReadProperty(IDStoreProperty); }
            private set { LoadProperty(IDStoreProperty, value); }
        }

        public OrderOutFlowItemAction ItemAction
        {
            get { return ReadProperty(ItemActionProperty); }
            private set { LoadProperty(ItemActionProperty, value); }
        }

        public Decimal Amount
        {
            get { return ReadProperty(AmountProperty); }
            private set { LoadProperty(AmountProperty, value); }
        }

        public OrderOutFlowAmountAction AmountAction
        {
            get { return ReadProperty(AmountActionProperty); }
            private set { LoadProperty(AmountActionProperty, value); }
        }

        public String FlowNote
        {
            get { return ReadProperty(FlowNoteProperty); }
            private set { LoadProperty(FlowNoteProperty, value); }
        }

        #endregion

        #region Constructors

        private AddOrderOutFlowData()
        {
            /* require use of factory methods */
        }

        private AddOrderOutFlowData(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            /* requires ref to serialization constructor of base type, default operator does not provide that */
        }

        #endregion
    }
}
