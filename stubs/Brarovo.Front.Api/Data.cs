// Stand-in for the POS front program's API (its data objects), written from the plug-in's
// calls: only the members it uses.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Payments;

namespace Brarovo.Front.Api.Data.Common
{
    public interface IEntity
    {
        Guid Id { get; }
    }
}

namespace Brarovo.Front.Api.Data.Orders
{
    public interface IOrder : IEntity
    {
        int Number { get; }
        decimal ResultSum { get; }
        IReadOnlyList<IPaymentItem> Payments { get; }
    }

    public interface IPaymentItem : IEntity
    {
        decimal Sum { get; }
    }

    public interface IOrderGuestItem : IEntity
    {
    }
}

namespace Brarovo.Front.Api.Data.Payments
{
    public enum PaymentTypeKind
    {
        Cash,
        Card,
        External
    }

    public interface IPaymentType : IEntity
    {
        string Name { get; }
        PaymentTypeKind Kind { get; }
    }

    public interface IDonationType : IEntity
    {
        string Name { get; }
        IReadOnlyList<IPaymentType> PaymentTypes { get; }
    }

    public interface IPaymentItemAdditionalData
    {
    }

    public class ExternalPaymentItemAdditionalData : IPaymentItemAdditionalData
    {
        public string CustomData { get; set; }
    }
}

namespace Brarovo.Front.Api.Data.Security
{
    public interface IUser : IEntity
    {
        string Name { get; }
    }

    public interface ICredentials
    {
    }
}

namespace Brarovo.Front.Api.Data.Organization
{
    public interface IPointOfSale : IEntity
    {
    }

    public interface ICafeSession : IEntity
    {
        int Number { get; }
    }
}

namespace Brarovo.Front.Api.Data.Cheques
{
    public class ReceiptSlip
    {
        public XElement Doc { get; set; }
    }
}
