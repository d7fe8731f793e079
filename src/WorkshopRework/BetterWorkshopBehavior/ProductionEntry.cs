/*
 * Holds one production log row as plain item name, amount and date text, together with a view
 * model that exposes the row as display strings. When isTitle is set, the view model returns the
 * column headings instead, so one type serves as both the header row and the data rows.
 */
using TaleWorlds.Library;

namespace WorkshopRework
{
    public class ProductionEntry
    {
        public string _item_name;
        public int _amount;
        public string _date;


        public ProductionEntry(string item, int amount, string date)
        {
            this._item_name = item;
            this._amount = amount;
            this._date = date;
        }

    }
    public class ProductionEntryVM : ViewModel
    {
        private bool _is_title;
        private string _item_name = "";
        private int _amount = 0;
        private string _date = "";
        public ProductionEntryVM(bool isTitle, ProductionEntry entry)
        {
            _is_title = isTitle;
            // A null entry, as used for the header row, keeps the empty-string and zero defaults.
            if(entry != null)
            {
                this._item_name = entry._item_name;
                this._amount = entry._amount;
                this._date = entry._date;
            }
        }

        public string Item
        {
            get
            {
                if (_is_title) return "Item";
                return _item_name;
            }
        }

        public string Amount
        {
            get
            {
                if (_is_title) return "Amount";
                return _amount.ToString();
            }
        }

        public string Date
        {
            get
            {
                if (_is_title) return "Date";
                return _date;
            }
        }

    }
}
