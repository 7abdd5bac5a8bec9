// Stand-in for the POS front program (the host that loads the plug-in): plain in-memory services
// that do what the host does for the plug-in's calls. It is no POS: no licensing, no real devices.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Xml.Linq;
using Brarovo.Front.Api;
using Brarovo.Front.Api.Data.Cheques;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.UI;

namespace FrontHost
{
    public sealed class Host : IOperationService, INotificationService, IIntegrationService
    {
        private readonly Subject<(ICafeSession session, IReceiptPrinter printer)> cafeSessionClosing =
            new Subject<(ICafeSession session, IReceiptPrinter printer)>();

        public Host(string dataFolder)
        {
            DataFolder = dataFolder;
        }

        public string DataFolder { get; }
        public ConsoleLog Log { get; } = new ConsoleLog();
        public Printer Printer { get; } = new Printer();
        public PointOfSale PointOfSale { get; } = new PointOfSale();
        public List<Order> Orders { get; } = new List<Order>();
        public List<PaymentType> PaymentTypes { get; } = new List<PaymentType>();
        public List<DonationType> DonationTypes { get; } = new List<DonationType>();
        public List<CafeSession> CafeSessions { get; } = new List<CafeSession>();
        public List<User> Users { get; } = new List<User>();
        public List<string> ErrorMessages { get; } = new List<string>();
        public List<IPaymentProcessor> PaymentSystems { get; } = new List<IPaymentProcessor>();
        public Dictionary<string, Delegate> ExternalOperations { get; } = new Dictionary<string, Delegate>();

        public IObservable<(ICafeSession session, IReceiptPrinter printer)> CafeSessionClosing => cafeSessionClosing;

        /// <summary> Sets the plug-in context, as the host does before it creates a plug-in. </summary>
        public void SetPluginContext()
        {
            PluginContext.Log = Log;
            PluginContext.Operations = this;
            PluginContext.Notifications = this;
            PluginContext.Integration = this;
        }

        public void CloseCafeSession(CafeSession session)
        {
            cafeSessionClosing.OnNext((session, Printer));
            CafeSessions.Remove(session);
        }

        /// <summary> Calls an operation another plug-in registered, as a calling plug-in does through the host. </summary>
        public TOut CallExternalOperation<TIn, TOut>(string pluginName, string operationName, TIn request, string callerPluginName)
        {
            if (!ExternalOperations.TryGetValue(pluginName + "/" + operationName, out var handler))
                throw new InvalidOperationException($"No operation {operationName} registered by {pluginName}.");
            var call = ((Func<(TIn, string, string, Guid), TOut>)handler);
            return call((request, callerPluginName, operationName, Guid.NewGuid()));
        }

        public string GetDataStorageDirectoryPath() => DataFolder;

        public IDisposable RegisterPaymentSystem(IPaymentProcessor paymentSystem)
        {
            PaymentSystems.Add(paymentSystem);
            return Disposable.Create(() => PaymentSystems.Remove(paymentSystem));
        }

        public IDisposable RegisterExternalOperation<TIn, TOut>(string pluginName, string operationName,
            Func<(TIn request, string callerPluginName, string operationName, Guid callId), TOut> handler)
        {
            var key = pluginName + "/" + operationName;
            ExternalOperations.Add(key, handler);
            return Disposable.Create(() => ExternalOperations.Remove(key));
        }

        public void AddErrorMessage(string message, string source)
        {
            Log.Error($"[{source}] {message}");
            ErrorMessages.Add(message);
        }

        public IOrder GetOrderById(Guid orderId) => Orders.Single(order => order.Id == orderId);
        public IReadOnlyList<IOrder> GetOrders() => Orders;
        public IReadOnlyList<IPaymentType> GetPaymentTypes() => PaymentTypes;
        public string GetPaymentSystemKey(IPaymentType paymentType) => ((PaymentType)paymentType).PaymentSystemKey;
        public IReadOnlyList<ICafeSession> GetCafeSessions() => CafeSessions;
        public IReadOnlyList<IDonationType> GetDonationTypesCompatibleWith(IOrder order) => DonationTypes;

        /// <summary>
        /// Adds the donation's payment item; one of an external payment type not yet processed is
        /// paid silently through the payment system registered under its key.
        /// </summary>
        public IPaymentItem AddDonation(IOrder order, IDonationType donationType, IPaymentType paymentType,
            IPaymentItemAdditionalData additionalData, bool isProcessed, decimal sum, ICredentials credentials,
            IOrderGuestItem guest)
        {
            var cashier = CheckCredentials(credentials);
            var item = new PaymentItem(sum, (PaymentType)paymentType)
            {
                Context = { CustomData = (additionalData as ExternalPaymentItemAdditionalData)?.CustomData }
            };
            ((Order)order).Payments.Add(item);
            if (paymentType.Kind != PaymentTypeKind.External || isProcessed)
                return item;
            var processor = PaymentSystems.Single(system => system.PaymentSystemKey == GetPaymentSystemKey(paymentType));
            if (processor.CanPaySilently(sum, order.Id, paymentType.Id, item.Context))
                processor.PaySilently(sum, order, item, Guid.NewGuid(), PointOfSale, cashier, Printer, item.Context);
            return item;
        }

        public void DeletePaymentItem(IPaymentItem paymentItem, IOrder order, ICredentials credentials)
        {
            CheckCredentials(credentials);
            ((Order)order).Payments.Remove((PaymentItem)paymentItem);
        }

        public void ChangePaymentItemSum(decimal sum, decimal? tipsSum, decimal? surchargeSum, IPaymentItem paymentItem,
            IOrder order, ICredentials credentials)
        {
            CheckCredentials(credentials);
            ((PaymentItem)paymentItem).Sum = sum;
        }

        public ICredentials AuthenticateByPin(string pin)
        {
            return Users.FirstOrDefault(user => user.Pin == pin)
                   ?? throw new AuthenticationException("Unknown pin.");
        }

        private User CheckCredentials(ICredentials credentials)
        {
            return credentials as User ?? throw new AuthenticationException("Not authenticated.");
        }
    }

    public abstract class Entity
    {
        public Guid Id { get; } = Guid.NewGuid();
    }

    public sealed class Order : Entity, IOrder
    {
        public int Number { get; set; }
        public List<(string Name, decimal Price)> Items { get; } = new List<(string Name, decimal Price)>();
        public decimal ResultSum => Items.Sum(item => item.Price);
        public List<PaymentItem> Payments { get; } = new List<PaymentItem>();
        IReadOnlyList<IPaymentItem> IOrder.Payments => Payments;
    }

    public sealed class PaymentItem : Entity, IPaymentItem
    {
        public PaymentItem(decimal sum, PaymentType type)
        {
            Sum = sum;
            Type = type;
        }

        public decimal Sum { get; set; }
        public PaymentType Type { get; }
        public PaymentDataContext Context { get; } = new PaymentDataContext();
    }

    public sealed class PaymentType : Entity, IPaymentType
    {
        public string Name { get; set; }
        public PaymentTypeKind Kind { get; set; }
        public string PaymentSystemKey { get; set; }
    }

    public sealed class DonationType : Entity, IDonationType
    {
        public string Name { get; set; }
        public List<PaymentType> PaymentTypes { get; } = new List<PaymentType>();
        IReadOnlyList<IPaymentType> IDonationType.PaymentTypes => PaymentTypes;
    }

    public sealed class CafeSession : Entity, ICafeSession
    {
        public int Number { get; set; }
    }

    public sealed class User : Entity, IUser, ICredentials
    {
        public string Name { get; set; }
        public string Pin { get; set; }
    }

    public sealed class PointOfSale : Entity, IPointOfSale
    {
    }

    public sealed class PaymentDataContext : IPaymentDataContext
    {
        public string CustomData { get; set; }
        public string RollbackData { get; set; }
        public string CardNumber { get; private set; }
        public string CardType { get; private set; }

        public string GetCustomData() => CustomData;
        public void SetCustomData(string data) => CustomData = data;
        public string GetRollbackData() => RollbackData;
        public void SetRollbackData(string data) => RollbackData = data;

        public void SetInfoForReports(string cardNumber, string cardType)
        {
            CardNumber = cardNumber;
            CardType = cardType;
        }
    }

    /// <summary> Answers popups from a queue of answers given by its caller. </summary>
    public sealed class ViewManager : IViewManager
    {
        public Queue<object> Answers { get; } = new Queue<object>();
        public List<string> Messages { get; } = new List<string>();

        public int ShowChooserPopup(string title, IList<string> items, int selectedIndex, ButtonWidth buttonWidth, string footer)
        {
            Messages.Add(title + ": " + string.Join(" | ", items));
            return (int)Answers.Dequeue();
        }

        public void ShowOkPopup(string title, string message, string footer) => Messages.Add(title + ": " + message);

        public bool ShowYesNoPopup(string title, string message, string yesText, string noText)
        {
            Messages.Add(title + ": " + message);
            return (bool)Answers.Dequeue();
        }
    }

    /// <summary> Keeps what it prints and writes the receipt's XML as text. </summary>
    public sealed class Printer : IReceiptPrinter
    {
        public List<XElement> Printed { get; } = new List<XElement>();

        public void Print(ReceiptSlip slip)
        {
            Printed.Add(slip.Doc);
            Console.WriteLine(slip.Doc);
        }
    }

    public sealed class ConsoleLog : ILog
    {
        public void Info(string message) => Console.WriteLine("INFO  " + message);
        public void InfoFormat(string format, params object[] args) => Info(string.Format(format, args));
        public void Warn(string message) => Console.WriteLine("WARN  " + message);
        public void Error(string message) => Console.WriteLine("ERROR " + message);
        public void Error(string message, Exception exception) => Error(message + " " + exception);
    }
}
