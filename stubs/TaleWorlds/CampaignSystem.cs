// Stand-in for Mount & Blade II: Bannerlord's API (TaleWorlds.CampaignSystem): only what WorkshopRework and its host call.
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.CampaignSystem
{
    public class Campaign
    {
        public Campaign() { Current = this; }

        public static Campaign Current { get; private set; }
        public List<Settlement> Settlements { get; } = new List<Settlement>();
        public GameModels Models { get; } = new GameModels();
        public CampaignEvents CampaignEvents { get; } = new CampaignEvents();
        public int DaysPassed { get; set; }
    }

    public class GameModels
    {
        public WorkshopModel WorkshopModel { get; } = new WorkshopModel();
    }

    public class WorkshopModel
    {
        public int GetInitialCapital(int level) => 1000 * level;
        public int GetUpgradeCost(int currentLevel) => 1000 * currentLevel;
        public int GetBuyingCostForPlayer(Workshop workshop) => workshop.Capital + 2000 * workshop.Level;
        public int GetSellingCost(Workshop workshop) => GetBuyingCostForPlayer(workshop) / 2;

        // The richest other owner of a workshop in the town takes it over.
        public Hero SelectNextOwnerForWorkshop(Town town, Workshop workshop, Hero excludedHero, int requiredGold = 0)
            => town.Workshops.Select(w => w.Owner).Where(h => h != excludedHero).OrderByDescending(h => h.Gold).First();
    }

    public class CampaignEvents
    {
        private readonly MbEvent<CampaignGameStarter> _onSessionLaunchedEvent = new MbEvent<CampaignGameStarter>();
        private readonly MbEvent _dailyTickEvent = new MbEvent();

        public static MbEvent<CampaignGameStarter> OnSessionLaunchedEvent => Campaign.Current.CampaignEvents._onSessionLaunchedEvent;
        public static MbEvent DailyTickEvent => Campaign.Current.CampaignEvents._dailyTickEvent;
    }

    public class MbEvent
    {
        private readonly List<Action> _listeners = new List<Action>();
        /// <summary>
        /// The owner is ignored; Bannerlord keeps it so that ClearListeners(owner) can remove that
        /// owner's listeners.
        /// </summary>
        public void AddNonSerializedListener(object owner, Action action) => _listeners.Add(action);
        public void Invoke() => _listeners.ForEach(listener => listener());
    }

    public class MbEvent<T>
    {
        private readonly List<Action<T>> _listeners = new List<Action<T>>();
        public void AddNonSerializedListener(object owner, Action<T> action) => _listeners.Add(action);
        public void Invoke(T argument) => _listeners.ForEach(listener => listener(argument));
    }

    public abstract class CampaignBehaviorBase
    {
        public abstract void RegisterEvents();
        public abstract void SyncData(IDataStore dataStore);
    }

    public interface IDataStore
    {
        bool SyncData<T>(string key, ref T data);
    }

    public class CampaignGameStarter : IGameStarter
    {
        public List<CampaignBehaviorBase> CampaignBehaviors { get; } = new List<CampaignBehaviorBase>();
        public List<GameMenuOption> MenuOptions { get; } = new List<GameMenuOption>();

        public void AddBehavior(CampaignBehaviorBase campaignBehavior) => CampaignBehaviors.Add(campaignBehavior);

        public void AddGameMenuOption(string menuId, string optionId, string optionText, GameMenuOption.OnConditionDelegate condition,
            GameMenuOption.OnConsequenceDelegate consequence, bool isLeave = false, int index = -1, bool isRepeatable = false)
            => MenuOptions.Add(new GameMenuOption(menuId, optionId, optionText, condition, consequence));
    }

    public struct CampaignTime
    {
        private readonly int _day;
        private CampaignTime(int day) { _day = day; }
        /// <summary>
        /// Counts whole days from DaysPassed only, whereas the game's CampaignTime also advances
        /// within a day.
        /// </summary>
        public static CampaignTime Now => new CampaignTime(Campaign.Current.DaysPassed);
        public override string ToString() => "Day " + _day;
    }

    public class Hero
    {
        public Hero(TextObject name, int gold) { Name = name; Gold = gold; }

        public static Hero MainHero { get; set; }
        public TextObject Name { get; }
        public int Gold { get; set; }
        public int TradeXp { get; set; } // the hero's Trade skill experience
    }

    public class Settlement
    {
        public Settlement(string stringId, Town town) { StringId = stringId; Town = town; town.Settlement = this; }

        public static Settlement CurrentSettlement { get; set; }
        public string StringId { get; }
        public Town Town { get; }
        public bool IsTown => Town != null;
        public ItemRoster ItemRoster { get; } = new ItemRoster();
    }

    public class Town
    {
        public Town(TextObject name, BasicCultureObject culture, int gold) { Name = name; Culture = culture; Gold = gold; }

        public TextObject Name { get; }
        public BasicCultureObject Culture { get; }
        public Settlement Settlement { get; internal set; }
        public Workshop[] Workshops { get; set; }
        public List<Village> Villages { get; } = new List<Village>();
        public TownMarketData MarketData { get; } = new TownMarketData();
        public int Gold { get; private set; }
        public void ChangeGold(int changeAmount) => Gold += changeAmount;
    }

    public class Village
    {
        public Village(TextObject name) { Name = name; }
        public TextObject Name { get; }
    }

    public class TownMarketData
    {
        /// <summary>
        /// Returns the item's base value whatever the arguments; in the game the price depends on
        /// the town's supply and demand and on whether it is buying or selling.
        /// </summary>
        public int GetPrice(ItemObject item, object tradingParty = null, bool isSelling = false, object merchantParty = null) => item.Value;
    }

    public class Workshop
    {
        public Workshop(Settlement settlement, WorkshopType workshopType, Hero owner, int capital)
        {
            Settlement = settlement;
            WorkshopType = workshopType;
            Owner = owner;
            Capital = InitialCapital = capital;
        }

        public Settlement Settlement { get; }
        public WorkshopType WorkshopType { get; internal set; }
        public Hero Owner { get; internal set; }
        public int Capital { get; internal set; }
        public int InitialCapital { get; internal set; }
        public int Level { get; private set; } = 1;
        public void ChangeGold(int changeAmount) => Capital += changeAmount;
        public void Upgrade() => Level++;
    }

    public class WorkshopType
    {
        public WorkshopType(TextObject name, bool isHidden, params Production[] productions) { Name = name; IsHidden = isHidden; Productions = productions; }

        public static List<WorkshopType> All => MBObjectManager.Instance.GetObjectTypeList<WorkshopType>();
        public TextObject Name { get; }
        public bool IsHidden { get; }
        public IReadOnlyList<Production> Productions { get; }

        public class Production
        {
            public Production(float conversionSpeed, (ItemCategory, int)[] inputs, (ItemCategory, int)[] outputs)
            {
                ConversionSpeed = conversionSpeed;
                Inputs = inputs;
                Outputs = outputs;
            }

            public float ConversionSpeed { get; }
            public IReadOnlyList<(ItemCategory, int)> Inputs { get; }
            public IReadOnlyList<(ItemCategory, int)> Outputs { get; }
        }
    }

    public class ItemRoster
    {
        private readonly List<ItemObject> _items = new List<ItemObject>();
        private readonly List<int> _numbers = new List<int>();

        public int Count => _items.Count;
        public int FindIndexOfItem(ItemObject item) => _items.IndexOf(item);
        public ItemObject GetItemAtIndex(int index) => _items[index];
        public int GetElementNumber(int index) => index < 0 ? 0 : _numbers[index];
        public int GetItemNumber(ItemObject item) => GetElementNumber(FindIndexOfItem(item));

        public void AddToCounts(ItemObject item, int number)
        {
            int index = FindIndexOfItem(item);
            if (index < 0)
            {
                _items.Add(item);
                _numbers.Add(0);
                index = Count - 1;
            }
            _numbers[index] += number;
            if (_numbers[index] <= 0)
            {
                _items.RemoveAt(index);
                _numbers.RemoveAt(index);
            }
        }
    }

    public static class InventoryManager
    {
        public static ItemRoster OpenStash { get; set; } // the stash screen's roster until the player leaves it
        /// <summary>
        /// Only records the roster; the game opens the inventory screen on it.
        /// </summary>
        public static void OpenScreenAsStash(ItemRoster stash) => OpenStash = stash;
    }
}

namespace TaleWorlds.CampaignSystem.GameMenus
{
    public class GameMenuOption
    {
        public enum LeaveType { Default, Manage }

        public delegate bool OnConditionDelegate(MenuCallbackArgs args);
        public delegate void OnConsequenceDelegate(MenuCallbackArgs args);

        public GameMenuOption(string menuId, string idString, string text, OnConditionDelegate onCondition, OnConsequenceDelegate onConsequence)
        {
            MenuId = menuId;
            IdString = idString;
            Text = text;
            OnCondition = onCondition;
            OnConsequence = onConsequence;
        }

        public string MenuId { get; }
        public string IdString { get; }
        public string Text { get; }
        public OnConditionDelegate OnCondition { get; }
        public OnConsequenceDelegate OnConsequence { get; }
    }

    public class MenuCallbackArgs
    {
        public GameMenuOption.LeaveType optionLeaveType;
    }
}

namespace TaleWorlds.CampaignSystem.Actions
{
    public static class GiveGoldAction
    {
        public static void ApplyForCharacterToSettlement(Hero giverHero, Settlement settlement, int goldAmount)
        {
            giverHero.Gold -= goldAmount;
            settlement.Town.ChangeGold(goldAmount);
        }
    }

    public static class ChangeOwnerOfWorkshopAction
    {
        public static void ApplyByTrade(Workshop workshop, Hero newOwner, WorkshopType workshopType, int capital, bool upgradable, int cost)
        {
            newOwner.Gold -= cost;
            workshop.Owner.Gold += cost;
            workshop.Owner = newOwner;
            workshop.WorkshopType = workshopType;
            workshop.Capital = workshop.InitialCapital = capital;
        }
    }

    public static class ChangeProductionTypeOfWorkshopAction
    {
        public static void Apply(Workshop workshop, WorkshopType newWorkshopType, bool ignoreCost = false)
        {
            if (!ignoreCost)
            {
                workshop.Owner.Gold -= 2000; // the change cost that the Workshop screen's hint names
            }
            workshop.WorkshopType = newWorkshopType;
        }
    }
}

namespace TaleWorlds.CampaignSystem.CharacterDevelopment.Managers
{
    public static class SkillLevelingManager
    {
        public static void OnTradeProfitMade(Hero hero, int tradeProfit) => hero.TradeXp += tradeProfit;
    }
}
