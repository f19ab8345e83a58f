using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.SandBox.CampaignBehaviors;
using TaleWorlds.Core;
using Xunit;

namespace LatestTradeRumors.Tests
{
    // The mod as the game joins it: started by a campaign, run by the party's moves, set through its settings
    public class LatestTradeRumorsTests : IDisposable
    {
        private readonly TextWriter console = Console.Out;
        private readonly StringWriter messages = new StringWriter();
        private readonly ItemObject grain = new ItemObject("Grain", true);
        private readonly ItemObject wine = new ItemObject("Wine", true);
        private readonly ItemObject sword = new ItemObject("Sword", false);
        private readonly Hero hero = new Hero();
        private readonly MobileParty party;
        private readonly Settlement home, near, edge, far, village, castle;

        // A world of towns along a road from Home (buying and selling prices for every item),
        // a village and a castle; the party holds grain and a sword, Home's market grain and wine
        public LatestTradeRumorsTests()
        {
            party = new MobileParty(hero);
            home = Market("Home", 0, 0, true, 10, 30);
            near = Market("Near", 150, 0, true, 20, 20);
            edge = Market("Edge", 220, 0, true, 30, 25);
            far = Market("Far", 1000, 0, true, 5, 40);
            village = Market("Village", 0, 100, false, 15, 35);
            castle = new Settlement("Castle", 50, 0, false, false);
            party.ItemRoster.AddRange(new[] { grain, sword });
            home.ItemRoster.AddRange(new[] { grain, wine });
            // InformationManager writes to Console, so from here on every message the mod shows
            // lands in messages instead of the real output kept in console.
            Console.SetOut(messages);
        }

        public void Dispose()
        {
            Console.SetOut(console);
            // The settings instance lives for the whole process, so a value one test changed would
            // carry into later tests; these are the values the other tests start from.
            var settings = LatestTradeRumorsSettings.Instance;
            settings.LatestTradeRumorsActive = true;
            settings.MaximumNumberOfRumors = 3;
            settings.GetRumorsFromVillages = false;
            settings.GetOnlyLocalRumors = true;
        }

        private Settlement Market(string name, float x, float y, bool isTown, int buyPrice, int sellPrice)
        {
            // The last argument is !isTown, so "Village" is a village and the rest are towns.
            // Every item costs the same there: buyPrice to buy and sellPrice to sell.
            var settlement = new Settlement(name, x, y, isTown, !isTown);
            foreach (var item in new[] { grain, wine, sword }) settlement.MarketData.SetPrice(item, buyPrice, sellPrice);
            return settlement;
        }

        // Starts a campaign with the mod where the party stands, then leaves for the map
        private void Start(Settlement standingIn)
        {
            // Set before Campaign.Start so the session launch sees the party standing there; no
            // visit is recorded, as EnterSettlement is not called.
            party.CurrentSettlement = standingIn;
            Campaign.Start(new List<Settlement> { home, near, edge, far, village, castle }, party, new LatestTradeRumors());
            party.LeaveSettlement();
        }

        private void Enter(Settlement settlement)
        {
            party.EnterSettlement(settlement);
            party.LeaveSettlement();
        }

        /// <summary>
        /// Read through Campaign.Current, so this holds only the rumours gathered since the latest
        /// Start.
        /// </summary>
        private static List<TradeRumor> Rumors => Campaign.Current.GetCampaignBehavior<TradeRumorsCampaignBehavior>().TradeRumors;

        private static IEnumerable<Settlement> RumorSettlements => Rumors.Select(rumor => rumor.Settlement).Distinct();

        [Fact]
        public void CampaignStartedInTownGathersRumorsForItsMarket()
        {
            Start(home);

            Assert.Contains(Rumors, rumor => rumor.Settlement == home && rumor.ItemObject == grain);
            Assert.Contains("Gathered the latest trade rumors from around Home", messages.ToString());
        }

        [Fact]
        public void SessionLaunchedOnMapGathersAroundLastMarketVisited()
        {
            Start(castle);
            // The castle start recorded no visit, so this start has no market to gather around.
            Start(null);
            Assert.Contains("Unable to gather trade rumors as you have not visited any markets", messages.ToString());
            Assert.Empty(Rumors);

            Enter(far);
            Enter(village);
            Enter(castle);
            // The visits are now Far, Village and Castle, the castle most recent. The test expects
            // gathering around Village at (0,100): Home at 100 and Near at about 180 are in reach,
            // while Edge at about 242 and Far are not. Village itself is left out, as villages are
            // off.
            Start(null);
            Assert.Equal(new[] { home, near }, RumorSettlements.OrderBy(s => s.ToString()));
        }

        [Fact]
        public void EnteringTownGathersFromTownsWithinSearchRadius()
        {
            Start(castle);
            Enter(far);
            Enter(home);
            Assert.Contains("Gathered the latest trade rumors from around Home", messages.ToString());
            // Far comes from the entry there; from Home, Near at 150 is in reach at skill 0 while
            // Edge at 220 is not.
            Assert.Equal(new[] { far, home, near }, RumorSettlements.OrderBy(s => s.ToString()));
            Assert.Equal(new[] { grain, wine }, Rumors.Where(rumor => rumor.Settlement == home).Select(rumor => rumor.ItemObject));

            var count = Rumors.Count;
            Enter(home);
            // Entering the same town again at the same skill must leave the rumour count
            // unchanged.
            Assert.Equal(count, Rumors.Count);

            hero.SetSkillValue(DefaultSkills.Trade, 99);
            Enter(home);
            // At Trade 99 the reach is expected to pass Edge's 220.
            Assert.Contains(edge, RumorSettlements);
        }

        [Fact]
        public void EachItemGetsItsDearestPlacesToSellAndCheapestToBuyOnce()
        {
            LatestTradeRumorsSettings.Instance.MaximumNumberOfRumors = 1;
            Start(castle);
            Enter(home);

            // Home is both the cheapest to buy (10 against Near's 20) and the dearest to sell (30
            // against 20). With one rumour allowed, each trade good is expected to get exactly one
            // rumour there, and the sword, not a trade good, gets none.
            Assert.Equal(new[] { (home, grain), (home, wine) }, Rumors.Select(rumor => (rumor.Settlement, rumor.ItemObject)));
        }

        [Fact]
        public void VillagesAreSearchedOnlyWhenSet()
        {
            Start(castle);
            Enter(home);
            Assert.DoesNotContain(village, RumorSettlements);

            LatestTradeRumorsSettings.Instance.GetRumorsFromVillages = true;
            Enter(home);
            Assert.Contains(village, RumorSettlements);
        }

        [Fact]
        public void UnlimitedByDistanceGathersFromEveryTown()
        {
            LatestTradeRumorsSettings.Instance.GetOnlyLocalRumors = false;
            Start(castle);
            party.EnterSettlement(home);
            Assert.Contains("Gathered the latest trade rumors from everywhere", messages.ToString());
            Assert.Contains(far, RumorSettlements);
            // Wine is only in Home's stock, not the party's; in this mode the test expects it only
            // once party trade is active.
            Assert.DoesNotContain(Rumors, rumor => rumor.ItemObject == wine);

            party.IsPartyTradeActive = true;
            party.EnterSettlement(home);
            Assert.Contains(Rumors, rumor => rumor.ItemObject == wine);
        }

        [Fact]
        public void NothingIsGatheredWhenOffInCastleAsPrisonerOrForAnotherParty()
        {
            Start(castle);
            LatestTradeRumorsSettings.Instance.LatestTradeRumorsActive = false;
            Enter(home);
            LatestTradeRumorsSettings.Instance.LatestTradeRumorsActive = true;
            Enter(castle);
            hero.IsPrisoner = true;
            Enter(home);
            hero.IsPrisoner = false;
            // This party is not Campaign.Current.MainParty, yet its entry still fires
            // SettlementEntered.
            new MobileParty(new Hero()).EnterSettlement(home);

            Assert.Empty(Rumors);
            // Not even a message may have been written.
            Assert.Equal("", messages.ToString());
        }

        [Fact]
        public void ExceptionReportGivesEachExceptionThenStackTrace()
        {
            try
            {
                throw new InvalidOperationException("outer", new ArgumentException("inner"));
            }
            catch (Exception e)
            {
                var report = ExceptionHandler.ToString(e);
                var n = Environment.NewLine;
                Assert.StartsWith($"InvalidOperationException: {n}outer{n}{n}ArgumentException: {n}inner{n}{n}Stack trace: {n}", report);
                // The stack trace comes from the throw inside this method, so the method's name
                // must appear in the report.
                Assert.Contains(nameof(ExceptionReportGivesEachExceptionThenStackTrace), report);
            }
        }
    }
}
