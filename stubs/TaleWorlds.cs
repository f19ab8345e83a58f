// A plain stand-in for Mount & Blade II: Bannerlord (TaleWorlds.*): the types and members that the
// mod calls, working on a small world that the caller builds, and the game's own part around a mod:
// starting a campaign with its submodules and moving a party into and out of settlements.
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem.SandBox.CampaignBehaviors;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

namespace TaleWorlds.MountAndBlade
{
    public abstract class MBSubModuleBase
    {
        protected internal virtual void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
        }
    }
}

namespace TaleWorlds.Core
{
    public class Game
    {
    }

    public interface IGameStarter
    {
    }

    public class InformationMessage
    {
        public InformationMessage(string information)
        {
            Information = information;
        }
        public string Information { get; }
    }

    public static class InformationManager
    {
        // The game shows the message in its log; the stand-in writes it to standard output
        public static void DisplayMessage(InformationMessage message)
        {
            Console.WriteLine(message.Information);
        }
    }

    public class ItemObject
    {
        private readonly string name;
        public ItemObject(string name, bool isTradeGood)
        {
            this.name = name;
            IsTradeGood = isTradeGood;
        }
        public bool IsTradeGood { get; }
        public override string ToString() => name;
    }

    public class SkillObject
    {
    }

    public static class DefaultSkills
    {
        public static SkillObject Trade { get; } = new SkillObject();
    }
}

namespace TaleWorlds.CampaignSystem
{
    public interface IDataStore
    {
    }

    public abstract class CampaignBehaviorBase
    {
        public abstract void RegisterEvents();
        public abstract void SyncData(IDataStore dataStore);
    }

    // An event of the current campaign and the listeners that behaviours added to it
    public class CampaignEvent<TAction> where TAction : Delegate
    {
        private readonly List<TAction> listeners = new List<TAction>();
        /// <summary>
        /// The owner is dropped here; the game keeps it so that an owner's listeners can be
        /// cleared.
        /// </summary>
        public void AddNonSerializedListener(object owner, TAction action)
        {
            listeners.Add(action);
        }
        internal void Invoke(params object[] arguments)
        {
            foreach (var listener in listeners) listener.DynamicInvoke(arguments);
        }
    }

    public static class CampaignEvents
    {
        public static CampaignEvent<Action<CampaignGameStarter>> OnSessionLaunchedEvent { get; internal set; }
        public static CampaignEvent<Action<MobileParty, Settlement, Hero>> SettlementEntered { get; internal set; }
    }

    public class CampaignGameStarter : IGameStarter
    {
        internal List<CampaignBehaviorBase> Behaviors { get; } = new List<CampaignBehaviorBase>();
        public void AddBehavior(CampaignBehaviorBase campaignBehavior)
        {
            Behaviors.Add(campaignBehavior);
        }
    }

    public class Campaign
    {
        private List<CampaignBehaviorBase> behaviors;
        internal List<Settlement> Settlements { get; private set; }
        internal MobileParty MainParty { get; private set; }
        public static Campaign Current { get; private set; }
        public GameModels Models { get; } = new GameModels();
        public T GetCampaignBehavior<T>() => behaviors.OfType<T>().FirstOrDefault();

        // The game's part in starting or loading a campaign on a world: each submodule's OnGameStart,
        // then the game's TradeRumorsCampaignBehavior and the starter's behaviours register their
        // events, fresh for this campaign, and the session is launched
        public static Campaign Start(List<Settlement> settlements, MobileParty mainParty, params MBSubModuleBase[] subModules)
        {
            var game = new Game();
            var starter = new CampaignGameStarter();
            foreach (var subModule in subModules) subModule.OnGameStart(game, starter);
            CampaignEvents.OnSessionLaunchedEvent = new CampaignEvent<Action<CampaignGameStarter>>();
            CampaignEvents.SettlementEntered = new CampaignEvent<Action<MobileParty, Settlement, Hero>>();
            var behaviors = new List<CampaignBehaviorBase> { new TradeRumorsCampaignBehavior() };
            behaviors.AddRange(starter.Behaviors);
            Current = new Campaign { behaviors = behaviors, Settlements = settlements, MainParty = mainParty };
            foreach (var behavior in behaviors) behavior.RegisterEvents();
            CampaignEvents.OnSessionLaunchedEvent.Invoke(starter);
            return Current;
        }
    }

    public class GameModels
    {
        public MapDistanceModel MapDistanceModel { get; } = new MapDistanceModel();
    }

    public class MapDistanceModel
    {
        public float GetDistance(Settlement fromSettlement, Settlement toSettlement)
        {
            float x = fromSettlement.X - toSettlement.X, y = fromSettlement.Y - toSettlement.Y;
            return (float)Math.Sqrt(x * x + y * y);
        }
    }

    // The campaign's clock: the stand-in's time runs with the machine's
    public struct CampaignTime
    {
        internal float Hours;
        public static CampaignTime Now => new CampaignTime { Hours = Environment.TickCount / 3600000f };
    }

    public class Hero
    {
        private readonly Dictionary<SkillObject, int> skills = new Dictionary<SkillObject, int>();
        public static Hero MainHero => MobileParty.MainParty.LeaderHero;
        public bool IsPrisoner { get; set; }
        // The settlements visited, the most recent last
        public Dictionary<Settlement, float> VisitedSettlements { get; } = new Dictionary<Settlement, float>();
        public int GetSkillValue(SkillObject skill) => skills.TryGetValue(skill, out var value) ? value : 0;
        public void SetSkillValue(SkillObject skill, int value)
        {
            skills[skill] = value;
        }
    }

    public class ItemRoster : List<ItemObject>
    {
        public ItemObject GetItemAtIndex(int index) => this[index];
    }

    public class PartyBase
    {
        public static PartyBase MainParty => MobileParty.MainParty.Party;
        public ItemRoster ItemRoster { get; } = new ItemRoster();
    }

    public class MobileParty
    {
        public MobileParty(Hero leaderHero)
        {
            LeaderHero = leaderHero;
        }
        public static MobileParty MainParty => Campaign.Current.MainParty;
        public Hero LeaderHero { get; }
        public PartyBase Party { get; } = new PartyBase();
        public ItemRoster ItemRoster => Party.ItemRoster;
        public bool IsPartyTradeActive { get; set; }
        // Where the party stands, null on the map
        public Settlement CurrentSettlement { get; set; }

        // The game's part when the party enters a settlement: it stands there, its leader's visits
        // record it as the most recent and SettlementEntered fires
        public void EnterSettlement(Settlement settlement)
        {
            CurrentSettlement = settlement;
            var earlier = LeaderHero.VisitedSettlements.Where(visit => visit.Key != settlement).ToList();
            LeaderHero.VisitedSettlements.Clear();
            foreach (var visit in earlier) LeaderHero.VisitedSettlements.Add(visit.Key, visit.Value);
            LeaderHero.VisitedSettlements.Add(settlement, CampaignTime.Now.Hours);
            CampaignEvents.SettlementEntered.Invoke(this, settlement, LeaderHero);
        }

        // The party leaves its settlement for the map
        public void LeaveSettlement()
        {
            CurrentSettlement = null;
        }
    }

    // A settlement at a map position: a town, a village, or neither (a castle), with its market's
    // stock and prices
    public class Settlement
    {
        private readonly string name;
        internal readonly float X, Y;
        public Settlement(string name, float x, float y, bool isTown, bool isVillage)
        {
            this.name = name;
            X = x;
            Y = y;
            IsTown = isTown;
            IsVillage = isVillage;
        }
        public static Settlement CurrentSettlement => MobileParty.MainParty.CurrentSettlement;
        public bool IsTown { get; }
        public bool IsVillage { get; }
        public PartyBase Party { get; } = new PartyBase();
        public ItemRoster ItemRoster => Party.ItemRoster;
        public MarketData MarketData { get; } = new MarketData();
        public override string ToString() => name;
    }

    public class Town
    {
        public static IEnumerable<Town> AllTowns => Campaign.Current.Settlements.Where(s => s.IsTown).Select(s => new Town { Settlement = s });
        public Settlement Settlement { get; private set; }
        public MarketData MarketData => Settlement.MarketData;
    }

    public class Village
    {
        public static IEnumerable<Village> All => Campaign.Current.Settlements.Where(s => s.IsVillage).Select(s => new Village { Settlement = s });
        public Settlement Settlement { get; private set; }
        public MarketData MarketData => Settlement.MarketData;
    }

    // A market's prices: what a party pays to buy an item there and gets for selling it there
    public class MarketData
    {
        private readonly Dictionary<ItemObject, (int buy, int sell)> prices = new Dictionary<ItemObject, (int buy, int sell)>();
        public void SetPrice(ItemObject item, int buyPrice, int sellPrice)
        {
            prices[item] = (buyPrice, sellPrice);
        }
        /// <summary>
        /// Both party arguments are ignored and a fixed table is read, whereas the game's price
        /// also depends on the trading parties.
        /// </summary>
        public int GetPrice(ItemObject item, MobileParty tradingParty, bool isSelling, PartyBase merchantParty) => isSelling ? prices[item].sell : prices[item].buy;
    }

    // The trade screen's logic: the party traded with is the market where the main party stands
    public class InventoryLogic
    {
        public InventoryLogic(Campaign campaign, PartyBase party)
        {
        }
        public PartyBase OppositeParty => Settlement.CurrentSettlement?.Party;
    }

    public class TradeRumor
    {
        /// <summary>
        /// daysToExpire is dropped in this stub, whereas the game's rumour keeps an expiry time.
        /// </summary>
        public TradeRumor(Settlement settlement, ItemObject itemObject, int buyPrice, int sellPrice, int daysToExpire)
        {
            Settlement = settlement;
            ItemObject = itemObject;
            BuyPrice = buyPrice;
            SellPrice = sellPrice;
        }
        public Settlement Settlement { get; }
        public ItemObject ItemObject { get; }
        public int BuyPrice { get; }
        public int SellPrice { get; }
    }
}

namespace TaleWorlds.CampaignSystem.SandBox.CampaignBehaviors
{
    // The game's own behaviour holding the trade rumours that its trade screen shows
    public class TradeRumorsCampaignBehavior : CampaignBehaviorBase
    {
        private List<TradeRumor> _tradeRumors = new List<TradeRumor>();
        private Dictionary<Settlement, CampaignTime> _enteredSettlements = new Dictionary<Settlement, CampaignTime>();
        public List<TradeRumor> TradeRumors => _tradeRumors;
        public override void RegisterEvents()
        {
        }
        /// <summary>
        /// This stub saves nothing, whereas the game's behaviour saves its rumours and entered
        /// settlements with the campaign.
        /// </summary>
        public override void SyncData(IDataStore dataStore)
        {
        }
    }
}
