/*
 * Runs a daily production loop for the player's workshops, using a separate per-town stockpile of
 * goods that is kept apart from the town market. On each daily tick, every player-owned workshop
 * spends a production budget on its recipes. Each recipe run takes its inputs from that town's
 * stockpile, then sells or stores the outputs. When buying is switched on, the workshop then buys
 * more inputs from the market for later days. Per-town, per-item price limits (a maximum buy price
 * and a minimum sell price) are set through menu inquiries and gate those purchases and sales,
 * with -1 meaning no limit. A town menu option opens a Gauntlet screen layer held in static
 * fields.
 */
using Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.ViewModelCollection;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.Engine.Screens;
using TaleWorlds.GauntletUI.Data;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;

using TaleWorlds.SaveSystem;

namespace WorkshopRework
{
    /// <summary>
    /// All state is static, so every instance of this behaviour shares the same stockpiles, limits,
    /// toggles and UI layer.
    /// </summary>
    class BetterWorkshopBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// Workshop stockpile per town, holding bought inputs and trade goods kept back from sale;
        /// recipe checks and consumption read only this roster, never the town market roster.
        /// </summary>
        private static Dictionary<Town, ItemRoster> Inventories = new Dictionary<Town, ItemRoster>();


        /// <summary>
        /// Every item object that has a category, grouped by that category; recipes name
        /// categories, and this index turns them into concrete items to consume, buy or produce.
        /// </summary>
        private static Dictionary<ItemCategory, List<ItemObject>> Items = new Dictionary<ItemCategory, List<ItemObject>>();

        /// <summary>
        /// Scratch tally of product to amount for the workshop being processed; it is cleared at
        /// the start of each player workshop, so the log and messages cover that workshop alone.
        /// </summary>
        private static Dictionary<ItemObject, int> dailyProduction = new Dictionary<ItemObject, int>();

        /// <summary>
        /// Per-town maximum price the player will pay for each input item; a missing town or item
        /// reads back as -1, meaning no cap.
        /// </summary>
        private static Dictionary<Town, Dictionary<ItemObject, int>> buyPrices = new Dictionary<Town, Dictionary<ItemObject, int>>();
        /// <summary>
        /// Per-town minimum price at which each trade-good output may be sold; a missing town or
        /// item reads back as -1, meaning any price.
        /// </summary>
        private static Dictionary<Town, Dictionary<ItemObject, int>> sellPrices = new Dictionary<Town, Dictionary<ItemObject, int>>();

        /// <summary>
        /// Production history per town, with one entry per product per workshop per day; it is not
        /// part of SyncData.
        /// </summary>
        public static Dictionary<Town, List<ProductionEntry>> productionLogs = new Dictionary<Town, List<ProductionEntry>>();

        /// <summary>
        /// Per-town switch for selling trade-good outputs straight to the market; setItems gives
        /// every town a false entry.
        /// </summary>
        public static Dictionary<Town, bool> sellOutputs = new Dictionary<Town, bool>();
        /// <summary>
        /// Per-town switch for buying inputs from the market after each day's production; setItems
        /// gives every town a false entry.
        /// </summary>
        public static Dictionary<Town, bool> buyInputs = new Dictionary<Town, bool>();



        /// <summary>
        /// The open workshop screen layer, or null when none is open; CreateVMLayer checks it so
        /// that layers never stack.
        /// </summary>
        private static GauntletLayer layer;
        /// <summary>
        /// Movie and view model bound to the layer; DeleteVMLayer clears them together with the
        /// layer.
        /// </summary>
        private static GauntletMovie gauntletMovie;
        private static WorkshopVM workshopVM;

        /// <summary>
        /// Hooks menu setup to session launch and production to the daily tick, and builds the item
        /// index and the toggles at once, since daily production reads both.
        /// </summary>
        public override void RegisterEvents()
        {
            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, MenuItems);
            CampaignEvents.DailyTickEvent.AddNonSerializedListener(this, DailyTick);

            setItems();
        }

        private void DailyTick()
        {
            produce();
        }


        private void produce()
        {
            foreach (Settlement settlement in Campaign.Current.Settlements)
            {
                if (settlement.IsTown && settlement.Town.Workshops != null)
                {
                    foreach (Workshop workshop in settlement.Town.Workshops)
                    {
                        // Only the player's workshops run this production model; other owners are
                        // left untouched.
                        if (workshop.Owner == Hero.MainHero)
                        {
                            dailyProduction.Clear();
                            // Passes a tenth of the capital above the starting capital to the
                            // trade-profit skill handler, e.g. capital 12000 against an initial
                            // 10000 passes 200.
                            if(workshop.Capital > workshop.InitialCapital)
                            {
                                TaleWorlds.CampaignSystem.CharacterDevelopment.Managers.SkillLevelingManager.OnTradeProfitMade(Hero.MainHero, (workshop.Capital - workshop.InitialCapital) / 10);
                            }

                            if (!Inventories.ContainsKey(settlement.Town))
                            {
                                Inventories.Add(settlement.Town, new ItemRoster());
                            }

                            // Daily budget, e.g. 4 at level 1; each recipe run costs 1 /
                            // ConversionSpeed, so a recipe with ConversionSpeed 0.5 costs 2 and
                            // can run at most twice in that budget.
                            float remainingProductionSpeed = 3 + workshop.Level;

                            bool producedAnything = true;

                            // Cycles through the recipes until a whole pass makes nothing or the
                            // budget is spent; a recipe whose cost no longer fits is skipped while
                            // cheaper ones may still run.
                            while (producedAnything && remainingProductionSpeed > 0)
                            {
                                producedAnything = false;

                                for (int i = 0; i < workshop.WorkshopType.Productions.Count; i++)
                                {
                                    // The budget test comes first, so short-circuiting keeps
                                    // DoProduction, which consumes inputs, from running when the
                                    // cost can't be paid.
                                    if(remainingProductionSpeed >= 1 / workshop.WorkshopType.Productions[i].ConversionSpeed && DoProduction(workshop, workshop.WorkshopType.Productions[i], settlement.Town))
                                    {
                                        remainingProductionSpeed -= 1 / workshop.WorkshopType.Productions[i].ConversionSpeed;
                                        producedAnything = true;
                                    }

                                }
                            }
                            // Inputs are bought after production, so today's purchases feed
                            // tomorrow's runs; buying happens only while the workshop holds more
                            // than its initial capital.
                            bool enabled;
                            if (buyInputs.TryGetValue(settlement.Town, out enabled))
                            {
                                if(enabled && workshop.Capital > workshop.InitialCapital)
                                {
                                    BuyInputs(workshop);
                                    
                                }
                            }
                     

                            // Each product in today's tally gets a log entry for the town, created
                            // on first use, and an on-screen message.
                            foreach (KeyValuePair<ItemObject, int> pair in dailyProduction)
                            {
                                List<ProductionEntry> log;
                                if (productionLogs.TryGetValue(settlement.Town, out log))
                                {
                                    log.Add(new ProductionEntry(pair.Key.Name.ToString(), pair.Value, CampaignTime.Now.ToString()));
                                }
                                else
                                {
                                    log = new List<ProductionEntry>();
                                    log.Add(new ProductionEntry(pair.Key.Name.ToString(), pair.Value, CampaignTime.Now.ToString()));
                                    productionLogs.Add(settlement.Town, log);
                                }
                                InformationManager.DisplayMessage(new InformationMessage(workshop.WorkshopType.Name.ToString() + " in " + settlement.Town.Name.ToString() + " produced " + pair.Value.ToString() + " " + pair.Key.Name.ToString() + " today"));
                            }

                        }
                        
                    }
                   
                }
               
            }
        }

        /// <summary>
        /// Buys every item of every input category from the town market one unit at a time, moving
        /// each unit from the market roster into the workshop stockpile and charging the workshop
        /// the price at that moment.
        /// </summary>
        private void BuyInputs(Workshop workshop)
        {
            foreach(WorkshopType.Production production in workshop.WorkshopType.Productions)
            {
                foreach ((ItemCategory, int) pair in production.Inputs)
                {
                    List<ItemObject> itemObjects;
                    if(Items.TryGetValue(pair.Item1, out itemObjects))
                    {
                        foreach (ItemObject item in itemObjects){
                            // The cap is read once per item; -1 means keep buying until the stock
                            // or the money runs out.
                            int buyprice = getBuyPrice(item, workshop.Settlement.Town);
                            // The market price is read again for each unit, so buying of this item
                            // stops as soon as the current price exceeds the cap; e.g. with a cap
                            // of 20, a price of 18 buys and a price of 21 breaks out.
                            while (workshop.Settlement.ItemRoster.GetElementNumber(workshop.Settlement.ItemRoster.FindIndexOfItem(item)) > 0)
                            {
                                int price = workshop.Settlement.Town.MarketData.GetPrice(item, null, false, null);
                                if(buyprice != -1 && price > buyprice)
                                {
                                    break;
                                }
                                InformationManager.DisplayMessage(new InformationMessage(item.Name.ToString() + " - " + price.ToString()));
                                workshop.ChangeGold(-1* price);
                                getInventoryForTown(workshop.Settlement.Town).AddToCounts(item, 1);
                                workshop.Settlement.ItemRoster.AddToCounts(item, -1);
                                // All buying stops once capital falls below the initial capital;
                                // the check comes after the purchase, so e.g. 50 above initial
                                // with a price of 80 ends 30 below.
                                if (workshop.Capital < workshop.InitialCapital)
                                    return;

                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the category index from every registered item, skipping items without a category,
        /// and adds false toggle entries for towns that lack them.
        /// </summary>
        private void setItems()
        {
            foreach (ItemObject item in MBObjectManager.Instance.GetObjectTypeList<ItemObject>())
            {
                if (item.ItemCategory == null)
                {
                    continue;
                }

                List<ItemObject> items;

                if (Items.TryGetValue(item.ItemCategory, out items))
                {
                    items.Add(item);
                }
                else
                {
                    items = new List<ItemObject>();
                    items.Add(item);
                    Items.Add(item.ItemCategory, items);
                }
            }

            foreach (Settlement settlement in Campaign.Current.Settlements)
            {
                if (settlement.IsTown)
                {
                    // A town that already has an entry keeps its value.
                    if (!sellOutputs.ContainsKey(settlement.Town))
                    {
                        sellOutputs.Add(settlement.Town, false);
                    }
                    if (!buyInputs.ContainsKey(settlement.Town))
                    {
                        buyInputs.Add(settlement.Town, false);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the workshop screen for the town on top of the current screen and gives it input
        /// focus; it returns at once while a layer is already open.
        /// </summary>
        public static void CreateVMLayer(Town town)
        {
            try
            {

                if (layer != null) { return; }

                layer = new GauntletLayer(1000, "GauntletLayer");
                
                // workshopVM is null after DeleteVMLayer, so a new view model is built for the
                // town passed in; if one still exists, it is reused as it is.
                if (workshopVM == null)
                {
                    workshopVM = new WorkshopVM(town);
             
                }
                workshopVM.RefreshValues();
                
                
                gauntletMovie = layer.LoadMovie("Workshop", workshopVM);
                // These input restrictions are undone by ResetInputRestrictions in DeleteVMLayer.
                layer.InputRestrictions.SetInputRestrictions();
                ScreenManager.TopScreen.AddLayer(layer);
                layer.IsFocusLayer = true;
                ScreenManager.TrySetFocus(layer);
            }
            catch(Exception e)
            {
                // Any failure while building the layer is shown in the message log and written to
                // the console instead of propagating into the menu.
                InformationManager.DisplayMessage(new InformationMessage(e.ToString()));
                Console.WriteLine(e);
            }

        }

        /// <summary>
        /// Closes the workshop screen by undoing CreateVMLayer's steps, and always nulls all three
        /// fields so the next open starts fresh; with no layer open it only clears the fields.
        /// </summary>
        public static void DeleteVMLayer()
        {
            if (layer != null)
            {
                layer.InputRestrictions.ResetInputRestrictions();
                layer.IsFocusLayer = false;
                if (gauntletMovie != null) { layer.ReleaseMovie(gauntletMovie); }

                ScreenManager.TopScreen.RemoveLayer(layer);
            }
            layer = null;
            gauntletMovie = null;
            workshopVM = null;
        }



        /// <summary>
        /// Adds a Manage Workshop option to the town menu; its condition hides the option unless
        /// the player owns a workshop in the current town, and choosing it opens the workshop
        /// screen.
        /// </summary>
        private void MenuItems(CampaignGameStarter campaignGameStarter)
        {
            campaignGameStarter.AddGameMenuOption("town", "workshop_manage", "Manage Workshop", args =>
            {
                if (!playerOwnsWorkshop(Settlement.CurrentSettlement.Town))
                {
                    return false;
                }

                args.optionLeaveType = GameMenuOption.LeaveType.Manage;
                return true;
            }, args =>
            {
                CreateVMLayer(Settlement.CurrentSettlement.Town);
            }, false, 1, false);
        }


        /// <summary>
        /// Returns the town's stockpile, creating and registering an empty one on first use, so
        /// callers always get the roster held in Inventories.
        /// </summary>
        public static ItemRoster getInventoryForTown(Town town)
        {
            ItemRoster inventory;
            if (!Inventories.TryGetValue(town, out inventory))
            {
                inventory = new ItemRoster();
                Inventories.Add(town, inventory);
            }

            return inventory;
        }

        /// <summary>
        /// True when any workshop in the town has the main hero as its owner; a town with no
        /// workshops returns false.
        /// </summary>
        public static bool playerOwnsWorkshop(Town town)
        {
            for (int i = 0; i < town.Workshops.Length; i++)
            {
                if (town.Workshops[i].Owner == Hero.MainHero)
                {
                    return true;
                }
            }
            return false;
        }



        /// <summary>
        /// Runs one recipe. It returns false with nothing changed when the stockpile lacks any
        /// input; otherwise it consumes the inputs, makes the outputs and returns true.
        /// </summary>
        private bool DoProduction(Workshop workshop, WorkshopType.Production production, Town town)
        {
            if (!DetermineTownHasSufficientInputs(production, town))
            {
                return false;
            }
            ConsumeInputs(production.Inputs, town);

            produceOutputs(workshop, production.Outputs, town);

            return true;
        }

        /// <summary>
        /// For each output category, picks one random concrete item allowed in this town, disposes
        /// of the output amount and adds it to the day's tally.
        /// </summary>
        private void produceOutputs(Workshop workshop, IReadOnlyList<(ItemCategory, int)> outputs, Town town)
        {
            foreach ((ItemCategory, int) output in outputs)
            {
                List<ItemObject> productItems;
                if (!Items.TryGetValue(output.Item1, out productItems))
                {
                    // An output category with no known items ends the method, so any later outputs
                    // of the recipe are skipped as well.
                    return;
                }
                List<ItemObject> selectedProducts = new List<ItemObject>();
                foreach (ItemObject item in productItems)
                {
                    // Keeps items that have no culture or are trade goods, plus any item of the
                    // town's own culture; culture-bound non-trade items of other cultures are left
                    // out.
                    if (!(item.Culture != null && !item.IsTradeGood) || item.Culture == town.Culture)
                    {
                        selectedProducts.Add(item);
                    }
                }
                if (selectedProducts.Count < 1)
                {
                    return;
                }
                ItemObject product = selectedProducts.GetRandomElement();

                // A trade good is sold when selling is on and the market price is at least the
                // minimum. E.g. 2 units at a market price of 30 with a minimum of 25 add 60 gold
                // and put the units on the market; with a minimum of 40 they go to the stockpile
                // instead.
                if (product.IsTradeGood)
                {
                    bool enabled;
                    if (sellOutputs.TryGetValue(town, out enabled))
                    {
                        int minsellprice = getSellPrice(product, town);
                        int marketSellPrice = town.MarketData.GetPrice(product);
                        if (enabled && (minsellprice == -1 || !(minsellprice > marketSellPrice)))
                        {
                            workshop.ChangeGold(output.Item2 * marketSellPrice);
                            town.Settlement.ItemRoster.AddToCounts(product, output.Item2);
                        }
                        else
                        {
                            getInventoryForTown(town).AddToCounts(product, output.Item2);
                        }
                    }
                }
                else
                {
                    // Non-trade products always go to the market. They pay the market price capped
                    // at 500, once per run and not multiplied by the count, e.g. a price of 1200
                    // pays 500.
                    town.Settlement.ItemRoster.AddToCounts(product, output.Item2);
                    workshop.ChangeGold(Math.Min(500, town.MarketData.GetPrice(product)));
                }

                int current;
                // The remove-then-add replaces the stored total with the new sum.
                if (dailyProduction.TryGetValue(product, out current))
                {
                    current += output.Item2;
                    dailyProduction.Remove(product);
                    dailyProduction.Add(product, current);
                }
                else
                {
                    dailyProduction.Add(product, output.Item2);
                }

            }

        }

        /// <summary>
        /// Takes each input amount from the stockpile, draining items of the category in index
        /// order until the amount is met. E.g. needing 3 with 2 of one item and 5 of another takes
        /// 2, then 1. It relies on DetermineTownHasSufficientInputs having passed.
        /// </summary>
        private void ConsumeInputs(IReadOnlyList<(ItemCategory, int)> inputs, Town town)
        {
            foreach ((ItemCategory, int) input in inputs)
            {
                int amount = input.Item2;
                List<ItemObject> itemObjects;
                if (!Items.TryGetValue(input.Item1, out itemObjects))
                {
                    return;
                }
                foreach (ItemObject item in itemObjects)
                {
                    if (getInventoryForTown(town).GetItemNumber(item) > 0)
                    {


                        int consumed = Math.Min(getInventoryForTown(town).GetItemNumber(item), amount);

                        getInventoryForTown(town).AddToCounts(item, -1 * consumed);
                        amount -= consumed;
                    }

                    if (amount <= 0)
                        break;


                }
            }
        }

        /// <summary>
        /// Sums the stockpile count of every item in each input category and fails on the first
        /// category whose total is below the required amount; a recipe with no inputs always
        /// passes.
        /// </summary>
        private static bool DetermineTownHasSufficientInputs(WorkshopType.Production production, Town town)
        {
            foreach ((ItemCategory category, int requiredAmount) in production.Inputs)
            {
                var remainingAmount = requiredAmount;
                var items = getInventoryForTown(town);
                for (var i = 0; i < items.Count; i++)
                {
                    var item = items.GetItemAtIndex(i);
                    if (item.ItemCategory == category)
                    {
                        remainingAmount -= items.GetElementNumber(i);
                    }
                }

                if (remainingAmount > 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Lists each distinct input item of the player's workshops in the town, labelled with its
        /// cap or Unlimited. It lets the player pick one item, then asks for a new cap in a text
        /// inquiry.
        /// </summary>
        public static void MaxBuy(Town town)
        {
            List<InquiryElement> itemData = new List<InquiryElement>();
            List<ItemObject> addedItems = new List<ItemObject>();
            foreach (Workshop workshop in town.Workshops)
            {
                if (workshop.Owner == Hero.MainHero)
                {
                    foreach (WorkshopType.Production production in workshop.WorkshopType.Productions)
                    {
                        foreach ((ItemCategory, int) pair in production.Inputs)
                        {
                            List<ItemObject> itemObjects;
                            if (Items.TryGetValue(pair.Item1, out itemObjects))
                            {
                                foreach (ItemObject item in itemObjects)
                                {
                                    // addedItems drops duplicates when several recipes or
                                    // workshops share an input category.
                                    if (!addedItems.Contains(item))
                                    {
                                        addedItems.Add(item);
                                        itemData.Add(new InquiryElement(item, item.Name.ToString() + ((getBuyPrice(item, town) == -1) ? " : Unlimited" : " : " + getBuyPrice(item, town)), new ImageIdentifier(item)));
                                    }

                                }
                            }
                        }

                    }
                }
            }
            // The selection is limited to one element, and an empty selection closes without
            // asking for a price.
            InformationManager.ShowMultiSelectionInquiry( new MultiSelectionInquiryData("Select max buy price of input material", "", itemData, true, 1, "Continue", null, (List<InquiryElement> args) => {
                if (args != null && !args.Any())
                {
                    return;
                }
                InformationManager.HideInquiry();
                // Only the first selected element is used.
                ItemObject item = args.Select((InquiryElement element) => element.Identifier as ItemObject).First();
                SubModule.ExecuteActionOnNextTick(delegate ()
                    {
                 // The typed text goes to setBuyPrice together with the chosen item and town.
                 InformationManager.ShowTextInquiry(new TextInquiryData("Set Price", "", true, true, "Continue", "Cancel", (string s) => setBuyPrice(s, item, town), null, false, null, "", ""), false);
                  }
                );
            },null,"") ,false);
        }

        /// <summary>
        /// Same flow as MaxBuy, but for output items and limited to trade goods, the only outputs
        /// the sell switch sells; Any Price marks items that have no minimum.
        /// </summary>
        public static void MinSell(Town town)
        {
            List<InquiryElement> itemData = new List<InquiryElement>();
            List<ItemObject> addedItems = new List<ItemObject>();
            foreach (Workshop workshop in town.Workshops)
            {
                if (workshop.Owner == Hero.MainHero)
                {
                    foreach (WorkshopType.Production production in workshop.WorkshopType.Productions)
                    {
                        foreach ((ItemCategory, int) pair in production.Outputs)
                        {
                            List<ItemObject> itemObjects;
                            if (Items.TryGetValue(pair.Item1, out itemObjects))
                            {
                                foreach (ItemObject item in itemObjects)
                                {
                                    if (!addedItems.Contains(item) && item.IsTradeGood)
                                    {
                                        addedItems.Add(item);
                                        itemData.Add(new InquiryElement(item, item.Name.ToString() + ((getSellPrice(item, town) == -1) ? " : Any Price" : " : " + getSellPrice(item, town)), new ImageIdentifier(item)));
                                    }

                                }
                            }
                        }

                    }
                }
            }
            InformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData("Select min sell price of output goods", "", itemData, true, 1, "Continue", null, (List<InquiryElement> args) => {
                if (args != null && !args.Any())
                {
                    return;
                }
                InformationManager.HideInquiry();
                ItemObject item = args.Select((InquiryElement element) => element.Identifier as ItemObject).First();
                SubModule.ExecuteActionOnNextTick(delegate ()
                {
                    InformationManager.ShowTextInquiry(new TextInquiryData("Set Price", "", true, true, "Continue", "Cancel", (string s) => setSellPrice(s, item, town), null, false, null, "", ""), false);
                }
                );
            }, null, ""), false);
        }

        /// <summary>
        /// Parses the typed cap. Zero and negative values are rejected, so the -1 no-cap marker can
        /// never be stored, and any parse failure, including a number too large for int, shows the
        /// not-a-number error. E.g. "120" stores 120, "0" is rejected and "abc" shows the error.
        /// </summary>
        private static void setBuyPrice(string s, ItemObject item, Town town)
        {
            try
            {
                int amount = int.Parse(s);
                if (amount <= 0)
                {
                   
                    InformationManager.ShowInquiry(new InquiryData("Error", "Input must be a positive number", true, false, "Ok", "", null, null, ""), true);
                    return;
                }
                AddBuyPrice(amount, item, town);
            }
            catch (Exception)
            {
                InformationManager.ShowInquiry(new InquiryData("Error", "Input was not a number", true, false, "Ok", "", null, null, ""), true);
                
            }
        }

        /// <summary>
        /// Same validation as setBuyPrice, storing a minimum sell price instead.
        /// </summary>
        private static void setSellPrice(string s, ItemObject item, Town town)
        {
            try
            {
                int amount = int.Parse(s);
                if (amount <= 0)
                {
                    InformationManager.ShowInquiry(new InquiryData("Error", "Input must be a positive number", true, false, "Ok", "", null, null, ""), true);
                    return;
                }
                AddSellPrice(amount, item, town);
            }
            catch (Exception)
            {
                InformationManager.ShowInquiry(new InquiryData("Error", "Input was not a number", true, false, "Ok", "", null, null, ""), true);

            }
        }

        /// <summary>
        /// Stores the cap, creating the town's map on first use and replacing any earlier value for
        /// the item.
        /// </summary>
        private static void AddBuyPrice(int amount, ItemObject item, Town town)
        {
            Dictionary<ItemObject, int> data;
            if (!buyPrices.TryGetValue(town, out data))
            {
                data = new Dictionary<ItemObject, int>();
                buyPrices.Add(town, data);
            }

            if (data.ContainsKey(item))
            {
                data.Remove(item);
            }

            data.Add(item, amount);
        }

        /// <summary>
        /// Stores the minimum, creating the town's map on first use and replacing any earlier value
        /// for the item.
        /// </summary>
        private static void AddSellPrice(int amount, ItemObject item, Town town)
        {
            Dictionary<ItemObject, int> data;
            if (!sellPrices.TryGetValue(town, out data))
            {
                data = new Dictionary<ItemObject, int>();
                sellPrices.Add(town, data);
            }

            if (data.ContainsKey(item))
            {
                data.Remove(item);
            }
            data.Add(item, amount);
        }

        /// <summary>
        /// Returns the town's cap for the item, or -1 when none is set; callers treat -1 as no
        /// limit.
        /// </summary>
        private static int getBuyPrice(ItemObject item, Town town)
        {
            Dictionary<ItemObject, int> itemPrices;
            if (buyPrices.TryGetValue(town, out itemPrices))
            {
                int price;
                if (itemPrices.TryGetValue(item, out price))
                {
                    return price;
                }
                else
                {
                    return -1;
                }

            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Returns the town's minimum for the item, or -1 when none is set; callers treat -1 as any
        /// price.
        /// </summary>
        private static int getSellPrice(ItemObject item, Town town)
        {
            Dictionary<ItemObject, int> itemPrices;
            if (sellPrices.TryGetValue(town, out itemPrices))
            {
                int price;
                if (itemPrices.TryGetValue(item, out price))
                {
                    return price;
                }
                else
                {
                    return -1;
                }

            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Saves and loads the price limits, stockpiles and toggles by key; Items and
        /// dailyProduction are rebuilt while the game runs, and productionLogs is not saved.
        /// </summary>
        public override void SyncData(IDataStore dataStore)
        {
            dataStore.SyncData("_buy_prices", ref buyPrices);
            dataStore.SyncData("_sell_prices", ref sellPrices);
            dataStore.SyncData("_workshop_inventory", ref Inventories);
            dataStore.SyncData("_sell_outputs", ref sellOutputs);
            dataStore.SyncData("_buy_inputs", ref buyInputs);

        }
    }
}
