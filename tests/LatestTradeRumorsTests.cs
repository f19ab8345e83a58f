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
            Console.SetOut(messages);
        }

        public void Dispose()
        {
            Console.SetOut(console);
            var settings = LatestTradeRumorsSettings.Instance;
            settings.LatestTradeRumorsActive = true;
            settings.MaximumNumberOfRumors = 3;
            settings.GetRumorsFromVillages = false;
            settings.GetOnlyLocalRumors = true;
        }

        private Settlement Market(string name, float x, float y, bool isTown, int buyPrice, int sellPrice)
        {
            var settlement = new Settlement(name, x, y, isTown, !isTown);
            foreach (var item in new[] { grain, wine, sword }) settlement.MarketData.SetPrice(item, buyPrice, sellPrice);
            return settlement;
        }

        // Starts a campaign with the mod where the party stands, then leaves for the map
        private void Start(Settlement standingIn)
        {
            party.CurrentSettlement = standingIn;
            Campaign.Start(new List<Settlement> { home, near, edge, far, village, castle }, party, new LatestTradeRumors());
            party.LeaveSettlement();
        }

        private void Enter(Settlement settlement)
        {
            party.EnterSettlement(settlement);
            party.LeaveSettlement();
        }

        private static List<TradeRumor> Rumors => Campaign.Current.GetCampaignBehavior<TradeRumorsCampaignBehavior>().TradeRumors;

        private static IEnumerable<Settlement> RumorSettlements => Rumors.Select(rumor => rumor.Settlement).Distinct();

        [Fact]
        public void CampaignStartedInTownGathersRumorsForItsMarket()
        {
            Start(home);

            Assert.Contains(Rumors, rumor => rumor.Settlement == home && rumor.ItemObject == grain);
            Assert.Contains("Gathered the latest trade rumors from around Home", messages.ToString());
        }
    }
}
