// Stand-in for Android's adapter views and adapters (Xamarin's Mono.Android), with only the
// members that the app calls. Not Android itself.
using System;
using System.Collections.Generic;

using Android.Content;
using Android.Views;

namespace Android
{
    public static class Resource
    {
        public static class Layout
        {
            // A row that is one TextView.
            public const int SimpleListItem1 = 17367043;
        }
    }
}

namespace Android.Widget
{
    public abstract class BaseAdapter
    {
        internal event Action Changed;

        public abstract int Count { get; }

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public void NotifyDataSetChanged() => Changed?.Invoke();
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
    }

    public class ArrayAdapter<T> : BaseAdapter<T>
    {
        private readonly Context context;
        private readonly IList<T> objects;

        /// <summary>
        /// Unlike Android's ArrayAdapter, this stub ignores textViewResourceId and never inflates a
        /// row layout.
        /// </summary>
        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects)
        {
            this.context = context;
            this.objects = objects;
        }

        public override T this[int position] => objects[position];

        public override int Count => objects.Count;

        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Always a new TextView showing ToString(); Android's ArrayAdapter reuses convertView
            // when one is given.
            return new TextView(context) { Text = this[position].ToString() };
        }
    }

    public abstract class AdapterView : ViewGroup
    {
        public interface IOnItemSelectedListener
        {
            void OnItemSelected(AdapterView parent, View view, int position, long id);

            void OnNothingSelected(AdapterView parent);
        }

        public interface IOnItemClickListener
        {
            void OnItemClick(AdapterView parent, View view, int position, long id);
        }

        private BaseAdapter adapter;
        // The rows' texts as the adapter made them when it was set or last told of a change.
        private readonly List<string> rows = new List<string>();

        protected AdapterView(Context context) : base(context)
        {
        }

        public BaseAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter != null)
                {
                    adapter.Changed -= Refresh;
                }
                adapter = value;
                // A null adapter throws here, unlike Android's setAdapter, which accepts null.
                adapter.Changed += Refresh;
                Refresh();
                OnAdapterSet();
            }
        }

        internal int Count => adapter == null ? 0 : adapter.Count;

        private void Refresh()
        {
            rows.Clear();
            for (int i = 0; i < adapter.Count; i++)
            {
                rows.Add(((TextView)adapter.GetView(i, null, this)).Text);
            }
        }

        private protected virtual void OnAdapterSet()
        {
        }

        // A tap on item N (from 0), which the launcher has checked is there.
        internal abstract void TapItem(int position);

        internal override string Describe() => "[" + string.Join("|", rows) + "]";
    }

    public class Spinner : AdapterView
    {
        public Spinner(Context context) : base(context)
        {
        }

        public IOnItemSelectedListener OnItemSelectedListener { get; set; }

        // Given items, the first is selected and told; given none, nothing is.
        private protected override void OnAdapterSet()
        {
            if (Count > 0)
            {
                TapItem(0);
            }
            else
            {
                OnItemSelectedListener?.OnNothingSelected(this);
            }
        }

        internal override void TapItem(int position)
        {
            OnItemSelectedListener?.OnItemSelected(this, Adapter.GetView(position, null, this), position, Adapter.GetItemId(position));
        }
    }

    public class ListView : AdapterView
    {
        public ListView(Context context) : base(context)
        {
        }

        public IOnItemClickListener OnItemClickListener { get; set; }

        internal override void TapItem(int position)
        {
            OnItemClickListener?.OnItemClick(this, Adapter.GetView(position, null, this), position, Adapter.GetItemId(position));
        }
    }
}
