using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.Properties;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.Resources;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.Storage;
using FrontHost;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Brarovo.Front.Api.VivaWalletPaymentPlugin.Tests
{
    public class PluginTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for every Fact, so no two tests share a
        /// TestHost object.
        /// </summary>
        private readonly TestHost test = new TestHost();

        [Fact]
        public void Start_WithoutClientId_ReportsErrorShutsDownAndRegistersNothing()
        {
            // The checks below require the error to be shown to the host once and nothing to be
            // registered, so the plug-in must check the client id before it adds any payment
            // system or external operation.
            Settings.Default["ISV_clientId"] = "";

            var exception = Assert.ThrowsAny<Exception>(() => new VivaWalletPaymentPlugin());

            Assert.Contains(Resource.ISVClientIdIsEmptyErrorMessage, exception.Message);
            Assert.Equal(new[] { Resource.ISVClientIdIsEmptyErrorMessage }, test.Host.ErrorMessages);
            Assert.Empty(test.Host.PaymentSystems);
            Assert.Empty(test.Host.ExternalOperations);
        }

        [Fact]
        public void GetSettings_ThroughTheHost_ReturnsTheSettingsValue()
        {
            Settings.Default["settings"] = "{\"tables\":12}";
            test.StartPlugin();

            // The "settings" member must be a JSON string holding the stored text unchanged, since
            // casting a nested JSON object to string would throw.
            var answer = test.Host.CallExternalOperation<string, string>("VivaWalletPaymentPlugin", "GetSettings", "give", "OtherPlugin");

            Assert.Equal("{\"tables\":12}", (string)JObject.Parse(answer)["settings"]);
        }

        [Fact]
        public void CafeSessionClosing_PrintsTheSessionsPaymentsAndRefundsByCardType()
        {
            var storage = test.StartPlugin().Storage;
            var other = new Order { Number = 2 };
            test.Host.Orders.Add(other);
            // Worked case: visa has payments of 10 and 5 and a refund of 4 in this session, giving
            // 2, 15.00, 1 and 4.00. The 99 row carries another session id and is left out, so
            // mastercard is 1 and 20.00, and TOTAL is 3, 35.00, 1 and 4.00.
            Store(storage, test.Order.Id, test.Session.Id, "visa", 10m, false);
            Store(storage, other.Id, test.Session.Id, "visa", 5m, false);
            Store(storage, other.Id, test.Session.Id, "visa", 4m, true);
            Store(storage, test.Order.Id, test.Session.Id, "mastercard", 20m, false);
            Store(storage, test.Order.Id, Guid.NewGuid(), "mastercard", 99m, false);

            test.Host.CloseCafeSession(test.Session);

            var lines = Lines(test.Host.Printer.Printed.Single());
            Assert.Equal(new[] { Resource.PrintDailyReport, Resource.PrintReport }, lines.Take(2));
            Assert.Contains("Till shift: 7", lines);
            Assert.Equal(Block("visa", 2, "15.00", 1, "4.00"), lines.SkipWhile(l => l != "visa").Take(5));
            Assert.Equal(Block("mastercard", 1, "20.00", 0, "0.00"), lines.SkipWhile(l => l != "mastercard").Take(5));
            Assert.Equal(Block("TOTAL", 3, "35.00", 1, "4.00"), lines.SkipWhile(l => l != "TOTAL").Take(5));
        }

        [Fact]
        public void Storage_InsertOrUpdate_UpdatesThePaymentReadBackByOrderAndSession()
        {
            var storage = test.StartPlugin().Storage;
            // This second write reuses the PaymentId, so it must update the row rather than add
            // one, or Single below would throw. The transaction row given the same id must not be
            // read back as a payment.
            var payment = Store(storage, test.Order.Id, test.Session.Id, "visa", 10m, false);
            payment.PaymentSum = 12.5m;
            payment.IsRefund = true;
            storage.InsertOrUpdate(payment);
            storage.Insert(new TransactionEntity(Guid.NewGuid(), payment.PaymentId, "{}", null, true));

            var stored = storage.TryGetCurrentSessionPaymentsByOrderIds(new[] { test.Order.Id }, test.Session.Id).Single();

            Assert.Equal(payment.PaymentId, stored.PaymentId);
            Assert.Equal(12.5m, stored.PaymentSum);
            Assert.True(stored.IsRefund);
            Assert.Empty(storage.TryGetCurrentSessionPaymentsByOrderIds(new[] { test.Order.Id }, Guid.NewGuid()));
        }

        [Fact]
        public void OnPaymentAdded_ResizesATippedItemToToPay_AndRefusesAnItemWithoutCustomData()
        {
            var processor = test.StartPlugin();
            // Worked case: the item of 35 with ToPay 30 shrinks to 30, and the item of 30 without
            // a tip stays at 30. The item with no CustomData must throw and be taken out of the
            // order, where AddPayment had put it.
            var tipped = AddPayment(35m, new PaymentAdditionalData { TipAmount = 5m, ToPay = 30m });
            var untipped = AddPayment(30m, new PaymentAdditionalData());
            var bare = AddPayment(30m, null);

            OnPaymentAdded(processor, tipped);
            OnPaymentAdded(processor, untipped);
            Assert.Throws<PaymentActionFailedException>(() => OnPaymentAdded(processor, bare));

            Assert.Equal(30m, tipped.Sum);
            Assert.Equal(30m, untipped.Sum);
            Assert.DoesNotContain(bare, test.Order.Payments);
        }

        [Fact]
        public void TipDonation_IsPaidSilentlyWithTheSavedCardDetails_OnlyWhenSilentPayIsSet()
        {
            test.StartPlugin();
            var credentials = test.Host.AuthenticateByPin("5791");
            var card = new PaymentAdditionalData { SilentPay = true, TipAmount = 5m, CardNumber = "483192******3905", CardType = "Visa DEBIT" };

            // Data serializes the card object at each call, so clearing SilentPay afterwards does
            // not change the first donation. Only that donation must carry the card number into
            // its context.
            var silent = (PaymentItem)test.Host.AddDonation(test.Order, test.Tips, test.VivaWallet, Data(card), false, 5m, credentials, null);
            card.SilentPay = false;
            var loud = (PaymentItem)test.Host.AddDonation(test.Order, test.Tips, test.VivaWallet, Data(card), false, 5m, credentials, null);

            Assert.Equal("483192******3905", silent.Context.CardNumber);
            Assert.Equal("Visa DEBIT", silent.Context.CardType);
            Assert.Null(loud.Context.CardNumber);
        }

        [Fact]
        public void UnsupportedOperations_RefuseWithOperationNotSupported_NoOpsStayNoOps()
        {
            var processor = test.StartPlugin();
            var context = new PaymentDataContext();
            var id = test.VivaWallet.Id;
            // Each call passes nulls and must still fail with exactly the OperationNotSupported
            // text, so the refusal has to come before any of those arguments is used.
            var refusals = new Action[]
            {
                () => processor.EmergencyCancelPayment(1m, test.Order.Id, id, Guid.NewGuid(), null, null, null, null, context),
                () => processor.ReturnPaymentWithoutOrder(1m, test.Order.Id, id, null, null, null, null),
                () => processor.ReturnPaymentSilently(1m, test.Order.Id, id, Guid.NewGuid(), null, null, null, context)
            };

            foreach (var refusal in refusals)
                Assert.Equal(Resource.OperationNotSupported, Assert.ThrowsAny<Exception>(refusal).Message);
            processor.EmergencyCancelPaymentSilently(1m, test.Order.Id, id, Guid.NewGuid(), null, null, null, context);
            processor.OnPaymentDeleting(test.Order, null, null, test.Host, null, null, context);
            Assert.False(processor.OnPreliminaryPaymentEditing(test.Order, null, null, test.Host, null, null, context));
        }

        private static PaymentEntity Store(Storage.Storage storage, Guid orderId, Guid sessionId, string cardType, decimal sum, bool isRefund)
        {
            var payment = new PaymentEntity
            {
                PaymentId = Guid.NewGuid(), OrderId = orderId, CafeSessionId = sessionId, CardType = cardType,
                PaymentDate = DateTime.Now, PaymentSum = sum, IsRefund = isRefund
            };
            storage.InsertOrUpdate(payment);
            return payment;
        }

        /// <summary>
        /// Each child of the printout becomes one line: a pair element joins its left and right
        /// attributes with a colon, and any other element gives its text.
        /// </summary>
        private static List<string> Lines(XElement doc) =>
            doc.Elements().Select(e => e.Name == "pair" ? $"{e.Attribute("left").Value}: {e.Attribute("right").Value}" : e.Value).ToList();

        /// <summary>
        /// These are the five lines of one report block, with each amount followed by " 826" as it
        /// is printed. The asserts above cut the same five lines out of the printout with SkipWhile
        /// and Take(5).
        /// </summary>
        private static string[] Block(string header, int payments, string paid, int refunds, string refunded) =>
            new[] { header, $"Payments: {payments}", $"Payments amount: {paid} 826", $"Refunds: {refunds}", $"Refunds amount: {refunded} 826" };

        private static ExternalPaymentItemAdditionalData Data(PaymentAdditionalData data) =>
            new ExternalPaymentItemAdditionalData { CustomData = JsonConvert.SerializeObject(data) };

        private PaymentItem AddPayment(decimal sum, PaymentAdditionalData data)
        {
            // The nested initializer sets CustomData on the item's existing Context instead of
            // replacing the Context. Null data leaves CustomData null, which is the case the
            // plug-in must refuse.
            var item = new PaymentItem(sum, test.VivaWallet) { Context = { CustomData = data == null ? null : JsonConvert.SerializeObject(data) } };
            test.Order.Payments.Add(item);
            return item;
        }

        private void OnPaymentAdded(VivaWalletPaymentProcessor processor, PaymentItem item) =>
            processor.OnPaymentAdded(test.Order, item, test.Host.Users[0], test.Host, test.Host.Printer, new ViewManager(), item.Context);
    }
}
