using System;
using System.IO;
using System.Linq;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.Properties;
using FrontHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brarovo.Front.Api.VivaWalletPaymentPlugin.Tests
{
    /// <summary> The FrontHost services set up as the POS would be for the plug-in. </summary>
    internal sealed class TestHost
    {
        public readonly Host Host = new Host(Path.Combine(Path.GetTempPath(), "vw-tests-" + Guid.NewGuid()));
        public readonly PaymentType VivaWallet = new PaymentType { Name = "Card", Kind = PaymentTypeKind.External, PaymentSystemKey = "Viva Wallet Next" };
        public readonly DonationType Tips = new DonationType { Name = "Tips" };
        public readonly CafeSession Session = new CafeSession { Number = 7 };
        public readonly Order Order = new Order { Number = 1 };

        public TestHost()
        {
            // The plug-in user's pin, as the operator sets it in the plug-in's settings.
            Settings.Default["pin"] = "5791";
            Host.Users.Add(new User { Name = "Plug-in user", Pin = "5791" });
            Host.PaymentTypes.Add(VivaWallet);
            Tips.PaymentTypes.Add(VivaWallet);
            Host.DonationTypes.Add(Tips);
            Host.CafeSessions.Add(Session);
            Order.Items.Add(("Soup", 12m));
            Order.Items.Add(("Tea", 18m));
            Host.Orders.Add(Order);
            Host.SetPluginContext();
        }

        /// <summary>
        /// Creates the plug-in as the host does. Its last step starts the WPF dispatcher, which
        /// fails under Mono for want of PresentationFramework: only that failure is accepted.
        /// </summary>
        public VivaWalletPaymentProcessor StartPlugin(string clientId = "isv-client")
        {
            Settings.Default["ISV_clientId"] = clientId;
            var exception = Record.Exception(() => new VivaWalletPaymentPlugin());
            Assert.True(exception == null || exception.ToString().Contains("PresentationFramework"), exception?.ToString());
            return (VivaWalletPaymentProcessor)Host.PaymentSystems.Single();
        }
    }
}
