// Stand-in for the POS front program's API (the host's plug-in context and services), written
// from the plug-in's calls: only the members it uses.
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.Data.Cheques;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.UI;
using Newtonsoft.Json;

namespace Brarovo.Front.Api
{
    /// <summary> Services the host hands to its plug-ins; the host sets them before it creates a plug-in. </summary>
    public static class PluginContext
    {
        public static ILog Log { get; set; }
        public static IOperationService Operations { get; set; }
        public static INotificationService Notifications { get; set; }
        public static IIntegrationService Integration { get; set; }

        /// <summary> Logs the reason and throws, so the calling plug-in stops where it asked for it. </summary>
        public static void Shutdown(string reason)
        {
            Log?.Error("Plug-in shutdown requested: " + reason);
            throw new InvalidOperationException("Plug-in shutdown requested: " + reason);
        }
    }

    public interface ILog
    {
        void Info(string message);
        void InfoFormat(string format, params object[] args);
        void Warn(string message);
        void Error(string message);
        void Error(string message, Exception exception);
    }

    public interface IFrontPlugin : IDisposable
    {
    }

    public interface IIntegrationService
    {
        string GetDataStorageDirectoryPath();
    }

    public interface INotificationService
    {
        IObservable<(ICafeSession session, IReceiptPrinter printer)> CafeSessionClosing { get; }
    }

    public interface IOperationService
    {
        IDisposable RegisterPaymentSystem(IPaymentProcessor paymentSystem);
        IDisposable RegisterExternalOperation<TIn, TOut>(string pluginName, string operationName,
            Func<(TIn request, string callerPluginName, string operationName, Guid callId), TOut> handler);
        void AddErrorMessage(string message, string source);
        IOrder GetOrderById(Guid orderId);
        IReadOnlyList<IOrder> GetOrders();
        IReadOnlyList<IPaymentType> GetPaymentTypes();
        string GetPaymentSystemKey(IPaymentType paymentType);
        IReadOnlyList<ICafeSession> GetCafeSessions();
        IReadOnlyList<IDonationType> GetDonationTypesCompatibleWith(IOrder order);
        IPaymentItem AddDonation(IOrder order, IDonationType donationType, IPaymentType paymentType,
            IPaymentItemAdditionalData additionalData, bool isProcessed, decimal sum, ICredentials credentials,
            IOrderGuestItem guest);
        void DeletePaymentItem(IPaymentItem paymentItem, IOrder order, ICredentials credentials);
        void ChangePaymentItemSum(decimal sum, decimal? tipsSum, decimal? surchargeSum, IPaymentItem paymentItem,
            IOrder order, ICredentials credentials);
        /// <summary> Throws <see cref="Exceptions.AuthenticationException"/> for an unknown pin. </summary>
        ICredentials AuthenticateByPin(string pin);
    }

    /// <summary> Per-payment storage the host keeps for a payment system. </summary>
    public interface IPaymentDataContext
    {
        string GetCustomData();
        void SetCustomData(string data);
        string GetRollbackData();
        void SetRollbackData(string data);
        void SetInfoForReports(string cardNumber, string cardType);
    }

    /// <summary> A payment system the host calls when a cashier pays, refunds or adds a tip. </summary>
    public interface IPaymentProcessor
    {
        string PaymentSystemKey { get; }
        string PaymentSystemName { get; }
        void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer,
            IViewManager viewManager, IPaymentDataContext context);
        void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale,
            IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context);
        bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context);
        void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context);
        void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context);
        void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context);
        void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context);
        void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale,
            IUser cashier, IReceiptPrinter printer, IViewManager viewManager);
        void ReturnPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context);
        bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier,
            IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context);
        void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService,
            IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
        void OnPaymentDeleting(IOrder order, IPaymentItem paymentItem, IUser cashier,
            IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context);
    }
}

namespace Brarovo.Front.Api.Extensions
{
    /// <summary> Rollback data kept as JSON in the payment's data context. </summary>
    public static class PaymentDataContextExtensions
    {
        public static T GetRollbackData<T>(this IPaymentDataContext context)
        {
            var data = context.GetRollbackData();
            return string.IsNullOrEmpty(data) ? default(T) : JsonConvert.DeserializeObject<T>(data);
        }

        public static void SetRollbackData<T>(this IPaymentDataContext context, T data)
        {
            context.SetRollbackData(JsonConvert.SerializeObject(data));
        }
    }
}

namespace Brarovo.Front.Api.Attributes
{
    /// <summary> Metadata for the host's licensing; nothing in this stand-in checks or grants licences. </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId)
        {
            ModuleId = moduleId;
        }

        public int ModuleId { get; }
    }
}

namespace Brarovo.Front.Api.UI
{
    public enum ButtonWidth
    {
        Default,
        Wide
    }

    public interface IViewManager
    {
        int ShowChooserPopup(string title, IList<string> items, int selectedIndex, ButtonWidth buttonWidth, string footer);
        void ShowOkPopup(string title, string message, string footer);
        bool ShowYesNoPopup(string title, string message, string yesText, string noText);
    }

    public interface IReceiptPrinter
    {
        void Print(ReceiptSlip slip);
    }
}

namespace Brarovo.Front.Api.Exceptions
{
    public class PaymentActionFailedException : Exception
    {
        public PaymentActionFailedException(string message, bool canRetry = false) : base(message)
        {
            CanRetry = canRetry;
        }

        public bool CanRetry { get; }
    }

    public class PaymentActionCancelledException : Exception
    {
        public PaymentActionCancelledException(string message, bool canRetry = false) : base(message)
        {
            CanRetry = canRetry;
        }

        public bool CanRetry { get; }
    }

    public class AuthenticationException : Exception
    {
        public AuthenticationException(string message) : base(message)
        {
        }
    }
}
