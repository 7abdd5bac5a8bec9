// The example start: a stand-in for the POS front program that loads the plug-in and drives each
// job the way the POS does, printing the outcome of each step. On a machine without WPF the steps
// that open the plug-in's windows fail, and the program goes on, as a host that logs a plug-in's
// error does.
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.VivaWalletPaymentPlugin;
using VivaWalletCloud;

namespace FrontHost
{
    internal static class Program
    {
        private static void Main()
        {
            var settings = (ClientSettingsSection)ConfigurationManager.GetSection(
                "applicationSettings/Brarovo.Front.Api.VivaWalletPaymentPlugin.Properties.Settings");
            string Setting(string name) => settings.Settings.Get(name).Value.ValueXml.InnerText;

            var host = new Host(Path.Combine(Environment.CurrentDirectory, "FrontHostData"));
            var session = new CafeSession { Number = 1 };
            var user = new User { Name = "Plug-in user", Pin = "12344321" };
            var cardPayment = new PaymentType { Name = "Viva Wallet", Kind = PaymentTypeKind.External, PaymentSystemKey = "Viva Wallet Next" };
            var tips = new DonationType { Name = "Tips" };
            var order = new Order { Number = 1 };
            host.CafeSessions.Add(session);
            host.Users.Add(user);
            host.PaymentTypes.Add(cardPayment);
            tips.PaymentTypes.Add(cardPayment);
            host.DonationTypes.Add(tips);
            order.Items.Add(("Soup of the day", 12.50m));
            order.Items.Add(("Grilled fish", 24.00m));
            order.Items.Add(("Lemonade", 4.50m));
            host.Orders.Add(order);
            Console.WriteLine($"Host: cafe session #{session.Number} open, order #{order.Number} of {order.Items.Count} items, {order.ResultSum:0.00}");

            using (var cloud = new CloudTerminal(Setting("server"), Setting("ISV_clientId"), Setting("terminal_id"), 100000))
            {
                cloud.Start();
                Console.WriteLine("Cloud terminal stand-in listening at " + Setting("server"));

                host.SetPluginContext();
                VivaWalletPaymentPlugin plugin = null;
                Step("Start the plug-in", () => plugin = new VivaWalletPaymentPlugin());
                Step("GetSettings", () => Console.WriteLine(
                    host.CallExternalOperation<string, string>("VivaWalletPaymentPlugin", "GetSettings", "example", "FrontHost")));

                var processor = host.PaymentSystems.Single();
                var viewManager = new ViewManager();
                viewManager.Answers.Enqueue(2);
                var item = new PaymentItem(order.ResultSum, cardPayment);
                var context = item.Context;
                Step("CollectData", () => processor.CollectData(order.Id, cardPayment.Id, user, host.Printer, viewManager, context));
                order.Payments.Add(item);
                Step("Pay", () => processor.Pay(item.Sum, order, item, Guid.NewGuid(), host.PointOfSale, user, host, host.Printer, viewManager, context));
                Step("OnPaymentAdded", () => processor.OnPaymentAdded(order, item, user, host, host.Printer, viewManager, context));
                Step("ReturnPayment", () => processor.ReturnPayment(item.Sum, order.Id, cardPayment.Id, Guid.NewGuid(), host.PointOfSale, user, host.Printer, viewManager, context));
                Console.WriteLine($"Order #{order.Number} payments: {order.Payments.Count}, card balance left {cloud.CardBalance / 100m:0.00}");

                Step("Close the cafe session (Z report)", () => host.CloseCafeSession(session));
                Step("Dispose the plug-in", () =>
                {
                    if (plugin == null)
                        throw new InvalidOperationException("the plug-in's constructor did not finish, so there is no object to dispose");
                    plugin.Dispose();
                });
            }
        }

        private static void Step(string name, Action action)
        {
            Console.WriteLine($"=== {name}");
            try
            {
                action();
                Console.WriteLine($"=== {name}: done");
            }
            catch (Exception exception)
            {
                Console.WriteLine($"=== {name}: failed: {exception.GetType().Name}: {exception.Message}");
            }
        }
    }
}
