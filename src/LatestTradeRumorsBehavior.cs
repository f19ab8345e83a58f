using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.SandBox.CampaignBehaviors;
using TaleWorlds.Core;
using System.Windows.Forms;

namespace LatestTradeRumors
{
	/// <summary>
	/// Gathers trade rumours for the main party whenever it enters a town or village, and once when
	/// a session starts. The last market used is kept so that an entry with a null settlement can
	/// fall back to it.
	/// </summary>
	internal class LatestTradeRumorsBehavior : CampaignBehaviorBase
	{
		//This is keeping track of the last settlement the player was at. For some reason the game was throwing entered null settlement.
		private static Settlement oldSettlement = null;
		public override void RegisterEvents()
		{

			// The listeners are added as non-serialized, so RegisterEvents has to add them again
			// for every campaign that is started or loaded.
			CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, new Action<CampaignGameStarter>(OnSessionLaunched));
			CampaignEvents.SettlementEntered.AddNonSerializedListener(this, new Action<MobileParty, Settlement, Hero>(OnSettlementEntered));
		}

		public override void SyncData(IDataStore dataStore)
		{
		}
		//Capture the initial settlement the player is at when starting a new campaign or loading a saved campaign
		public static void OnSessionLaunched(CampaignGameStarter gameStarter)
		{
			if (Hero.MainHero.IsPrisoner) return;
			// On the map CurrentSettlement is null. The call then falls back to the remembered
			// market, or else to a town or village from the hero's visits.
			OnSettlementEntered(MobileParty.MainParty, Settlement.CurrentSettlement, Hero.MainHero);
		}
		//This is called by the OnSettlementEntered event that is connected to the event handler when the game is started
		public static void OnSettlementEntered(MobileParty party, Settlement settlement, Hero hero)
		{
			// Other parties entering settlements fire the same event. Only the main party led by
			// the main hero counts, and not while he is a prisoner.
			if (party != MobileParty.MainParty || hero != Hero.MainHero || hero.IsPrisoner) return;

			// The result replaces the remembered market. Entering a castle stores null, so the
			// next null entry searches the visit list instead of reusing the old town.
			if (settlement == null) 
                oldSettlement = TradeRumorsMain(party, hero, oldSettlement);
			else 
                oldSettlement = TradeRumorsMain(party, hero, settlement);

		}
		//This is called by the OnSettlementEntered method when the player is not a prisoner
		private static Settlement TradeRumorsMain(MobileParty party, Hero hero, Settlement settlement)
		{
			// Returning null here also clears the remembered market in the caller.
			if (party != MobileParty.MainParty || hero != Hero.MainHero || hero.IsPrisoner) return null;

			if (settlement == null)
			{

				// Get last town I visited to use as the center of the search. If none visted just return
				Dictionary<Settlement, float> VisitedSettlementsAtTime = hero.VisitedSettlements;

				// Index Count - i reads entries from the last to the first. With three visits, i =
				// 1, 2, 3 reads entries 2, 1, 0, and the first town or village found is used.
				for (int i = 1; i <= VisitedSettlementsAtTime.Count; i++)
				{
					settlement = VisitedSettlementsAtTime.ElementAtOrDefault(VisitedSettlementsAtTime.Count - i).Key;

					if (settlement.IsTown || settlement.IsVillage) 
					{
						GatherTradeRumors(party, hero, settlement);
						return settlement;

					}
				}
				// This is reached when there are no visits or only castles. The null return leaves
				// no market remembered.
				InformationManager.DisplayMessage(new InformationMessage("Unable to gather trade rumors as you have not visited any markets"));
				return null;
			}

			// Castles and other settlements without a market give no rumours, and they reset the
			// remembered market to null.
			if (settlement.IsTown || settlement.IsVillage)
			{

				GatherTradeRumors(party, hero, settlement);
				return settlement;
			}
			else return null;


		}
        //This is called by the TradeRumorsMain method
        private static void GatherTradeRumors(MobileParty party, Hero hero, Settlement settlement)
		{
			//Check if the Mod is activated in the MCM menu
			if (LatestTradeRumorsSettings.Instance.LatestTradeRumorsActive==true)
			{
				try
				{

					float radiusBonus = 0.0f;
					//This where the base search area is calculated from the town settings and the trade skill modified by the skill bonus settings
					int bonusCalculation = (int)((hero.GetSkillValue(DefaultSkills.Trade) + 1) / (LatestTradeRumorsSettings.Instance.SearchRadiusBonus + 1.0f));
					float townSearchRadius = LatestTradeRumorsSettings.Instance.MaximumSearchRadius + bonusCalculation;
					//Check if the mod is set to use local rumors only
					if (LatestTradeRumorsSettings.Instance.GetOnlyLocalRumors == true)
					{
						try
						{
                            LatestTradeRumorsLocalPrices(party, settlement, townSearchRadius);
                            radiusBonus = ((LatestTradeRumorsSettings.Instance.MaximumNumberOfRumors + 1) / (bonusCalculation + 1)) * 25;
						}
						catch (Exception e)
						{
							MessageBox.Show("\nException occured while trying to gather the latest local rumors\n\n" + ExceptionHandler.ToString(e));
						}

					}

					if (LatestTradeRumorsSettings.Instance.GetOnlyLocalRumors == false)
					{
						try
						{
                            LatestTradeRumorsGlobalPrices(party);
                            radiusBonus = ((LatestTradeRumorsSettings.Instance.MaximumNumberOfRumors + 1) / (bonusCalculation + 1)) * 10;

						}
						catch (Exception e)
						{
							MessageBox.Show("\nException occured while trying to gather the latest global rumors\n\n" + ExceptionHandler.ToString(e));
						}
					}

				}
				catch (Exception e)
				{
					MessageBox.Show("\nException occured while trying to exit without activating Latest Trade Rumors\n\n" + ExceptionHandler.ToString(e));
				}
			}

		}
		//This is called by the GatherTradeRumors method when the mod is limited by distance
		private static void LatestTradeRumorsLocalPrices(MobileParty party, Settlement settlement, float townSearchRadius)
		{
			try
			{
				UpdateTradeRumors(party, LatestTradeRumorsSettings.Instance.MaximumNumberOfRumors, townSearchRadius, settlement);
				InformationManager.DisplayMessage(new InformationMessage($"Gathered the latest trade rumors from around {settlement}"));

			}
			catch (Exception e)
			{
				MessageBox.Show("\nException occured while trying to gather nearby trade rumors\n\n" + ExceptionHandler.ToString(e));
			}
		}
		//This is called by the GatherTradeRumors method when the mod is not limited by distance
		private static void LatestTradeRumorsGlobalPrices(MobileParty party)
		{
			try
			{
				//This uses 0 for townSearchRadius and null for settlement.  With this args the search is unlimited and includes all towns and villages if the option is checked in MCM
				UpdateTradeRumors(party, LatestTradeRumorsSettings.Instance.MaximumNumberOfRumors, 0, null);
				InformationManager.DisplayMessage(new InformationMessage("Gathered the latest trade rumors from everywhere"));

			}
			catch (Exception e)
			{
				MessageBox.Show("\nException occured while trying to gather trade rumors from everywhere\n\n" + ExceptionHandler.ToString(e));

			}

		}

		/// <summary>
		/// Update trade rumors in a settlement.  
		/// </summary>
		/// <param name="party">The player party</param>
		/// <param name="settlement">The current settlement</param>
		/// <param name="rumorsToAdd">The number of trade rumors to gather</param>
		/// <param name="townSearchRadius">The distance to search.  0 means search the entire map</param>
		private static void UpdateTradeRumors(MobileParty party, int rumorsToAdd=1, float townSearchRadius=0.0f, Settlement settlement=null)
		{
			//In this method existing trade rumors are removed by using Get Settlements from the dictionary and Get Trade Rumors from the List Access to these values uses the TradeRumorUtils Get/Set
			Dictionary<Settlement, CampaignTime> enteredSettlements = Campaign.Current.GetCampaignBehavior<TradeRumorsCampaignBehavior>().Get<Dictionary<Settlement, CampaignTime>>
				("_enteredSettlements");
			// Both collections are looked up by the private field names of the game's
			// TradeRumorsCampaignBehavior, so these strings must match those fields.
			List<TradeRumor> tradeRumors = Campaign.Current.GetCampaignBehavior<TradeRumorsCampaignBehavior>().Get<List<TradeRumor>>
				("_tradeRumors");

			// Track winners and add them at the end.
			List<TradeRumor> winners = new List<TradeRumor>();

			ItemRoster myItemRoster = party.ItemRoster;

            ItemRoster opponentItemRoster;
            // The other side's goods are the entered market's stock in local mode. In global mode
            // they come from the opposite party's roster only while party trade is active;
            // otherwise only the party's own goods are rated.
            if (settlement != null) 
                opponentItemRoster = settlement.ItemRoster; 
            else if(party.IsPartyTradeActive) 
            {
                InventoryLogic inventoryLogic = new InventoryLogic(Campaign.Current, PartyBase.MainParty);
                PartyBase oppositeParty = inventoryLogic.OppositeParty;
                opponentItemRoster = oppositeParty.ItemRoster; 
            }
            else 
                opponentItemRoster = null;

            int myItemRosterCount = myItemRoster.Count;
            int opponentItemRosterCount;
            if (opponentItemRoster != null) 
                opponentItemRosterCount = opponentItemRoster.Count; 
            else 
                opponentItemRosterCount = 0;
            int combinedItemRosterCount = myItemRosterCount + opponentItemRosterCount;
            // With nothing to rate, this returns before any rumour is removed or any settlement is
            // marked as entered.
            if (combinedItemRosterCount == 0) 
                return;

            ItemObject[] combinedItemRoster = new ItemObject[combinedItemRosterCount];
            // The party's items fill the first slots and the other roster's items follow. Distinct
            // below rates an item held by both sides only once.
            for (int count = 1; count <= myItemRosterCount; count++)
            {
                combinedItemRoster[count - 1] = myItemRoster.GetItemAtIndex(count - 1);
            }
            for (int count = 1; count <= opponentItemRosterCount; count++)
            {
                combinedItemRoster[myItemRosterCount + count - 1] = opponentItemRoster.GetItemAtIndex(count - 1);
            }

			// Go through every tradeable item on my person and the trading party
			foreach (var i_item in combinedItemRoster.Distinct())
			{
				// Reset candidate winners as we are processing a new item now.
				List<TradeRumor> candidates = new List<TradeRumor>();

				// If it is not a trade good we don't care for it.
				if (i_item.IsTradeGood)
				{
					// Towns: Go through every town
					foreach (var town in Town.AllTowns)
					{
						// A radius of 0 means no limit, so every settlement passes. A local radius
						// that works out to 0 would also search the whole map.
						float distanceToSettlement = 0;
						if (settlement != null) 
                            distanceToSettlement = Campaign.Current.Models.MapDistanceModel.GetDistance(settlement, town.Settlement);
						// If there is a settlement, it is within distance, or is the current settlement...
						if (townSearchRadius == 0 || distanceToSettlement <= townSearchRadius)
						{
							// ...keep the player's town list updated
							if (enteredSettlements.ContainsKey(town.Settlement))
							{
								// This removal repeats for every trade good, and winners, which
								// holds the picks of all goods so far, is appended after each
								// good. Every winner's settlement is in range and is cleared again
								// on the next good's pass, so each pick ends up in the list only
								// once.
								enteredSettlements[town.Settlement] = CampaignTime.Now;
								// remove the settlement from the trade rumors list because we have checked for rumors and will add the new ones
								tradeRumors.RemoveSettlementRumors(town.Settlement);
							}
							else enteredSettlements.Add(town.Settlement, CampaignTime.Now);

							// Create a trade rumor for that item in the current town.
							candidates.Add(new TradeRumor(town.Settlement, i_item, town.MarketData.GetPrice(i_item, party, false, null), town.MarketData.GetPrice(i_item, party, true, null), 5));
						}
					}

					// Villages:
					if (LatestTradeRumorsSettings.Instance.GetRumorsFromVillages)
					{
						foreach (var village in Village.All)
						{
							float distanceToSettlement = 0;
							if (settlement != null)
                                distanceToSettlement = Campaign.Current.Models.MapDistanceModel.GetDistance(settlement, village.Settlement);
							// If there is a settlement, it is within distance, or is the current settlement...
							if (townSearchRadius == 0 || distanceToSettlement <= townSearchRadius)
							{
								// ...keep the player's town list updated
								if (enteredSettlements.ContainsKey(village.Settlement))
								{
									enteredSettlements[village.Settlement] = CampaignTime.Now;
									// remove the settlement from the trade rumors list because we have checked for rumors and will add the new ones
									tradeRumors.RemoveSettlementRumors(village.Settlement);
								}
								else enteredSettlements.Add(village.Settlement, CampaignTime.Now);



								// Create a trade rumor for that item in the current town.
								candidates.Add(new TradeRumor(village.Settlement, i_item, village.MarketData.GetPrice(i_item, party, false, PartyBase.MainParty), village.MarketData.GetPrice(i_item, party, true, PartyBase.MainParty), 5));
							}
						}
					}

					// Candidate selection based on highest selling price.
					int max_winners = 1;
					// Sorted by sell price, highest first. The counter starts at 1 and the loop
					// stops once it passes rumorsToAdd, so rumorsToAdd 3 takes the first three
					// candidates and 0 takes none. List.Sort is not stable, so which of several
					// equally priced places wins is not fixed.
					candidates.Sort(delegate (TradeRumor a, TradeRumor b) { return b.SellPrice.CompareTo(a.SellPrice); });
					foreach (var candidate in candidates)
					{
						if (max_winners++ > rumorsToAdd)
						{
							break;
						}
						// Prevents adding the same candidate twice, which would happen if his item has the maximum sell price and the purchase price.
						if (!winners.Contains(candidate))
						{
							winners.Add(candidate);
						}
					}
					// Candidate selection based on lowest buying price.
					max_winners = 1;
					// Sorted by buy price, lowest first. Together with the list above, each good
					// gets at most 2 * rumorsToAdd rumours.
					candidates.Sort(delegate (TradeRumor a, TradeRumor b) { return a.BuyPrice.CompareTo(b.BuyPrice); });
					foreach (var candidate in candidates)
					{
					    if (max_winners++ > rumorsToAdd) 
					    {
					        break;
					    }
					    // Prevents adding the same candidate twice, which would happen if his item has the maximum sell price and the purchase price.
					    if (!winners.Contains(candidate)) 
					    {
					        winners.Add(candidate);
					    }
					}

					// Add rumors to the main list.
					tradeRumors.AddRange(winners);
				}
			}

			// Set the list active on the game.
			Campaign.Current.GetCampaignBehavior<TradeRumorsCampaignBehavior>().Set("_tradeRumors", tradeRumors);
			Campaign.Current.GetCampaignBehavior<TradeRumorsCampaignBehavior>().Set("_enteredSettlements", enteredSettlements);
		}

	}
}
