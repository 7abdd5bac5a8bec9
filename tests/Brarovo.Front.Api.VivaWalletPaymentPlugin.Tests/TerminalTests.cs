/*
 * Integration tests that drive VivaWallet.Sale and Refund over HTTP against a CloudTerminal
 * listening on a loopback port. Each test's constructor picks a free port, points the API and
 * token settings at it, and sets the terminal, merchant and ISV client IDs to match the ones
 * CloudTerminal starts with; Dispose stops it afterwards. Because the constructor runs again for
 * every test, settings one test changes are reset for the next. The tests check response fields,
 * error strings and the requests the cloud recorded. The Sale and Refund helpers build requests
 * the way the processor does.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.Helpers;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.Properties;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.VivaWallet;
using VivaWalletCloud;
using Xunit;

namespace Brarovo.Front.Api.VivaWalletPaymentPlugin.Tests
{
    /// <summary> The terminal client against the cloud stand-in on a free loopback port. </summary>
    public sealed class TerminalTests : IDisposable
    {
        private readonly CloudTerminal cloud;

        public TerminalTests()
        {
            new TestHost();
            // Port 0 lets the OS choose a free port; the listener is stopped at once so
            // CloudTerminal can bind that port.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            var prefix = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/";
            port.Stop();
            Settings.Default["server"] = prefix;
            Settings.Default["auth_server"] = prefix;
            Settings.Default["terminal_id"] = "16235398";
            Settings.Default["terminal_merchant_id"] = "merchant-1";
            ISVSettings.ISV_clientId = "isv-client";
            // The client and terminal IDs must match the settings above, or requests are rejected,
            // as the unknown-client test shows.
            cloud = new CloudTerminal(prefix, "isv-client", "16235398", 5000);
            cloud.Start();
        }

        public void Dispose() => cloud.Dispose();

        [Fact]
        public void Sale_Approved_CarriesTheTerminalsAnswer_AndTheIsvDetailsReachIt()
        {
            // A sale of 30 with a 5 tip shows up in minor units as 3000 and 500.
            var response = VivaWallet.VivaWallet.Sale(Sale(30m, 5m), CancellationToken.None, out var error);

            Assert.Null(error);
            Assert.True(response.Success);
            Assert.Equal("Transaction successful", response.Message);
            Assert.Equal(3000, response.Amount);
            Assert.Equal(500, response.TipAmount);
            Assert.Equal("Visa DEBIT", response.ApplicationLabel);
            Assert.Equal("483192******3905", response.PrimaryAccountNumberMasked);
            // The first recorded request carries ISV amount 0 because no ISV fee is configured.
            var isv = cloud.Requests[0]["isvDetails"];
            Assert.Equal(0, (int)isv["amount"]);
            Assert.Equal("merchant-1", (string)isv["terminalMerchantId"]);
        }

        [Fact]
        public void Sale_PastTheCardsBalance_IsDeclinedWithTheTerminalsMessage()
        {
            // A decline is not an error: error stays null and only Success is false.
            var response = VivaWallet.VivaWallet.Sale(Sale(60m, 0m), CancellationToken.None, out var error);

            Assert.Null(error);
            Assert.False(response.Success);
            Assert.Equal("Transaction declined: insufficient funds", response.Message);
        }

        [Fact]
        public void UnknownClientOrTerminalOrTokenAddress_GivesNoResponseAndAnError()
        {
            // A wrong client ID fails at the token step, so there is no response and the error
            // holds the terminal's text.
            ISVSettings.ISV_clientId = "someone-else";
            Assert.Null(VivaWallet.VivaWallet.Sale(Sale(1m, 0m), CancellationToken.None, out var error));
            Assert.Equal("Invalid client credentials", error);

            ISVSettings.ISV_clientId = "isv-client";
            // A token address under accounts/ answers 404; the setting is restored afterwards so
            // the next call reaches the token step.
            Settings.Default["auth_server"] = Settings.Default.server + "accounts/";
            Assert.Null(VivaWallet.VivaWallet.Sale(Sale(1m, 0m), CancellationToken.None, out error));
            Assert.Contains("404 Not Found", error);
            Settings.Default["auth_server"] = Settings.Default.server;

            Settings.Default["terminal_id"] = "99999999";
            Assert.Null(VivaWallet.VivaWallet.Sale(Sale(1m, 0m), CancellationToken.None, out error));
            Assert.Contains("404", error);
            // None of the three failed calls left a recorded request.
            Assert.Empty(cloud.Requests);
        }

        [Fact]
        public void Refund_OfAmountPlusTip_IsApproved_AndASecondPastWhatIsLeftDeclined()
        {
            var sale = VivaWallet.VivaWallet.Sale(Sale(30m, 5m), CancellationToken.None, out _);

            // Refunding 30 adds the sale's 500 tip, giving 3500; the second refund of 1 then
            // exceeds what is left and is declined without an error.
            var refund = VivaWallet.VivaWallet.Refund(Refund(sale, 30m), CancellationToken.None, out var error);
            var again = VivaWallet.VivaWallet.Refund(Refund(sale, 1m), CancellationToken.None, out var againError);

            Assert.Null(error);
            Assert.True(refund.Success);
            Assert.Equal(3500, refund.Amount);
            Assert.Null(againError);
            Assert.False(again.Success);
            Assert.Contains("left to refund", again.Message);
        }

        /// <summary> Built as the processor builds a sale request. </summary>
        private static SaleRequest Sale(decimal sum, decimal tip)
        {
            // The fee is rounded to two decimals and scaled to minor units; with no fee configured
            // it is 0.
            var isvAmount = (int)(Math.Round(PluginHelpers.GetIsvAmount(sum), 2) * 100M);
            var isvDetails = IsvDetails.CreateNew(isvAmount, Settings.Default.terminal_merchant_id, ISVSettings.ISV_sourceCode);
            // ToMoney turns 30m into 3000 and 5m into 500.
            return SaleRequest.CreateNew(Guid.NewGuid().ToString(), Settings.Default.terminal_id, "braratro", sum.ToMoney(),
                Settings.Default.currency, "braratro-order-1", tip.ToMoney(), isvDetails, null);
        }

        /// <summary> Built as the processor builds a refund of a sale from its rollback data. </summary>
        private static SaleRequest Refund(Response sale, decimal sum)
        {
            // Refunds always carry a zero ISV amount.
            var isvDetails = IsvDetails.CreateNew(0, Settings.Default.terminal_merchant_id, ISVSettings.ISV_sourceCode);
            // The sale's tip, already in minor units, is added to the refunded sum, and the sale's
            // SessionId ties the refund to it.
            return SaleRequest.CreateNew(Guid.NewGuid().ToString(), Settings.Default.terminal_id, "braratro", sum.ToMoney() + sale.TipAmount,
                Settings.Default.currency, "braratro-order-1", 0, isvDetails, sale.SessionId);
        }
    }
}
