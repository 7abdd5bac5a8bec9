/*
 * Unit tests for the plugin's helper rules: card-type matching, ISV fee calculation, money
 * conversion, receipt layout, retry policy, resource format strings, method-name extraction and
 * enum-member values. xUnit builds a new class instance for each fact, so the constructor's
 * TestHost runs before every test. The ISV test changes the shared EncrytptedParameters.Data and
 * restores it in a finally block, so later tests still see no fee configured.
 */
using System;
using System.Linq;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.Encrypt;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.Enums;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.Helpers;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.Resources;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.VivaWallet;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.VivaWallet.Operations;
using Newtonsoft.Json;
using Xunit;

namespace Brarovo.Front.Api.VivaWalletPaymentPlugin.Tests
{
    public class RulesTests
    {
        public RulesTests()
        {
            // Created only for its side effects; the instance itself is discarded.
            new TestHost();
        }

        [Fact]
        public void GetCardType_FindsAConfiguredTypeInTheLabel_ElseKeepsTheLabel()
        {
            // A configured type found anywhere in the label gives that type's name, whatever the
            // label's case; "Amex" matches none, so the label comes back unchanged.
            Assert.Equal("visa", PluginHelpers.GetCardType("Visa DEBIT"));
            Assert.Equal("mastercard", PluginHelpers.GetCardType("MASTERCARD"));
            Assert.Equal("Amex", PluginHelpers.GetCardType("Amex"));
        }

        [Fact]
        public void GetIsvAmount_PercentFixedOrFixedPlusPercent_AndZeroWhenUnset()
        {
            var data = EncrytptedParameters.Data;
            try
            {
                // With no fee values set, the fee is zero.
                Assert.Equal(0m, PluginHelpers.GetIsvAmount(10m));
                data.amount = "2";
                data.type = 0;
                // Type 0 treats amount "2" as a percentage: 2% of 50 is 1. Type 1 treats it as a
                // fixed 2. Type 2 ignores it and gives 0.
                Assert.Equal(1m, PluginHelpers.GetIsvAmount(50m));
                data.type = 1;
                Assert.Equal(2m, PluginHelpers.GetIsvAmount(50m));
                data.type = 2;
                Assert.Equal(0m, PluginHelpers.GetIsvAmount(50m));
                data.amount = null;
                data.fixed_amount = "0,50";
                data.percent_amount = "2";
                // Fixed plus percent: 0,50 is read as 0.50, and 2% of 10 is 0.20, so the fee is
                // 0.70.
                Assert.Equal(0.70m, PluginHelpers.GetIsvAmount(10m));
            }
            finally
            {
                // Resets the shared data to unset so other tests see no fee.
                data.amount = data.fixed_amount = data.percent_amount = null;
                data.type = 0;
            }
        }

        [Fact]
        public void ToMoney_TruncatesToMinorUnits()
        {
            // Truncates rather than rounds: 12.349 gives 1234, not 1235, and -1.5 gives -150.
            Assert.Equal(1234, 12.349m.ToMoney());
            Assert.Equal(-150, (-1.5m).ToMoney());
        }

        [Fact]
        public void CreateDoc_PrintsMerchantAndCustomerCopiesWithOneCut()
        {
            var response = JsonConvert.DeserializeObject<Response>(TestResultFromTerminal.SuccessResult);

            var doc = response.CreateDoc(1m);

            // Each element becomes text: pair elements become "left=right" and others become
            // "name:value", so the cut element reads "cut:".
            var lines = doc.Elements().Select(e => e.Name == "pair" ? e.Attribute("left").Value + "=" + e.Attribute("right").Value : e.Name + ":" + e.Value).ToList();
            var cut = lines.IndexOf("cut:");
            Assert.Equal("center:MERCHANT RECEIPT", lines[0]);
            Assert.Equal("center:CUSTOMER RECEIPT", lines[cut + 1]);
            Assert.Single(lines, "cut:");
            Assert.Equal(lines.Skip(2).Take(cut - 2), lines.Skip(cut + 3));
            Assert.Contains("TID=16235398", lines);
            Assert.Contains("AUTH=545119", lines);
            Assert.Contains("center:483192******3905", lines);
        }

        [Fact]
        public void RetryHelper_RetriesOnlyWhatThePredicateAllows_AndGivesUpAfterTheLimit()
        {
            var calls = 0;
            // Throws TimeoutException on the first two calls and returns 3 on the third.
            Func<int> failTwice = () => ++calls < 3 ? throw new TimeoutException() : calls;
            // A limit of 3 reaches the successful third call; a zero delay keeps the test fast.
            Assert.Equal(3, RetryHelper.ExecuteWithRetry(failTwice, 3, TimeSpan.Zero));

            calls = 0;
            // A limit of 2 stops after two calls and lets the second exception through.
            Assert.Throws<TimeoutException>(() => RetryHelper.ExecuteWithRetry(failTwice, 2, TimeSpan.Zero));
            Assert.Equal(2, calls);

            calls = 0;
            // The predicate refuses timeouts, so the first exception is rethrown after a single
            // call.
            Assert.Throws<TimeoutException>(() => RetryHelper.ExecuteWithRetry(failTwice, 3, TimeSpan.Zero, ex => !(ex is TimeoutException)));
            Assert.Equal(1, calls);
        }

        [Fact]
        public void Resources_FormatWithTheValuesTheirCallersGive()
        {
            // Each format string must take exactly the arguments its callers pass; a placeholder
            // beyond them makes string.Format throw FormatException.
            Assert.EndsWith("TotalSumWithTips:35.00", string.Format(Resource.PaymentProcessor_Pay_TotalWithTipsContinue, 35.00m));
            Assert.Equal("Order: 41.00, pay: 30.00", string.Format(Resource.CollectData_PayWithTipsOrderSumPayd, "41.00", "30.00"));
            Assert.Equal("Your tipping: 5.00", string.Format(Resource.CollectData_YourTipping, "5.00"));
        }

        [Fact]
        public void GetMethodName_TakesTheNameInsideTheFirstAngleBrackets()
        {
            // Takes the text between the first '<' and the next '>'; without brackets, the whole
            // string comes back.
            Assert.Equal("ReturnPayment", "<ReturnPayment>b__0".GetMethodName());
            Assert.Equal("Plain", "Plain".GetMethodName());
        }

        [Fact]
        public void GetEnumMemberValue_GivesThePathOfTheOperation_ElseItsName()
        {
            // Named members give their EnumMember values; the undefined value 5 falls back to its
            // number as text.
            Assert.Equal("sale", PaymentType.Sale.GetEnumMemberValue());
            Assert.Equal("refund", PaymentType.Refund.GetEnumMemberValue());
            Assert.Equal("5", ((PaymentType)5).GetEnumMemberValue());
        }
    }
}
