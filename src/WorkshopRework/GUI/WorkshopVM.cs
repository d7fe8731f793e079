/*
 * Backs the town's workshop management screen. The constructor gathers the town's visible
 * workshops, its villages, the owners of workshop slots 1 to 3 and the town's production log into
 * bindable lists. The getters recompute button captions, brushes and enabled flags from live
 * ownership and gold each time they are read. Buttons call the numbered action methods, which buy,
 * sell, upgrade or retype one of those three slots, or flip the per-town buy-inputs and
 * sell-outputs flags held in static dictionaries on BetterWorkshopBehavior. Most actions end by
 * calling DeleteVMLayer and then CreateVMLayer for the same town, so a new view model reads the
 * changed state.
 */
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.ViewModelCollection;
using TaleWorlds.CampaignSystem.ViewModelCollection.GameMenu.TownManagement;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace WorkshopRework
{
    /// <summary>
    /// Each numbered group of members (1, 2, 3) reads Workshops[1], [2] and [3] of the town;
    /// Workshops[0] has no numbered controls and can appear only in Shops, if its type is visible.
    /// The computed properties have no backing fields and raise no change notifications, so a
    /// changed value shows once the layer is rebuilt.
    /// </summary>
    class WorkshopVM : ViewModel
    {
        private MBBindingList<TownManagementShopItemVM> _shops;
        private MBBindingList<TownManagementVillageItemVM> _villages;
        private HeroVM _owner1;
        private HeroVM _owner2;
        private HeroVM _owner3;
        /// <summary>
        /// The town that every getter and action reads. It is set once in the constructor and never
        /// replaced, so one instance serves one town.
        /// </summary>
        private Town _town;
        /// <summary>
        /// Filled once in the constructor; nothing in this class adds to it afterwards.
        /// </summary>
        public MBBindingList<ProductionEntryVM> Logs { get; set; }

        public WorkshopVM(Town town)
        {
            this._town = town;
            Shops = new MBBindingList<TownManagementShopItemVM>();
            foreach (var shop in _town.Workshops)
            {
                // Workshops with no type or a hidden type get no shop entry, so Shops can hold
                // fewer items than Workshops has slots.
                if (shop.WorkshopType == null || shop.WorkshopType.IsHidden)
                { continue; }
                Shops.Add(new TownManagementShopItemVM(shop));
            }
            // Indexes 1 to 3 are read directly, so the town must have at least four workshop slots
            // or construction throws. Owners are wrapped even for a slot the Shops filter dropped.
            Owner1 = new HeroVM(_town.Workshops[1].Owner, true);
            Owner2 = new HeroVM(_town.Workshops[2].Owner, true);
            Owner3 = new HeroVM(_town.Workshops[3].Owner, true);
            Villages = new MBBindingList<TownManagementVillageItemVM>();
            foreach (var village in _town.Villages)
            {
                Villages.Add(new TownManagementVillageItemVM(village));
            }

            Logs = new MBBindingList<ProductionEntryVM>();
            // A leading entry built with true and no ProductionEntry always sits at index 0, ahead
            // of any logged entries, so Logs is never empty.
            Logs.Add(new ProductionEntryVM(true, null));
            List<ProductionEntry> log;
            // A town with no key in productionLogs leaves Logs with just the leading entry; logged
            // entries keep the stored list's order.
            if (BetterWorkshopBehavior.productionLogs.TryGetValue(_town, out log))
            {
                foreach (var entry in log)
                {
                    Logs.Add(new ProductionEntryVM(false, entry));
                }
            }

            // Runs last because RefreshValues dereferences Shops, the three owner views and
            // Villages, which must all be assigned by this point.
            this.RefreshValues();
        }

        /// <summary>
        /// Refreshes the base first, then each shop, the three owner views and each village, in
        /// that order.
        /// </summary>
        public override void RefreshValues()
        {
            base.RefreshValues();
            Shops.ApplyActionOnAllItems(x => x.RefreshValues());
            this.Owner1.RefreshValues();
            this.Owner2.RefreshValues();
            this.Owner3.RefreshValues();
            Villages.ApplyActionOnAllItems(x => x.RefreshValues());
        }

        [DataSourceProperty]
        public MBBindingList<TownManagementVillageItemVM> Villages
        {
            get => _villages;
            set
            {
                // The setters compare by reference and notify only when a different instance
                // arrives. Assigning the same list or hero view again raises nothing.
                if (value != _villages)
                {
                    _villages = value;
                    OnPropertyChangedWithValue(value, nameof(Villages));
                }
            }
        }

        [DataSourceProperty]
        public HeroVM Owner1
        {
            get => _owner1;
            set
            {
                if (value != _owner1)
                {
                    _owner1 = value;
                    OnPropertyChangedWithValue(value, nameof(Owner1));
                }
            }
        }

        [DataSourceProperty]
        public HeroVM Owner2
        {
            get => _owner2;
            set
            {
                if (value != _owner2)
                {
                    _owner2 = value;
                    OnPropertyChangedWithValue(value, nameof(Owner2));
                }
            }
        }

        [DataSourceProperty]
        public HeroVM Owner3
        {
            get => _owner3;
            set
            {
                if (value != _owner3)
                {
                    _owner3 = value;
                    OnPropertyChangedWithValue(value, nameof(Owner3));
                }
            }
        }

        public MBBindingList<TownManagementShopItemVM> Shops
        {
            get => this._shops;
            set
            {
                if (value != this._shops)
                {
                    this._shops = value;
                    base.OnPropertyChangedWithValue(value, "Shops");
                }
            }
        }

        /// <summary>
        /// Owned slots get ButtonBrush2 and all others get ButtonBrush1. The test compares the
        /// owner with Hero.MainHero, so a workshop owned by anyone else, or by no one, takes the
        /// unowned brush.
        /// </summary>
        [DataSourceProperty]
        public string Button1Brush
        {
            get
            {
                if (_town.Workshops[1].Owner == Hero.MainHero)
                {
                    return "ButtonBrush2";
                }
                return "ButtonBrush1";
            }
        }

        [DataSourceProperty]
        public string Button2Brush
        {
            get
            {
                if (_town.Workshops[2].Owner == Hero.MainHero)
                {
                    return "ButtonBrush2";
                }
                return "ButtonBrush1";
            }
        }

        [DataSourceProperty]
        public string Button3Brush
        {
            get
            {
                if (_town.Workshops[3].Owner == Hero.MainHero)
                {
                    return "ButtonBrush2";
                }
                return "ButtonBrush1";
            }
        }

        /// <summary>
        /// Uses the same ownership test as Button1Brush, so the caption and its brush agree: an
        /// owned slot shows "Sell " on ButtonBrush2, and any other slot shows "Buy " on
        /// ButtonBrush1.
        /// </summary>
        [DataSourceProperty] public string Button1String
        {
            get
            {
                if (_town.Workshops[1].Owner == Hero.MainHero)
                {
                    return "Sell ";
                }
                return "Buy ";
            }
        }

        [DataSourceProperty]
        public string Button2String
        {
            get
            {
                if (_town.Workshops[2].Owner == Hero.MainHero)
                {
                    return "Sell ";
                }
                return "Buy ";
            }
        }

        [DataSourceProperty]
        public string Button3String
        {
            get
            {
                if (_town.Workshops[3].Owner == Hero.MainHero)
                {
                    return "Sell ";
                }
                return "Buy ";
            }
        }

        /// <summary>
        /// True exactly when the player owns the slot, so changing production is offered only on
        /// the player's own workshops.
        /// </summary>
        [DataSourceProperty]
        public bool ChangeEnable1
        {
            get
            {
                if (_town.Workshops[1].Owner == Hero.MainHero)
                {
                    return true;
                }
                return false;
            }
        }

        [DataSourceProperty]
        public bool ChangeEnable2
        {
            get
            {
                if (_town.Workshops[2].Owner == Hero.MainHero)
                {
                    return true;
                }
                return false;
            }
        }

        [DataSourceProperty]
        public bool ChangeEnable3
        {
            get
            {
                if (_town.Workshops[3].Owner == Hero.MainHero)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Needs both ownership and gold at least equal to GetUpgradeCost for the slot's current
        /// level. For example, 4000 gold against an upgrade cost of 5000 gives false even on an
        /// owned slot. The cost is recomputed on every read.
        /// </summary>
        [DataSourceProperty]
        public bool UpgradeEnable1
        {
            get
            {
                if (_town.Workshops[1].Owner == Hero.MainHero)
                {
                    if(Hero.MainHero.Gold >= Campaign.Current.Models.WorkshopModel.GetUpgradeCost(_town.Workshops[1].Level))
                    { return true; }
                    return false;
                }

                return false;
            }
        }

        [DataSourceProperty]
        public bool UpgradeEnable2
        {
            get
            {
                if (_town.Workshops[2].Owner == Hero.MainHero)
                {
                    if(Hero.MainHero.Gold >= Campaign.Current.Models.WorkshopModel.GetUpgradeCost(_town.Workshops[2].Level))
                    { return true; }
                    return false;
                }

                return false;
            }
        }
        [DataSourceProperty]
        public bool UpgradeEnable3
        {
            get
            {
                if (_town.Workshops[3].Owner == Hero.MainHero)
                {
                    if(Hero.MainHero.Gold >= Campaign.Current.Models.WorkshopModel.GetUpgradeCost(_town.Workshops[3].Level))
                    { return true; }
                    return false;
                }

                return false;
            }
        }

        /// <summary>
        /// Also covers selling. An owned slot is enabled whatever the gold, because the same button
        /// sells it, and the buying cost is then not computed. An unowned slot needs gold at least
        /// equal to GetBuyingCostForPlayer: 10000 gold against a 12000 price gives false, and 12000
        /// gold gives true.
        /// </summary>
        [DataSourceProperty]
        public bool BuyEnable1
        {
            get
            {
                if (_town.Workshops[1].Owner == Hero.MainHero || Hero.MainHero.Gold >= Campaign.Current.Models.WorkshopModel.GetBuyingCostForPlayer(_town.Workshops[1]))
                {
                    return true;
                }

                return false;
            }
        }

        [DataSourceProperty]
        public bool BuyEnable2
        {
            get
            {
                if (_town.Workshops[2].Owner == Hero.MainHero || Hero.MainHero.Gold >= Campaign.Current.Models.WorkshopModel.GetBuyingCostForPlayer(_town.Workshops[2]))
                {
                    return true;
                }

                return false;
            }
        }

        [DataSourceProperty]
        public bool BuyEnable3
        {
            get
            {
                if (_town.Workshops[3].Owner == Hero.MainHero || Hero.MainHero.Gold >= Campaign.Current.Models.WorkshopModel.GetBuyingCostForPlayer(_town.Workshops[3]))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// No default is applied. A town missing from buyInputs yields an empty string rather than
        /// On or Off.
        /// </summary>
        [DataSourceProperty]
        public string BuyInputsString
        {
            get
            {
                bool enabled;
                if (BetterWorkshopBehavior.buyInputs.TryGetValue(_town, out enabled))
                {
                    if(enabled)
                    { return "On"; }
                    else { return "Off"; }
                }

                return "";
            }
        }

        /// <summary>
        /// Enabled maps to ButtonBrush1 and disabled to ButtonBrush2, the reverse of the
        /// owned/unowned mapping on the workshop buttons. A missing key gives an empty brush name.
        /// </summary>
        [DataSourceProperty]
        public string BuyInputsBrush
        {
            get
            {
                bool enabled;
                if (BetterWorkshopBehavior.buyInputs.TryGetValue(_town, out enabled))
                {
                    if(enabled)
                    { return "ButtonBrush1"; }
                    else { return "ButtonBrush2"; }
                }

                return "";
            }
        }

        /// <summary>
        /// Gives the same three possible results as BuyInputsString, read from the sellOutputs
        /// dictionary instead.
        /// </summary>
        [DataSourceProperty]
        public string SellOutputsString
        {
            get
            {
                bool enabled;
                if (BetterWorkshopBehavior.sellOutputs.TryGetValue(_town, out enabled))
                {
                    if(enabled)
                    { return "On"; }
                    else { return "Off"; }
                }

                return "";
            }
        }

        [DataSourceProperty]
        public string SellOutputsBrush
        {
            get
            {
                bool enabled;
                if (BetterWorkshopBehavior.sellOutputs.TryGetValue(_town, out enabled))
                {
                    if(enabled)
                    { return "ButtonBrush1"; }
                    else { return "ButtonBrush2"; }
                }

                return "";
            }
        }

        /// <summary>
        /// Closes the screen by delegating entirely to DeleteVMLayer; no state on this object
        /// changes.
        /// </summary>
        public void Close() => BetterWorkshopBehavior.DeleteVMLayer();

        public void Inventory()
        {
            // Opens the stash that getInventoryForTown returns for this town. The view model is
            // neither rebuilt nor refreshed afterwards.
            InventoryManager.OpenScreenAsStash(BetterWorkshopBehavior.getInventoryForTown(this._town));
        }

        /// <summary>
        /// Chooses the selling or buying price by the same ownership test as Button1String, so the
        /// hint matches the caption. The price is appended as a number followed by an inline coin
        /// image tag.
        /// </summary>
        public void ExecuteBeginHint1()
        {
            if (this._town.Workshops[1].Owner == Hero.MainHero)
            {
                int sell = Campaign.Current.Models.WorkshopModel.GetSellingCost(this._town.Workshops[1]);
                InformationManager.AddHintInformation("Sell workshop for " + sell +"<img src=\"General\\Icons\\Coin@2x\" extend=\"8\">");
            }
            else
            {
                int buy = Campaign.Current.Models.WorkshopModel.GetBuyingCostForPlayer(this._town.Workshops[1]);
                InformationManager.AddHintInformation("Buy workshop for " + buy +"<img src=\"General\\Icons\\Coin@2x\" extend=\"8\">");
            }
        }

        /// <summary>
        /// Slot 2 counterpart of ExecuteBeginHint1.
        /// </summary>
        public void ExecuteBeginHint2()
        {
            if (this._town.Workshops[2].Owner == Hero.MainHero)
            {
                int sell = Campaign.Current.Models.WorkshopModel.GetSellingCost(this._town.Workshops[2]);
                InformationManager.AddHintInformation("Sell workshop for " + sell + "<img src=\"General\\Icons\\Coin@2x\" extend=\"8\">");
            }
            else
            {
                int buy = Campaign.Current.Models.WorkshopModel.GetBuyingCostForPlayer(this._town.Workshops[2]);
                InformationManager.AddHintInformation("Buy workshop for " + buy + "<img src=\"General\\Icons\\Coin@2x\" extend=\"8\">");
            }
        }


        /// <summary>
        /// Slot 3 counterpart of ExecuteBeginHint1.
        /// </summary>
        public void ExecuteBeginHint3()
        {
            if (this._town.Workshops[3].Owner == Hero.MainHero)
            {
                int sell = Campaign.Current.Models.WorkshopModel.GetSellingCost(this._town.Workshops[3]);
                InformationManager.AddHintInformation("Sell workshop for " + sell + "<img src=\"General\\Icons\\Coin@2x\" extend=\"8\">");
            }
            else
            {
                int buy = Campaign.Current.Models.WorkshopModel.GetBuyingCostForPlayer(this._town.Workshops[3]);
                InformationManager.AddHintInformation("Buy workshop for " + buy + "<img src=\"General\\Icons\\Coin@2x\" extend=\"8\">");
            }
        }

        /// <summary>
        /// The amount 2000 is a literal, used both in the message and in the gold check. With less
        /// gold, STR1 and STR2 are set for the str_string_newline_string template, and that
        /// combined hint is added before the plain one.
        /// </summary>
        private void ExecuteBeginHint4()
        {
            TextObject text = new TextObject("{=EZxQHBF4}You can change the production type of this workshop for {AMOUNT} denars.");
            text.SetTextVariable("AMOUNT", 2000);
            if (Hero.MainHero.Gold < 2000)
            {
                GameTexts.SetVariable("STR1", text);
                GameTexts.SetVariable("STR2", new TextObject("{=hylxyNtU}You don't have enough.").ToString());
                InformationManager.AddHintInformation(new TextObject("{=!}" + GameTexts.FindText("str_string_newline_string") ).ToString());
            }
            InformationManager.AddHintInformation(text.ToString());
        }

        /// <summary>
        /// Shows the upgrade cost for slot 1's current level, the same figure that UpgradeEnable1
        /// compares gold against and Upgrade1 charges.
        /// </summary>
        public void ExecuteBeginHint5()
        {
            int upgrade = Campaign.Current.Models.WorkshopModel.GetUpgradeCost(this._town.Workshops[1].Level);
            InformationManager.AddHintInformation("Upgrade workshop for " + upgrade +"<img src=\"General\\Icons\\Coin@2x\" extend=\"8\">");
        }

        public void ExecuteBeginHint6()
        {
            int upgrade = Campaign.Current.Models.WorkshopModel.GetUpgradeCost(this._town.Workshops[2].Level);
            InformationManager.AddHintInformation("Upgrade workshop for " + upgrade + "<img src=\"General\\Icons\\Coin@2x\" extend=\"8\">");
        }

        public void ExecuteBeginHint7()
        {
            int upgrade = Campaign.Current.Models.WorkshopModel.GetUpgradeCost(this._town.Workshops[3].Level);
            InformationManager.AddHintInformation("Upgrade workshop for " + upgrade+ "<img src=\"General\\Icons\\Coin@2x\" extend=\"8\">");
        }

        /// <summary>
        /// Builds a multi-line hint from slot 1's level, capital and every production of its type.
        /// Capacity prints as 3 plus the level, so level 2 prints 5. Each production describes only
        /// its first output. That output's count is prefixed only when it is not 1, so a count of 2
        /// gives "2 " before the name. The cost is the reciprocal of ConversionSpeed, so a speed of
        /// 0.25 prints 4.
        /// </summary>
        public void ExecuteBeginHint8()
        {
            string info = "";
            info += "Workshop Level: " + this._town.Workshops[1].Level + "\n";
            info += "Workshop Capital: " + this._town.Workshops[1].Capital + "\n";
            info += "Production Capacity: " + (3 + this._town.Workshops[1].Level) + "\n \n";
            info += "Production Costs\n";
            // Expects the slot to have a WorkshopType and each production to have at least one
            // output, since both are dereferenced and First() is called without checks.
            foreach (var production in this._town.Workshops[1].WorkshopType.Productions)
            {
                info += production.Outputs.First().Item2 != 1 ? production.Outputs.First().Item2 + " " : "";
                info += production.Outputs.First().Item1.GetName() + " : ";
                info += (1f/production.ConversionSpeed)+"\n";
            }
            InformationManager.AddHintInformation(info);
        }

        /// <summary>
        /// Same layout as ExecuteBeginHint8, for slot 2.
        /// </summary>
        public void ExecuteBeginHint9()
        {
            string info = "";
            info += "Workshop Level: " + this._town.Workshops[2].Level + "\n";
            info += "Workshop Capital: " + this._town.Workshops[2].Capital + "\n";
            info += "Production Capacity: " + (3 + this._town.Workshops[2].Level) + "\n \n";
            info += "Production Costs\n";
            foreach (var production in this._town.Workshops[2].WorkshopType.Productions)
            {
                info += production.Outputs.First().Item2 != 1 ? production.Outputs.First().Item2 + " " : "";
                info += production.Outputs.First().Item1.GetName() + " : ";
                info += (1f/production.ConversionSpeed)+"\n";
            }
            InformationManager.AddHintInformation(info);
        }

        /// <summary>
        /// Same layout as ExecuteBeginHint8, for slot 3.
        /// </summary>
        public void ExecuteBeginHint10()
        {
            string info = "";
            info += "Workshop Level: " + this._town.Workshops[3].Level + "\n";
            info += "Workshop Capital: " + this._town.Workshops[3].Capital + "\n";
            info += "Production Capacity: " + (3 + this._town.Workshops[3].Level) + "\n \n";
            info += "Production Costs\n";
            foreach (var production in this._town.Workshops[3].WorkshopType.Productions)
            {
                info += production.Outputs.First().Item2 != 1 ? production.Outputs.First().Item2 + " " : "";
                info += production.Outputs.First().Item1.GetName() + " : ";
                info += (1f/production.ConversionSpeed)+"\n";
            }
            InformationManager.AddHintInformation(info);
        }

        /// <summary>
        /// Pays in two steps: GiveGoldAction moves the upgrade cost from the player to the town's
        /// settlement, then the same amount goes to the workshop's ChangeGold, and only then is
        /// Upgrade called. The cost is read before Upgrade, so it is priced at the level being
        /// left. The method itself checks neither ownership nor gold; UpgradeEnable1 carries those
        /// conditions for the button. Unlike the buy, sell and change actions, it does not rebuild
        /// the layer.
        /// </summary>
        public void Upgrade1()
        {
            int upgrade = Campaign.Current.Models.WorkshopModel.GetUpgradeCost(this._town.Workshops[1].Level);
            GiveGoldAction.ApplyForCharacterToSettlement(Hero.MainHero, this._town.Settlement, upgrade);
            this._town.Workshops[1].ChangeGold(upgrade);
            this._town.Workshops[1].Upgrade();
        }

        /// <summary>
        /// Slot 2 counterpart of Upgrade1.
        /// </summary>
        public void Upgrade2()
        {
            int upgrade = Campaign.Current.Models.WorkshopModel.GetUpgradeCost(this._town.Workshops[2].Level);
            GiveGoldAction.ApplyForCharacterToSettlement(Hero.MainHero, this._town.Settlement, upgrade);
            this._town.Workshops[2].ChangeGold(upgrade);
            this._town.Workshops[2].Upgrade();
        }

        /// <summary>
        /// Slot 3 counterpart of Upgrade1.
        /// </summary>
        public void Upgrade3()
        {
            int upgrade = Campaign.Current.Models.WorkshopModel.GetUpgradeCost(this._town.Workshops[3].Level);
            GiveGoldAction.ApplyForCharacterToSettlement(Hero.MainHero, this._town.Settlement, upgrade);
            this._town.Workshops[3].ChangeGold(upgrade);
            this._town.Workshops[3].Upgrade();
        }


        /// <summary>
        /// Offers every non-hidden workshop type except the slot's current one in a selection
        /// inquiry. The callback takes the first selected element. If none was chosen, nothing
        /// changes; otherwise the production type is changed with the false flag and the layer is
        /// rebuilt so the new type shows.
        /// </summary>
        public void Change1()
        {
            List<InquiryElement> list = new List<InquiryElement>();
            foreach (WorkshopType workshopType in WorkshopType.All)
            {
                if (_town.Workshops[1].WorkshopType != workshopType && !workshopType.IsHidden)
                {
                    list.Add(new InquiryElement(workshopType, workshopType.Name.ToString(), null));
                }
            }
            InformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(new TextObject("{=8SOh9bah}Choose Production").ToString(), null, list, true, 1, GameTexts.FindText("str_done").ToString(), null, delegate (List<InquiryElement> args)
            {
                // FirstOrDefault returns null on an empty selection, and that case leaves the
                // workshop untouched.
                InquiryElement inquiryElement = args.FirstOrDefault();
                if (inquiryElement != null)
                {
                    ChangeProductionTypeOfWorkshopAction.Apply(this._town.Workshops[1], (WorkshopType)inquiryElement.Identifier, false);
                    BetterWorkshopBehavior.DeleteVMLayer();
                    BetterWorkshopBehavior.CreateVMLayer(this._town);
                }
            }, null, ""), false);
        }

        /// <summary>
        /// Slot 2 counterpart of Change1.
        /// </summary>
        public void Change2()
        {
            List<InquiryElement> list = new List<InquiryElement>();
            foreach (WorkshopType workshopType in WorkshopType.All)
            {
                if (this._town.Workshops[2].WorkshopType != workshopType  && !workshopType.IsHidden)
                {
                    list.Add(new InquiryElement(workshopType, workshopType.Name.ToString(), null));
                }
            }
            InformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(new TextObject("{=8SOh9bah}Choose Production").ToString(), null, list, true, 1, GameTexts.FindText("str_done").ToString(), null, delegate (List<InquiryElement> args)
            {
                InquiryElement inquiryElement = args.FirstOrDefault();
                if (inquiryElement != null)
                {
                    ChangeProductionTypeOfWorkshopAction.Apply(this._town.Workshops[2], (WorkshopType)inquiryElement.Identifier, false);
                    BetterWorkshopBehavior.DeleteVMLayer();
                    BetterWorkshopBehavior.CreateVMLayer(this._town);
                }
            }, null, ""), false);
        }
        /// <summary>
        /// Slot 3 counterpart of Change1.
        /// </summary>
        public void Change3()
        {
            List<InquiryElement> list = new List<InquiryElement>();
            foreach (WorkshopType workshopType in WorkshopType.All)
            {
                if (this._town.Workshops[3].WorkshopType != workshopType && !workshopType.IsHidden)
                {
                    list.Add(new InquiryElement(workshopType, workshopType.Name.ToString(), null));
                }
            }
            InformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(new TextObject("{=8SOh9bah}Choose Production").ToString(), null, list, true, 1, GameTexts.FindText("str_done").ToString(), null, delegate (List<InquiryElement> args)
            {
                InquiryElement inquiryElement = args.FirstOrDefault();
                if (inquiryElement != null)
                {
                    ChangeProductionTypeOfWorkshopAction.Apply(this._town.Workshops[3], (WorkshopType)inquiryElement.Identifier, false);
                    BetterWorkshopBehavior.DeleteVMLayer();
                    BetterWorkshopBehavior.CreateVMLayer(this._town);
                }
            }, null, ""), false);
        }

        /// <summary>
        /// Branches on the same ownership test as the button caption. When selling, the price comes
        /// from GetSellingCost and the model picks the next owner from the town, the workshop, the
        /// player and that price. When buying, the price comes from GetBuyingCostForPlayer and the
        /// player becomes owner. Both branches pass the current WorkshopType and
        /// GetInitialCapital(1) to ApplyByTrade and then rebuild the layer.
        /// </summary>
        public void Workshop1BuySell()
        {
            if (_town.Workshops[1].Owner == Hero.MainHero)
            {
                int sellP = Campaign.Current.Models.WorkshopModel.GetSellingCost(this._town.Workshops[1]);
                // When the town holds less gold than the sale price, ChangeGold receives the full
                // price, not the difference. With 3000 gold and a 5000 price, 5000 is passed
                // rather than 2000.
                if (this._town.Gold < sellP)
                {
                    this._town.ChangeGold(sellP);
                }
                ChangeOwnerOfWorkshopAction.ApplyByTrade(this._town.Workshops[1], Campaign.Current.Models.WorkshopModel.SelectNextOwnerForWorkshop(this._town, this._town.Workshops[1], Hero.MainHero, sellP), this._town.Workshops[1].WorkshopType, Campaign.Current.Models.WorkshopModel.GetInitialCapital(1), true, sellP);
            }
            else
            {
                int buyP = Campaign.Current.Models.WorkshopModel.GetBuyingCostForPlayer(this._town.Workshops[1]);
                ChangeOwnerOfWorkshopAction.ApplyByTrade(this._town.Workshops[1], Hero.MainHero, this._town.Workshops[1].WorkshopType, Campaign.Current.Models.WorkshopModel.GetInitialCapital(1), true, buyP);
            }
            BetterWorkshopBehavior.DeleteVMLayer();
            BetterWorkshopBehavior.CreateVMLayer(_town);
        }

        /// <summary>
        /// Slot 2 counterpart of Workshop1BuySell.
        /// </summary>
        public void Workshop2BuySell()
        {
            if (_town.Workshops[2].Owner == Hero.MainHero)
            {
                int sellP = Campaign.Current.Models.WorkshopModel.GetSellingCost(this._town.Workshops[2]);
                if (this._town.Gold < sellP)
                {
                    this._town.ChangeGold(sellP);
                }
                ChangeOwnerOfWorkshopAction.ApplyByTrade(this._town.Workshops[2], Campaign.Current.Models.WorkshopModel.SelectNextOwnerForWorkshop(this._town, this._town.Workshops[2], Hero.MainHero, sellP), this._town.Workshops[2].WorkshopType, Campaign.Current.Models.WorkshopModel.GetInitialCapital(1), true, sellP);
            }
            else
            {
                int buyP = Campaign.Current.Models.WorkshopModel.GetBuyingCostForPlayer(this._town.Workshops[2]);
                ChangeOwnerOfWorkshopAction.ApplyByTrade(this._town.Workshops[2], Hero.MainHero, this._town.Workshops[2].WorkshopType, Campaign.Current.Models.WorkshopModel.GetInitialCapital(1), true, buyP);
            }
            BetterWorkshopBehavior.DeleteVMLayer();
            BetterWorkshopBehavior.CreateVMLayer(_town);
        }

        /// <summary>
        /// Slot 3 counterpart of Workshop1BuySell.
        /// </summary>
        public void Workshop3BuySell()
        {
            if (_town.Workshops[3].Owner == Hero.MainHero)
            {
                int sellP = Campaign.Current.Models.WorkshopModel.GetSellingCost(this._town.Workshops[3]);
                if (this._town.Gold < sellP)
                {
                    this._town.ChangeGold(sellP);
                }
                ChangeOwnerOfWorkshopAction.ApplyByTrade(this._town.Workshops[3], Campaign.Current.Models.WorkshopModel.SelectNextOwnerForWorkshop(this._town, this._town.Workshops[3], Hero.MainHero, sellP), this._town.Workshops[3].WorkshopType, Campaign.Current.Models.WorkshopModel.GetInitialCapital(1), true, sellP);
            }
            else
            {
                int buyP = Campaign.Current.Models.WorkshopModel.GetBuyingCostForPlayer(this._town.Workshops[3]);
                ChangeOwnerOfWorkshopAction.ApplyByTrade(this._town.Workshops[3], Hero.MainHero, this._town.Workshops[3].WorkshopType, Campaign.Current.Models.WorkshopModel.GetInitialCapital(1), true, buyP);
            }
            BetterWorkshopBehavior.DeleteVMLayer();
            BetterWorkshopBehavior.CreateVMLayer(_town);
        }

        /// <summary>
        /// Flips the town's flag by removing the key and re-adding it with the negated value. A
        /// town with no entry stays without one, so the toggle does nothing for it. The layer is
        /// rebuilt either way, and that rebuild is how SellOutputsString and SellOutputsBrush pick
        /// up the new value.
        /// </summary>
        public void SellOutputs()
        {
            bool enabled;
            if (BetterWorkshopBehavior.sellOutputs.TryGetValue(_town, out enabled))
            {
                enabled = !enabled;
                BetterWorkshopBehavior.sellOutputs.Remove(_town);
                BetterWorkshopBehavior.sellOutputs.Add(_town, enabled);
            }
            BetterWorkshopBehavior.DeleteVMLayer();
            BetterWorkshopBehavior.CreateVMLayer(_town);
        }

        /// <summary>
        /// Counterpart of SellOutputs, for the buyInputs dictionary and its On/Off caption and
        /// brush.
        /// </summary>
        public void BuyInputs()
        {
            bool enabled;
            if (BetterWorkshopBehavior.buyInputs.TryGetValue(_town, out enabled))
            {
                enabled = !enabled;
                BetterWorkshopBehavior.buyInputs.Remove(_town);
                BetterWorkshopBehavior.buyInputs.Add(_town, enabled);
            }
            BetterWorkshopBehavior.DeleteVMLayer();
            BetterWorkshopBehavior.CreateVMLayer(_town);
        }

        /// <summary>
        /// Delegates to BetterWorkshopBehavior.MaxBuy for this town and does not rebuild the layer.
        /// </summary>
        public void  MaxBuy()
        {
            BetterWorkshopBehavior.MaxBuy(_town);
        }

        /// <summary>
        /// Delegates to BetterWorkshopBehavior.MinSell for this town and does not rebuild the
        /// layer.
        /// </summary>
        public void MinSell()
        {
            BetterWorkshopBehavior.MinSell(_town);
        }

        /// <summary>
        /// Clears whatever hint the ExecuteBeginHint methods put up.
        /// </summary>
        public void ExecuteEndHint()
        {
            InformationManager.HideInformations();
        }
    }
}
