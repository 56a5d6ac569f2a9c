using System.Collections.Generic;

using Android.App;
using Android.Views;
using Android.Widget;

using Xamarin.InAppBilling;

namespace TinnSleepAid
{
    /// <summary>
    /// Lists the owned purchases, one row a purchase: a TextView whose text is its product id,
    /// which MainActivity.OnItemClick reads back.
    /// </summary>
    public class PurchaseAdapter : BaseAdapter<Purchase>
    {
        private readonly Activity _context;

        public PurchaseAdapter(Activity context, IList<Purchase> items)
        {
            _context = context;
            Items = items;
        }

        public IList<Purchase> Items { get; private set; }

        public override Purchase this[int position] => Items[position];

        public override int Count => Items.Count;

        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView as TextView ?? new TextView(_context);
            view.Text = this[position].ProductId;
            return view;
        }
    }
}
