// Stand-in for Mount & Blade II: Bannerlord's API (TaleWorlds.Core, Localization, ObjectSystem, MountAndBlade, Helpers):
// only what WorkshopRework and its host call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TaleWorlds.Localization;

namespace TaleWorlds.Core
{
    public class Game { }

    public interface IGameStarter { }

    public class BasicCultureObject
    {
        public BasicCultureObject(string stringId) { StringId = stringId; }
        public string StringId { get; }
    }

    public class ItemCategory
    {
        private readonly TextObject _name;
        public ItemCategory(TextObject name) { _name = name; }
        public TextObject GetName() => _name;
    }

    public class ItemObject
    {
        public ItemObject(string stringId, TextObject name, ItemCategory itemCategory, int value, bool isTradeGood, BasicCultureObject culture = null)
        {
            StringId = stringId;
            Name = name;
            ItemCategory = itemCategory;
            Value = value;
            IsTradeGood = isTradeGood;
            Culture = culture;
        }

        public string StringId { get; }
        public TextObject Name { get; }
        public ItemCategory ItemCategory { get; }
        public int Value { get; }
        public bool IsTradeGood { get; }
        public BasicCultureObject Culture { get; }
    }

    public static class GameTexts
    {
        private static readonly Dictionary<string, string> Texts = new Dictionary<string, string>
        {
            { "str_done", "Done" },
            { "str_string_newline_string", "{STR1}\n{STR2}" },
        };

        internal static readonly Dictionary<string, object> Variables = new Dictionary<string, object>();

        public static void SetVariable(string variableName, object content) => Variables[variableName] = content;
        public static TextObject FindText(string id) => new TextObject(Texts[id]);
    }

    public class InformationMessage
    {
        public InformationMessage(string information) { Information = information; }
        public string Information { get; }
    }

    public class ImageIdentifier
    {
        /// <summary>
        /// The item is ignored here; in the game it identifies the item's image for the inquiry.
        /// </summary>
        public ImageIdentifier(ItemObject itemObject) { }
    }

    public class InquiryElement
    {
        public InquiryElement(object identifier, string title, ImageIdentifier imageIdentifier) { Identifier = identifier; Title = title; }
        public object Identifier { get; }
        public string Title { get; }
    }

    public class MultiSelectionInquiryData
    {
        public MultiSelectionInquiryData(string titleText, string descriptionText, List<InquiryElement> inquiryElements, bool isExitShown,
            int maxSelectableOptionCount, string affirmativeText, string negativeText, Action<List<InquiryElement>> affirmativeAction,
            Action<List<InquiryElement>> negativeAction, string soundEventPath = "")
        {
            // Only the title, elements, maximum and affirmative action are kept. The description,
            // exit button, button texts and negative action are dropped, though the game shows
            // those texts and calls the negative action.
            TitleText = titleText;
            InquiryElements = inquiryElements;
            MaxSelectableOptionCount = maxSelectableOptionCount;
            AffirmativeAction = affirmativeAction;
        }

        public string TitleText { get; }
        public List<InquiryElement> InquiryElements { get; }
        public int MaxSelectableOptionCount { get; }
        public Action<List<InquiryElement>> AffirmativeAction { get; }
    }

    public class TextInquiryData
    {
        public TextInquiryData(string titleText, string text, bool isAffirmativeOptionShown, bool isNegativeOptionShown, string affirmativeText,
            string negativeText, Action<string> affirmativeAction, Action negativeAction, bool shouldInputBeObfuscated = false,
            Func<string, bool> textCondition = null, string soundEventPath = "", string defaultInputText = "")
        {
            TitleText = titleText;
            AffirmativeAction = affirmativeAction;
        }

        public string TitleText { get; }
        public Action<string> AffirmativeAction { get; }
    }

    public class InquiryData
    {
        public InquiryData(string titleText, string text, bool isAffirmativeOptionShown, bool isNegativeOptionShown, string affirmativeText,
            string negativeText, Action affirmativeAction, Action negativeAction, string soundEventPath = "")
        {
            TitleText = titleText;
            Text = text;
            AffirmativeAction = affirmativeAction;
        }

        public string TitleText { get; }
        public string Text { get; }
        public Action AffirmativeAction { get; }
    }

    // Keeps what the game would show: messages until the host has printed them, one open inquiry, one hint.
    public static class InformationManager
    {
        public static readonly List<InformationMessage> Messages = new List<InformationMessage>();
        public static object Inquiry { get; private set; }
        public static string Hint { get; private set; }

        public static void DisplayMessage(InformationMessage message) => Messages.Add(message);
        public static void ShowMultiSelectionInquiry(MultiSelectionInquiryData data, bool pauseGameActiveState = false) => Inquiry = data;
        public static void ShowTextInquiry(TextInquiryData data, bool pauseGameActiveState = false) => Inquiry = data;
        public static void ShowInquiry(InquiryData data, bool pauseGameActiveState = false) => Inquiry = data;
        public static void HideInquiry() => Inquiry = null;
        public static void AddHintInformation(string text) => Hint = text;
        public static void HideInformations() => Hint = null;
    }
}

namespace TaleWorlds.Localization
{
    public class TextObject
    {
        private readonly string _value;
        private readonly Dictionary<string, object> _variables = new Dictionary<string, object>();

        /// <summary>
        /// A leading {=id} tag is stripped and the fallback text kept, whereas the game looks up a
        /// translation by that id.
        /// </summary>
        public TextObject(string value = "") { _value = Regex.Replace(value, @"^\{=[^}]*\}", ""); }

        public TextObject SetTextVariable(string tag, object variable)
        {
            _variables[tag] = variable;
            return this;
        }

        public override string ToString() => Regex.Replace(_value, @"\{([A-Z0-9_]+)\}", match =>
            _variables.TryGetValue(match.Groups[1].Value, out object value) || Core.GameTexts.Variables.TryGetValue(match.Groups[1].Value, out value)
                ? value.ToString() : match.Value);
    }
}

namespace TaleWorlds.ObjectSystem
{
    public class MBObjectManager
    {
        private readonly List<object> _objects = new List<object>();

        public static MBObjectManager Instance { get; private set; }
        public static MBObjectManager Init() => Instance = new MBObjectManager();

        public T RegisterObject<T>(T obj)
        {
            _objects.Add(obj);
            return obj;
        }

        public List<T> GetObjectTypeList<T>() => _objects.OfType<T>().ToList();
    }
}

namespace TaleWorlds.MountAndBlade
{
    public abstract class MBSubModuleBase
    {
        protected internal virtual void OnSubModuleLoad() { }
        protected internal virtual void OnGameStart(Core.Game game, Core.IGameStarter gameStarterObject) { }
        protected internal virtual void OnApplicationTick(float dt) { }
    }
}

namespace Helpers
{
    public static class Extensions
    {
        private static readonly Random Random = new Random();
        public static T GetRandomElement<T>(this IReadOnlyList<T> list) => list[Random.Next(list.Count)];
    }
}
