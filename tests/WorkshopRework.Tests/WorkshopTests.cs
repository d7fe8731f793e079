/*
 * Tests that drive a full campaign through text commands to the host and check each feature of the
 * workshop behaviour. Covered features are the menu entry, the management screen, buying and
 * selling, upgrades, production changes, toggles, price prompts, daily production, market trading
 * and save/load. Each test sends commands through Run and asserts on the joined text the host
 * returns, or reads game objects and the behaviour's static dictionaries directly. The constructor
 * resets the shared statics and builds a fresh host before every test. A test's commands run in
 * the order given, so each command sees the state the earlier ones left.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.Engine.Screens;
using WorkshopRework.Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WorkshopRework.Tests
{
    // Each test starts a campaign through the host, which loads the module as the game does. BetterWorkshopBehavior keeps
    // its state in statics, so the tests run one at a time, each with them as a new game process has them: empty, no screen open.
    public class WorkshopTests
    {
        private readonly GameHost _host;
        private readonly Town _pravend;

        public WorkshopTests()
        {
            // The screen is removed before the dictionaries are cleared, so the reset does not
            // depend on what a view model still holds.
            BetterWorkshopBehavior.DeleteVMLayer();
            // Every static field that holds an IDictionary is emptied, whatever its key or value
            // types; fields of other types fail the cast and keep their values.
            foreach (FieldInfo field in typeof(BetterWorkshopBehavior).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                (field.GetValue(null) as IDictionary)?.Clear();
            }
            // The host is built from the test output directory, where the module files it loads
            // sit beside the test assembly.
            _host = new GameHost(AppContext.BaseDirectory);
            // The first town the host lists is the one the tests call Pravend.
            _pravend = _host.Towns[0];
        }

        /// <summary>
        /// The tests treat the workshop at index 1 as the one the player owns.
        /// </summary>
        private Workshop PlayerWorkshop => _pravend.Workshops[1];
        /// <summary>
        /// Read through the behaviour on each access, so the stash reflects any reload or reset
        /// since the last read.
        /// </summary>
        private ItemRoster Stash => BetterWorkshopBehavior.getInventoryForTown(_pravend);
        private ItemRoster Market => _pravend.Settlement.ItemRoster;

        /// <summary>
        /// Executes the commands in order and joins their outputs with no separator, so an
        /// assertion can match text from any of them.
        /// </summary>
        private string Run(params string[] lines) => string.Concat(lines.Select(_host.Execute));

        [Fact]
        public void StartAddsTheBehaviourAndRunsQueuedActionsOnTheNextTickOnly()
        {
            // Starting the campaign registers exactly one behaviour, and it is
            // BetterWorkshopBehavior.
            Assert.IsType<BetterWorkshopBehavior>(Assert.Single(_host.Starter.CampaignBehaviors));
            int runs = 0;
            // The outer action queues the inner one while ticking, and the inner action must wait
            // for a later tick, so runs is still 0 after the first status.
            SubModule.ExecuteActionOnNextTick(() => SubModule.ExecuteActionOnNextTick(() => runs++));
            Assert.Equal(0, runs);
            Run("status");
            Assert.Equal(0, runs);
            Run("status");
            Assert.Equal(1, runs);
        }

        [Fact]
        public void ManageWorkshopShowsOnlyWhereThePlayerOwnsOneAndOpensTheScreenUntilClosed()
        {
            // Balgard has no player workshop, so the menu leaves the option out.
            Assert.DoesNotContain("workshop_manage", Run("town Balgard", "menu"));
            Assert.Contains("workshop_manage: Manage Workshop", Run("town Pravend", "menu"));
            Stash.AddToCounts(_host.Item("grain"), 4);

            // The day converts the 4 grain in the stash, which is why the production log shows 4
            // Beer on Day 1.
            string screen = Run("day", "select workshop_manage", "show");

            Assert.Matches("Text=\"Item\"\\s+TextWidget Text=\"Amount\"\\s+TextWidget Text=\"Date\"\\s+ListPanel\\s+"
                + "TextWidget Text=\"Beer\"\\s+TextWidget Text=\"4\"\\s+TextWidget Text=\"Day 1\"", screen);
            Assert.Matches("(?s)Text=\"You\".+Text=\"Gerdin the Merchant\".+Text=\"Olek the Artisan\".+Text=\"Ameria\"", screen);
            // The player owns workshop 1, so its button reads Sell.
            Assert.Matches("Brush=\"ButtonBrush2 #7F3A3AFF\" IsEnabled=\"True\" Command.Click=\"Workshop1BuySell\".*\\s+TextWidget Text=\"Sell \"", screen);
            // Upgrade is disabled for workshop 2, which the player does not own.
            Assert.Contains("IsEnabled=\"False\" Command.Click=\"Upgrade2\"", screen);

            Run("click Close");
            Assert.Empty(ScreenManager.TopScreen.Layers);
            Assert.Contains("No screen is open", Run("show"));
        }

        [Fact]
        public void BuySellSellsThePlayersWorkshopAndBuysItBack()
        {
            string screen = Run("select workshop_manage", "click Workshop1BuySell", "show");

            Assert.Equal("Gerdin the Merchant", PlayerWorkshop.Owner.Name.ToString());
            // The expected gold is 5000 + (1000 + 2000) / 2 = 6500, the figure the buy-back check
            // below subtracts 3000 from.
            Assert.Equal(5000 + (1000 + 2000) / 2, Hero.MainHero.Gold);
            Assert.Matches("Command.Click=\"Workshop1BuySell\".*\\s+TextWidget Text=\"Buy \"", screen);
            // Once the player owns no workshop in the town, the menu option disappears again.
            Assert.DoesNotContain("workshop_manage", Run("menu"));

            Run("click Workshop1BuySell");
            Assert.Same(Hero.MainHero, PlayerWorkshop.Owner);
            Assert.Equal(6500 - 3000, Hero.MainHero.Gold);
        }

        [Fact]
        public void UpgradeRaisesTheLevelOfThePlayersWorkshopAndTakesItsCost()
        {
            Run("select workshop_manage", "click Upgrade1");

            Assert.Equal(2, PlayerWorkshop.Level);
            // From the 5000 implied by the sale test, the upgrade took 1000 from the hero and left
            // the workshop with 2000 capital.
            Assert.Equal(4000, Hero.MainHero.Gold);
            Assert.Equal(2000, PlayerWorkshop.Capital);
            Assert.Contains("no enabled Upgrade2", Run("click Upgrade2"));
        }

        [Fact]
        public void ChangeOffersTheOtherVisibleTypesAndChangesTheProduction()
        {
            string inquiry = Run("select workshop_manage", "click Change1");
            // Smithy is the only other type offered, so nothing is numbered 2.
            Assert.Contains("Choose Production (pick at most 1)\n  1. Smithy\n", inquiry);
            Assert.DoesNotContain("2.", inquiry);

            Run("pick 1");

            Assert.Equal("Smithy", PlayerWorkshop.WorkshopType.Name.ToString());
            // Changing production took 2000 from the 5000 start, and the management screen stays
            // as the single layer.
            Assert.Equal(3000, Hero.MainHero.Gold);
            Assert.Single(ScreenManager.TopScreen.Layers);
        }

        [Fact]
        public void TogglesFlipOnAndOff()
        {
            string screen = Run("select workshop_manage", "click SellOutputs", "click BuyInputs", "click BuyInputs", "show");

            Assert.Matches("Command.Click=\"SellOutputs\"\\s+TextWidget Text=\"On\"", screen);
            Assert.Matches("Command.Click=\"BuyInputs\"\\s+TextWidget Text=\"Off\"", screen);
            // The toggle states are kept per town: one click of SellOutputs turns it on, and two
            // clicks of BuyInputs leave it off.
            Assert.True(BetterWorkshopBehavior.sellOutputs[_pravend]);
            Assert.False(BetterWorkshopBehavior.buyInputs[_pravend]);
        }

        [Fact]
        public void MaxBuyAsksForThePriceOnTheNextTickAndRefusesWhatIsNotAPositiveNumber()
        {
            Assert.Contains("Inquiry: Set Price", Run("select workshop_manage", "click MaxBuy", "pick 1"));
            Assert.Contains("Input was not a number", Run("type abc"));
            // ok dismisses the error before the next prompt is opened.
            Assert.Contains("Input must be a positive number", Run("ok", "click MaxBuy", "pick 1", "type 0"));
            // pick with no number chooses nothing, so no price prompt follows.
            Assert.DoesNotContain("Set Price", Run("ok", "click MaxBuy", "pick"));

            // Reopening MaxBuy lists the stored price beside the item.
            Assert.Contains("1. Grain : 25", Run("click MaxBuy", "pick 1", "type 25", "click MaxBuy"));
        }

        [Fact]
        public void InfoHintNamesTheCapacityThatProductionUsesAndEndHintHidesIt()
        {
            // Hint 8 reports a production capacity of 4, the limit the production test relies on.
            Assert.Contains("Production Capacity: 4\n", Run("select workshop_manage", "click ExecuteBeginHint8"));
            Assert.DoesNotContain("Hint:", Run("click ExecuteEndHint"));
        }

        [Fact]
        public void ProductionTakesInputsFromTheStashUpToTheCapacityAndKeepsOutputs()
        {
            Run("select workshop_manage", "click Inventory", "deposit grain 6");

            // With 6 grain and capacity 4, the first day makes 4 beer and leaves 2 grain.
            Assert.Contains("Message: Brewery in Pravend produced 4 Beer today", Run("day"));
            Assert.Equal(2, Stash.GetItemNumber(_host.Item("grain")));
            Assert.Equal(4, Stash.GetItemNumber(_host.Item("beer")));
            // The second day uses the remaining 2 grain, and the third has none, so nothing is
            // logged.
            Assert.Contains("produced 2 Beer", Run("day"));
            Assert.DoesNotContain("produced", Run("day"));
            // The log keeps one entry per producing day, in order.
            Assert.Equal(new[] { 4, 2 }, BetterWorkshopBehavior.productionLogs[_pravend].Select(entry => entry._amount));
        }

        [Fact]
        public void SellOutputsSellsTradeGoodsOnlyAtOrAboveTheMinSellPrice()
        {
            Stash.AddToCounts(_host.Item("grain"), 8);
            // With a minimum of 41 the beer stays in the stash and the capital is unchanged at
            // 1000.
            Run("select workshop_manage", "click SellOutputs", "click MinSell", "pick 1", "type 41", "day");
            Assert.Equal(4, Stash.GetItemNumber(_host.Item("beer")));
            Assert.Equal(1000, PlayerWorkshop.Capital);

            Run("click MinSell", "pick 1", "type 40", "day");
            Assert.Equal(4, Stash.GetItemNumber(_host.Item("beer")));
            // At a minimum of 40 the second day's 4 beer are sold to the market at 40 each, adding
            // 160 to the capital.
            Assert.Equal(4, Market.GetItemNumber(_host.Item("beer")));
            Assert.Equal(1000 + 4 * 40, PlayerWorkshop.Capital);
        }

        [Fact]
        public void NonTradeGoodsOfTheTownsCultureGoToTheMarketForAtMost500AndProfitGivesTradeXp()
        {
            // The type is changed by the game action directly, bypassing the screen and its cost.
            ChangeProductionTypeOfWorkshopAction.Apply(PlayerWorkshop, WorkshopType.All.First(type => type.Name.ToString() == "Smithy"), true);
            Stash.AddToCounts(_host.Item("iron"), 2);

            Assert.Contains("produced 2 Imperial Sword", Run("day"));
            Assert.Equal(2, Market.GetItemNumber(_host.Item("imperial_sword")));
            // Only the item of the town's culture is sold, and the stash ends empty.
            Assert.Equal(0, Market.GetItemNumber(_host.Item("sturgian_axe")));
            Assert.Equal(0, Stash.Count);
            Assert.Equal(1000 + 2 * 500, PlayerWorkshop.Capital);

            Run("day");
            // The profit from the day before is credited as 100 trade XP on the next day.
            Assert.Equal(100, Hero.MainHero.TradeXp);
        }

        [Fact]
        public void BuyInputsBuysFromTheMarketUpToTheMaxBuyPriceWhileCapitalStaysAboveInitial()
        {
            Run("select workshop_manage", "click BuyInputs", "day");
            Assert.Equal(0, Stash.Count);

            PlayerWorkshop.ChangeGold(55);
            // With a maximum buy price of 9, no grain is bought.
            Run("click MaxBuy", "pick 1", "type 9", "day");
            Assert.Equal(0, Stash.Count);

            Run("click MaxBuy", "pick 1", "type 10", "day");
            Assert.Equal(6, Stash.GetItemNumber(_host.Item("grain")));
            Assert.Equal(14, Market.GetItemNumber(_host.Item("grain")));
            // At 10 each, 6 grain cost 60, so the capital goes 1000 + 55 - 60 = 995 and the market
            // drops from 20 to 14.
            Assert.Equal(995, PlayerWorkshop.Capital);
        }

        [Fact]
        public void SaveAndLoadBringBackPricesStashesAndToggles()
        {
            string file = Path.GetTempFileName();
            Stash.AddToCounts(_host.Item("grain"), 3);
            // The save captures a price of 25, SellOutputs on and 3 grain in the stash.
            Run("select workshop_manage", "click MaxBuy", "pick 1", "type 25", "click SellOutputs", "save " + file);
            // These changes come after the save, so the load must undo them.
            Run("click MaxBuy", "pick 1", "type 30", "click SellOutputs", "click Close");
            Stash.AddToCounts(_host.Item("grain"), 1);

            string screen = Run("load " + file, "select workshop_manage", "show", "click MaxBuy");

            Assert.Contains("1. Grain : 25", screen);
            Assert.Matches("Command.Click=\"SellOutputs\"\\s+TextWidget Text=\"On\"", screen);
            Assert.Equal(3, Stash.GetItemNumber(_host.Item("grain")));
            File.Delete(file);
        }
    }
}
