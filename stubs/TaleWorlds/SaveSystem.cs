// Stand-in for Mount & Blade II: Bannerlord's API (TaleWorlds.SaveSystem): a data store that writes what SyncData hands it
// to an XML file and reads it back; towns and items by StringId.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.SaveSystem
{
    public class FileDataStore : IDataStore
    {
        private readonly XElement _root;
        private readonly bool _isSaving;

        public FileDataStore()
        {
            _root = new XElement("Save");
            _isSaving = true;
        }

        public FileDataStore(string path) { _root = XElement.Load(path); }

        public void Save(string path) => _root.Save(path);

        public bool SyncData<T>(string key, ref T data)
        {
            if (_isSaving)
            {
                _root.Add(Write(new XElement(key), data));
                return true;
            }
            XElement element = _root.Element(key);
            if (element == null)
            {
                return false;
            }
            data = (T)Read(element, typeof(T));
            return true;
        }

        /// <summary>
        /// Only towns, items, rosters, dictionaries and values that Convert.ChangeType can parse
        /// back make the round trip here; the game's save system also stores classes registered
        /// through a SaveableTypeDefiner.
        /// </summary>
        private static XElement Write(XElement element, object value)
        {
            switch (value)
            {
                case Town town: element.Value = town.Settlement.StringId; break;
                case ItemObject item: element.Value = item.StringId; break;
                case ItemRoster roster:
                    for (int i = 0; i < roster.Count; i++)
                    {
                        // Each entry keeps only the item's StringId and count, so the item
                        // modifiers that the game's roster keeps per element are lost.
                        element.Add(new XElement("Item", new XAttribute("Id", roster.GetItemAtIndex(i).StringId), new XAttribute("Number", roster.GetElementNumber(i))));
                    }
                    break;
                case IDictionary dictionary:
                    foreach (DictionaryEntry entry in dictionary)
                    {
                        element.Add(new XElement("Entry", Write(new XElement("Key"), entry.Key), Write(new XElement("Value"), entry.Value)));
                    }
                    break;
                default: element.Value = value.ToString(); break;
            }
            return element;
        }

        private static object Read(XElement element, Type type)
        {
            if (type == typeof(Town))
            {
                return Campaign.Current.Settlements.First(s => s.StringId == element.Value).Town;
            }
            if (type == typeof(ItemObject))
            {
                return FindItem(element.Value);
            }
            if (type == typeof(ItemRoster))
            {
                ItemRoster roster = new ItemRoster();
                foreach (XElement item in element.Elements("Item"))
                {
                    roster.AddToCounts(FindItem((string)item.Attribute("Id")), (int)item.Attribute("Number"));
                }
                return roster;
            }
            if (typeof(IDictionary).IsAssignableFrom(type))
            {
                IDictionary dictionary = (IDictionary)Activator.CreateInstance(type);
                Type[] types = type.GetGenericArguments();
                foreach (XElement entry in element.Elements("Entry"))
                {
                    dictionary.Add(Read(entry.Element("Key"), types[0]), Read(entry.Element("Value"), types[1]));
                }
                return dictionary;
            }
            return Convert.ChangeType(element.Value, type);
        }

        private static ItemObject FindItem(string stringId) => MBObjectManager.Instance.GetObjectTypeList<ItemObject>().First(i => i.StringId == stringId);
    }
}
