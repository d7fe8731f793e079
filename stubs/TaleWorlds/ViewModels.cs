// Stand-in for Mount & Blade II: Bannerlord's API (TaleWorlds.Library view models and the campaign's view model collection):
// only what WorkshopRework calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using TaleWorlds.CampaignSystem;

namespace TaleWorlds.Library
{
    public class ViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public virtual void RefreshValues() { }
        protected void OnPropertyChangedWithValue(object value, string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Unlike the game's MBBindingList, this plain list notifies bound widgets of no changes.
    /// </summary>
    public class MBBindingList<T> : List<T>
    {
        public void ApplyActionOnAllItems(Action<T> action) => ForEach(action);
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class DataSourcePropertyAttribute : Attribute { }
}

namespace TaleWorlds.CampaignSystem.ViewModelCollection
{
    public class HeroVM : Library.ViewModel
    {
        private readonly Hero _hero;
        /// <summary>
        /// useCivilian is ignored here; the game uses it to show the hero in civilian equipment.
        /// </summary>
        public HeroVM(Hero hero, bool useCivilian = false) { _hero = hero; }
        public string NameText => _hero.Name.ToString();
    }
}

namespace TaleWorlds.CampaignSystem.ViewModelCollection.GameMenu.TownManagement
{
    public class TownManagementShopItemVM : Library.ViewModel
    {
        private readonly Workshop _workshop;
        public TownManagementShopItemVM(Workshop workshop) { _workshop = workshop; }
        public string ShopName => _workshop.WorkshopType.Name.ToString();
    }

    public class TownManagementVillageItemVM : Library.ViewModel
    {
        private readonly Village _village;
        public TownManagementVillageItemVM(Village village) { _village = village; }
        public string Name => _village.Name.ToString();
    }
}
