// The game's part around the mod, played through the stand-in in stubs/: loads the module that
// SubModule.xml names, builds a small world, starts a campaign and has the party enter the
// settlements named on the command line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.SandBox.CampaignBehaviors;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

namespace LatestTradeRumors.Example
{
    /// <summary>
    /// Loads the module named in SubModule.xml, builds a small world, starts a campaign and enters
    /// each settlement of a route, printing the rumours each entry adds.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // Load the module as the game does: the DLL and the class that SubModule.xml names
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            // Only the first SubModule element is used. Its DLLName value names the file beside
            // the program and its SubModuleClassType value names the class to create.
            var subModule = XDocument.Load(Path.Combine(folder, "SubModule.xml")).Descendants("SubModule").First();
            var assembly = Assembly.LoadFrom(Path.Combine(folder, subModule.Element("DLLName").Attribute("value").Value));
            var mod = (MBSubModuleBase)assembly.CreateInstance(subModule.Element("SubModuleClassType").Attribute("value").Value);

            // A small world: trade goods and a sword, markets with their own prices and stock, the hero and the party
            var items = new[] { new ItemObject("Grain", true), new ItemObject("Wine", true), new ItemObject("Iron", true), new ItemObject("Velvet", true), new ItemObject("Imperial Sword", false) };
            var settlements = new List<Settlement>
            {
                new Settlement("Pravend", 0, 0, true, false),
                new Settlement("Ostican", 120, 60, true, false),
                new Settlement("Sargot", 230, -40, true, false),
                new Settlement("Varcheg", 900, 300, true, false),
                new Settlement("Azgad", 60, 90, false, true),
                new Settlement("Hertogea", 850, 250, false, true),
                new Settlement("Argoron Castle", 40, -30, false, false),
            };
            for (int s = 0; s < settlements.Count; s++)
            {
                for (int i = 0; i < items.Length; i++)
                {
                    // Prices differ by market and item. For market 1 and item 2 (Iron) this gives
                    // 20 + 30 + (7 + 22) % 23 = 56, so Iron costs 60 to buy there and sells for
                    // 52.
                    int price = 20 + 15 * i + (s * 7 + i * 11) % 23;
                    settlements[s].MarketData.SetPrice(items[i], price + 4, price - 4);
                    // Markets stock every other item, shifted by their position. Pravend (s = 0)
                    // holds Grain, Iron and the sword.
                    if ((s + i) % 2 == 0) settlements[s].ItemRoster.Add(items[i]);
                }
            }
            var hero = new Hero();
            hero.SetSkillValue(DefaultSkills.Trade, 60);
            var party = new MobileParty(hero);
            party.ItemRoster.AddRange(new[] { items[0], items[1], items[4] });

            // Start the campaign on the map, then enter each settlement of the route
            var campaign = Campaign.Start(settlements, party, mod);
            // With no arguments the route is a town, a castle, a village and a distant town.
            foreach (var name in args.Length > 0 ? args : new[] { "Pravend", "Argoron Castle", "Azgad", "Varcheg" })
            {
                // Names are compared exactly with ToString(), so case and spaces must match.
                var settlement = settlements.FirstOrDefault(s => s.ToString() == name);
                if (settlement == null)
                {
                    Console.WriteLine($"No settlement named {name}");
                    continue;
                }
                Console.WriteLine($"== Entering {name}");
                var rumors = campaign.GetCampaignBehavior<TradeRumorsCampaignBehavior>().TradeRumors;
                // Except compares TradeRumor objects by reference. Every rumour the mod re-creates
                // on this entry is therefore printed, even when its prices are unchanged.
                var earlier = rumors.ToList();
                party.EnterSettlement(settlement);
                // The rumours that this entry brought into the game's list
                foreach (var rumor in rumors.Except(earlier))
                {
                    Console.WriteLine($"   {rumor.Settlement}: {rumor.ItemObject} buy at {rumor.BuyPrice}, sell at {rumor.SellPrice}");
                }
                party.LeaveSettlement();
            }
        }
    }
}
