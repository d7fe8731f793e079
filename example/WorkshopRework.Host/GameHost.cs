// The host: does Mount & Blade II: Bannerlord's part for the WorkshopRework module and no more. It loads the module from its
// SubModule.xml, starts a small campaign, and runs the player's typed commands, one a line, with an application tick after each.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Engine.Screens;
using TaleWorlds.GauntletUI.Data;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;
using TaleWorlds.SaveSystem;

namespace WorkshopRework.Host
{
    /// <summary>
    /// Drives the module from typed commands: the constructor loads and starts it. Execute runs one
    /// command and then one application tick. It then prints what that command and tick left in
    /// InformationManager and InventoryManager.
    /// </summary>
    public class GameHost
    {
        /// <summary>
        /// Collects the behaviors and menu options that the module adds in OnGameStart; menu,
        /// select, save and load all read them from here.
        /// </summary>
        public readonly CampaignGameStarter Starter = new CampaignGameStarter();
        /// <summary>
        /// Constructing Campaign sets Campaign.Current, which the static CampaignEvents accessors
        /// and CampaignTime.Now read; as a field initializer it runs before the constructor body,
        /// so BuildWorld can already use Campaign.Models.
        /// </summary>
        public readonly Campaign Campaign = new Campaign();
        /// <summary>
        /// Filled in build order by AddTown: index 0 is Pravend, index 1 is Balgard.
        /// </summary>
        public readonly List<Town> Towns = new List<Town>();
        private readonly MBSubModuleBase _subModule;
        /// <summary>
        /// Called with a null target and the current town in Status, so it has to be a public
        /// static method; nothing but that printout uses it.
        /// </summary>
        private readonly MethodInfo _stashOf;

        public GameHost(string moduleFolder)
        {
            // Only the first SubModule element under SubModules is read; a missing SubModules,
            // SubModule, DLLName or SubModuleClassType element makes a null dereference throw
            // here.
            XElement subModule = XElement.Load(Path.Combine(moduleFolder, "SubModule.xml")).Element("SubModules").Element("SubModule");
            Assembly module = Assembly.LoadFrom(Path.Combine(moduleFolder, (string)subModule.Element("DLLName").Attribute("value")));
            // Activator needs a public parameterless constructor, and the cast throws if the named
            // class does not derive from MBSubModuleBase.
            _subModule = (MBSubModuleBase)Activator.CreateInstance(module.GetType((string)subModule.Element("SubModuleClassType").Attribute("value")));
            _stashOf = module.GetType("WorkshopRework.BetterWorkshopBehavior").GetMethod("getInventoryForTown"); // for status only
            // The Contains check keeps ModuleFolders free of duplicates when a second host is
            // built in the same process.
            if (!Utilities.ModuleFolders.Contains(moduleFolder))
            {
                Utilities.ModuleFolders.Add(moduleFolder);
            }
            _subModule.OnSubModuleLoad();

            // The world is built after OnSubModuleLoad and before OnGameStart, so the module sees
            // the towns, items and workshop types from its game start onward.
            BuildWorld();
            // Movie() reads the last layer of this top screen, so show and click act on whatever
            // layer was added to it last.
            ScreenManager.TopScreen = new ScreenBase();
            // InformationManager is static, so messages, an inquiry or a hint left by an earlier
            // host in the same process are cleared before the module starts.
            InformationManager.Messages.Clear();
            InformationManager.HideInquiry();
            InformationManager.HideInformations();
            // The module adds its behavior to Starter here, so the next line's RegisterEvents
            // reaches it. RegisterEvents must come before the session-launched event, or listeners
            // added there would miss it.
            _subModule.OnGameStart(new Game(), Starter);
            Starter.CampaignBehaviors.ForEach(behavior => behavior.RegisterEvents());
            CampaignEvents.OnSessionLaunchedEvent.Invoke(Starter);
            Settlement.CurrentSettlement = Towns[0].Settlement;
        }

        public static void Main()
        {
            // The module folder is the executable's own directory, so SubModule.xml and the DLL it
            // names must sit beside the host.
            GameHost host = new GameHost(AppContext.BaseDirectory);
            Console.WriteLine("In Pravend. Commands: status, menu, select ID, town NAME, show, click COMMAND, pick N..., type TEXT, ok, deposit ITEM N, day [N], save FILE, load FILE, quit");
            // Stops at end of input or at a line that trims to quit; blank lines reach Execute and
            // report an unknown command.
            for (string line = Console.ReadLine(); line != null && line.Trim() != "quit"; line = Console.ReadLine())
            {
                try
                {
                    Console.Write(host.Execute(line));
                }
                catch (Exception e)
                {
                    // Unwraps one level, so an error thrown inside the module method called
                    // through _stashOf shows its own message rather than the reflection wrapper's.
                    // A command that throws skips its tick, so queued next-tick actions wait for
                    // the next command that succeeds.
                    Console.WriteLine("Error: " + (e.InnerException ?? e).Message);
                }
            }
        }

        // Two towns of two cultures; in each, Workshops[0] is of a hidden type. The player owns one workshop in Pravend.
        private void BuildWorld()
        {
            // Init replaces MBObjectManager.Instance, so Item and WorkshopType.All see only what
            // is registered below.
            MBObjectManager objects = MBObjectManager.Init();
            BasicCultureObject empire = new BasicCultureObject("empire"), sturgia = new BasicCultureObject("sturgia");
            ItemCategory grain = new ItemCategory(new TextObject("Grain")), beer = new ItemCategory(new TextObject("Beer"));
            ItemCategory iron = new ItemCategory(new TextObject("Iron")), weapon = new ItemCategory(new TextObject("Weapon"));
            objects.RegisterObject(new ItemObject("grain", new TextObject("Grain"), grain, 10, true));
            objects.RegisterObject(new ItemObject("beer", new TextObject("Beer"), beer, 40, true));
            objects.RegisterObject(new ItemObject("iron", new TextObject("Iron"), iron, 50, true));
            objects.RegisterObject(new ItemObject("imperial_sword", new TextObject("Imperial Sword"), weapon, 800, false, empire));
            objects.RegisterObject(new ItemObject("sturgian_axe", new TextObject("Sturgian Axe"), weapon, 300, false, sturgia));
            WorkshopType artisans = objects.RegisterObject(new WorkshopType(new TextObject("Artisans"), true));
            WorkshopType brewery = objects.RegisterObject(new WorkshopType(new TextObject("Brewery"), false,
                new WorkshopType.Production(1f, new[] { (grain, 1) }, new[] { (beer, 1) })));
            WorkshopType smithy = objects.RegisterObject(new WorkshopType(new TextObject("Smithy"), false,
                new WorkshopType.Production(0.5f, new[] { (iron, 1) }, new[] { (weapon, 1) })));

            // Starting gold is 5000 for the player, 20000 for Gerdin and 15000 for Olek. With
            // these amounts, when the player's Pravend workshop changes hands,
            // SelectNextOwnerForWorkshop skips the player and picks Gerdin over Olek.
            Hero.MainHero = new Hero(new TextObject("You"), 5000);
            Hero gerdin = new Hero(new TextObject("Gerdin the Merchant"), 20000), olek = new Hero(new TextObject("Olek the Artisan"), 15000);
            // Pravend's workshop 1 is the player's brewery; Balgard has no player workshop.
            AddTown("town_pravend", "Pravend", empire, "Ameria", (artisans, gerdin), (brewery, Hero.MainHero), (smithy, gerdin), (brewery, olek));
            AddTown("town_balgard", "Balgard", sturgia, "Rulund", (artisans, olek), (smithy, olek), (brewery, gerdin), (smithy, gerdin));
            // Only Pravend's market has grain; neither market starts with beer or weapons.
            Towns[0].Settlement.ItemRoster.AddToCounts(Item("grain"), 20);
            Towns[0].Settlement.ItemRoster.AddToCounts(Item("iron"), 10);
            Towns[1].Settlement.ItemRoster.AddToCounts(Item("iron"), 10);
        }

        private void AddTown(string id, string name, BasicCultureObject culture, string village, params (WorkshopType Type, Hero Owner)[] workshops)
        {
            Town town = new Town(new TextObject(name), culture, 10000);
            Settlement settlement = new Settlement(id, town);
            town.Villages.Add(new Village(new TextObject(village)));
            // Each workshop starts at level 1 with GetInitialCapital(1), which is 1000 in the
            // model shown.
            town.Workshops = workshops.Select(w => new Workshop(settlement, w.Type, w.Owner, Campaign.Models.WorkshopModel.GetInitialCapital(1))).ToArray();
            Campaign.Settlements.Add(settlement);
            Towns.Add(town);
        }

        /// <summary>
        /// First throws on an unknown id, so deposit with a misspelled item fails and Main prints
        /// the error.
        /// </summary>
        public ItemObject Item(string stringId) => MBObjectManager.Instance.GetObjectTypeList<ItemObject>().First(item => item.StringId == stringId);

        public string Execute(string line)
        {
            StringWriter output = new StringWriter();
            // Empty entries are dropped, so "town  Pravend" gives argument "Pravend". An empty
            // line gives a null command, which falls to default.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string command = words.FirstOrDefault(), argument = string.Join(" ", words.Skip(1));
            // Every other command, even status, closes the stash, so deposits have to follow
            // directly after the command whose output showed the stash.
            if (command != "deposit")
            {
                InventoryManager.OpenStash = null; // the player leaves the stash screen
            }
            switch (command)
            {
                case "status":
                    Status(output);
                    break;
                case "menu":
                    List<GameMenuOption> options = TownMenu();
                    options.ForEach(option => output.WriteLine(option.IdString + ": " + option.Text));
                    output.Write(options.Count == 0 ? "No option here.\n" : "");
                    break;
                case "select":
                    // Only options whose condition holds right now can be selected, the same set
                    // menu lists.
                    GameMenuOption selected = TownMenu().FirstOrDefault(option => option.IdString == argument);
                    if (selected == null)
                    {
                        output.WriteLine("No option " + argument + " here.");
                    }
                    else
                    {
                        selected.OnConsequence(new MenuCallbackArgs());
                    }
                    break;
                case "town":
                    // Names compare exactly and case-sensitively with the town's shown name.
                    Town town = Towns.FirstOrDefault(t => t.Name.ToString() == argument);
                    if (town == null)
                    {
                        output.WriteLine("No town " + argument + ".");
                    }
                    else
                    {
                        Settlement.CurrentSettlement = town.Settlement;
                        output.WriteLine("In " + argument + ".");
                    }
                    break;
                case "show":
                    output.Write(Movie()?.ToString() ?? "No screen is open.\n");
                    break;
                case "click":
                    // "!= true" also covers a null movie, so "no screen" and "command refused"
                    // give the same message.
                    if (Movie()?.ExecuteCommand(argument) != true)
                    {
                        output.WriteLine("The open screen has no enabled " + argument + ".");
                    }
                    break;
                case "pick":
                    // Numbers are 1-based, as Shown prints them. Take silently drops picks beyond
                    // the maximum: "pick 1 2 3" with a maximum of 2 passes elements 1 and 2. A bad
                    // number throws only after Answer has hidden the inquiry, so the inquiry
                    // closes unanswered.
                    Answer<MultiSelectionInquiryData>(output, selection => selection.AffirmativeAction(
                        words.Skip(1).Select(n => selection.InquiryElements[int.Parse(n) - 1]).Take(selection.MaxSelectableOptionCount).ToList()));
                    break;
                case "type":
                    // The text is the rejoined argument, so runs of spaces typed inside it
                    // collapse to one.
                    Answer<TextInquiryData>(output, inquiry => inquiry.AffirmativeAction(argument));
                    break;
                case "ok":
                    // Only a plain InquiryData matches here; the null-conditional call tolerates
                    // an inquiry that has no affirmative action.
                    Answer<InquiryData>(output, inquiry => inquiry.AffirmativeAction?.Invoke());
                    break;
                case "deposit":
                    if (InventoryManager.OpenStash == null)
                    {
                        output.WriteLine("No stash is open.");
                    }
                    else
                    {
                        // A missing item or count throws on the words index. A negative count
                        // subtracts, and AddToCounts drops the entry once it reaches zero or less.
                        InventoryManager.OpenStash.AddToCounts(Item(words[1]), int.Parse(words[2]));
                    }
                    break;
                case "day":
                    // With no number one day passes; "day 0" or a negative number passes none.
                    for (int day = words.Length > 1 ? int.Parse(words[1]) : 1; day > 0; day--)
                    {
                        // The counter is raised before the event, so listeners on "day 3" from day
                        // 0 see CampaignTime.Now as days 1, 2 and 3.
                        Campaign.DaysPassed++;
                        CampaignEvents.DailyTickEvent.Invoke();
                    }
                    break;
                case "save":
                    FileDataStore save = new FileDataStore();
                    // Save and load call SyncData on the same behaviors in the same order; the
                    // host itself restores nothing else.
                    Starter.CampaignBehaviors.ForEach(behavior => behavior.SyncData(save));
                    save.Save(argument);
                    break;
                case "load":
                    FileDataStore load = new FileDataStore(argument);
                    Starter.CampaignBehaviors.ForEach(behavior => behavior.SyncData(load));
                    break;
                default:
                    output.WriteLine("Unknown command: " + line);
                    break;
            }
            // Every command is followed by a tick, even an unknown one, so actions queued through
            // SubModule.ExecuteActionOnNextTick during the command run before Shown collects
            // output.
            _subModule.OnApplicationTick(0.1f);
            Shown(output);
            return output.ToString();
        }

        /// <summary>
        /// Conditions are re-evaluated with fresh arguments on each call, so options of the "town"
        /// menu appear and vanish as the state changes.
        /// </summary>
        private List<GameMenuOption> TownMenu() => Starter.MenuOptions.Where(option => option.MenuId == "town" && option.OnCondition(new MenuCallbackArgs())).ToList();

        private static GauntletMovie Movie() => ScreenManager.TopScreen.Layers.LastOrDefault()?.Movie;

        /// <summary>
        /// The inquiry is hidden before the answer runs, so an answer that opens a new inquiry
        /// leaves that one open.
        /// </summary>
        private static void Answer<T>(StringWriter output, Action<T> answer) where T : class
        {
            T inquiry = InformationManager.Inquiry as T;
            if (inquiry == null)
            {
                output.WriteLine("No such inquiry is open.");
                return;
            }
            InformationManager.HideInquiry();
            answer(inquiry);
        }

        private void Status(StringWriter output)
        {
            Town town = Settlement.CurrentSettlement.Town;
            output.WriteLine("Gold " + Hero.MainHero.Gold + ", trade XP " + Hero.MainHero.TradeXp);
            for (int i = 0; i < town.Workshops.Length; i++)
            {
                Workshop workshop = town.Workshops[i];
                // The index printed is the workshop's index in Town.Workshops.
                output.WriteLine(town.Name + " workshop " + i + ": " + workshop.WorkshopType.Name + (workshop.WorkshopType.IsHidden ? " (hidden)" : "") + " of "
                    + workshop.Owner.Name + ", level " + workshop.Level + ", capital " + workshop.Capital);
            }
            output.WriteLine("Market: " + Roster(town.Settlement.ItemRoster));
            // Calls the module's own stash lookup for the current town.
            output.WriteLine("Stash: " + Roster((ItemRoster)_stashOf.Invoke(null, new object[] { town })));
        }

        // What the game would show after the tick: new messages, the hint, the open inquiry, the open stash.
        private static void Shown(StringWriter output)
        {
            InformationManager.Messages.ForEach(message => output.WriteLine("Message: " + message.Information));
            // Cleared after printing, so each message is printed once.
            InformationManager.Messages.Clear();
            // The hint is not cleared here, so it reappears after every command until something
            // calls HideInformations.
            if (InformationManager.Hint != null)
            {
                output.WriteLine("Hint: " + InformationManager.Hint);
            }
            // An open inquiry of any other type prints nothing.
            switch (InformationManager.Inquiry)
            {
                case MultiSelectionInquiryData selection:
                    output.WriteLine("Inquiry: " + selection.TitleText + " (pick at most " + selection.MaxSelectableOptionCount + ")");
                    for (int i = 0; i < selection.InquiryElements.Count; i++)
                    {
                        output.WriteLine("  " + (i + 1) + ". " + selection.InquiryElements[i].Title);
                    }
                    break;
                case TextInquiryData text:
                    output.WriteLine("Inquiry: " + text.TitleText + " (type TEXT)");
                    break;
                case InquiryData inquiry:
                    output.WriteLine("Inquiry: " + inquiry.TitleText + ": " + inquiry.Text + " (ok)");
                    break;
            }
            if (InventoryManager.OpenStash != null)
            {
                output.WriteLine("Stash: " + Roster(InventoryManager.OpenStash));
            }
        }

        /// <summary>
        /// For example "grain 20, iron 10", in the roster's index order.
        /// </summary>
        private static string Roster(ItemRoster roster) => roster.Count == 0 ? "empty"
            : string.Join(", ", Enumerable.Range(0, roster.Count).Select(i => roster.GetItemAtIndex(i).StringId + " " + roster.GetElementNumber(i)));
    }
}
