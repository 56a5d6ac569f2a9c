using System.IO;
using System.Reflection;
using System.Threading;

using Android.App;
using Android.Widget;
using Xamarin.InAppBilling;
using Xunit;

namespace TinnSleepAid.Tests
{
    public class DonationJobsTests
    {
        /// <summary>
        /// Runs as Session's beforeLaunch, after Store.Owned is cleared and before Start, so the
        /// app's first purchases query already returns donation_1.99.
        /// </summary>
        private static void OwnOne() => Store.Owned.Add(new Purchase { ProductId = "donation_1.99", PurchaseToken = "token-1" });

        [Fact]
        public void DonateShowsOnlyTheDonationViewsUntilDone()
        {
            using var session = new Session();
            var mainScreen = session.Screen();
            session.Run("tap donate");
            Assert.Equal(new[] { "productList", "buyProductButton", "listPurchasedItems", "doneDonation" },
                session.Screen().ConvertAll(line => line.Split(' ')[0]));

            session.Run("tap doneDonation");
            Assert.Equal(mainScreen, session.Screen());
        }

        [Fact]
        public void BuyingADonationEndsUnpaidAndKeepsTheList()
        {
            using var session = new Session(OwnOne);
            // Row 2 of productList is donation_2.99; BuyProduct posts Result.Canceled, which
            // HandleActivityResult turns into OnProductPurchasedError during the RunPending that
            // follows the tap.
            Assert.Contains("Error purchasing item donation_2.99", session.Run("tap productList 2", "tap buyProductButton"));
            Assert.Contains("listPurchasedItems ListView [donation_1.99]", session.Screen());
        }

        [Fact]
        public void TappingAnOwnedPurchaseConsumesIt()
        {
            using var session = new Session(OwnOne);
            Assert.Contains("listPurchasedItems ListView [donation_1.99]", session.Screen());
            session.Run("tap listPurchasedItems 0");
            Assert.Contains("listPurchasedItems ListView []", session.Screen());
            Assert.Empty(Store.Owned);
        }

        [Fact]
        public void APurchaseNoLongerOwnedStaysListedWithAnError()
        {
            using var session = new Session(OwnOne);
            // Clearing after launch keeps the purchase in the app's list, but ConsumePurchase then
            // finds nothing to remove and raises OnPurchaseConsumedError.
            Store.Owned.Clear();
            Assert.Contains("Error consuming previous purchase", session.Run("tap listPurchasedItems 0"));
            Assert.Contains("listPurchasedItems ListView [donation_1.99]", session.Screen());
        }

        [Fact]
        public void EndOfInputStopsTheSoundDisconnectsBillingAndExitsZero()
        {
            int tracks = Session.OpenTracks();
            ProgressBar progress;
            using (var session = new Session())
            {
                session.Run("tap btnStart");
                // Sound is written as play goes on, so the test polls audio.pcm's length every 100
                // ms for up to 1200 tries rather than checking it at once.
                session.WaitFor(() => Session.AudioLength() > 0);
                progress = session.Activity.FindViewById<ProgressBar>(Resource.Id.Progress_Bar);
            }
            Thread.Sleep(300);
            Assert.Equal(0, progress.Progress);
            // Tracks already open before this test may remain, so only a count above the starting
            // one fails.
            Assert.InRange(Session.OpenTracks(), 0, tracks);

            var launcher = new Launcher();
            // Empty input means Start, no commands, then Stop, so the posted connect callback has
            // run before OnDestroy.
            Assert.Equal(0, launcher.Run(new StringReader("")));
            var connection = (InAppBillingServiceConnection)typeof(MainActivity)
                .GetField("_serviceConnection", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(launcher.Activity);
            // BillingHandler is set only inside the posted connect callback, so a non-null value
            // shows it ran, and Connected being false shows that teardown disconnected.
            Assert.NotNull(connection.BillingHandler);
            Assert.False(connection.Connected);
        }
    }
}
