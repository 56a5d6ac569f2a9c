// Stand-in for Android's views and widgets (Xamarin's Mono.Android), with only the members that
// the app calls; they keep Android's rules for text, check boxes and progress. Not Android itself.
using System;
using System.Collections.Generic;

using Android.Content;
using Android.Views;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Gone = 8,
    }

    public class View
    {
        public View(Context context)
        {
        }

        // The id from the layout, and its name there, which the launcher's commands use.
        internal int Id { get; set; } = -1;
        internal string IdName { get; set; }

        public bool Enabled { get; set; } = true;
        public ViewStates Visibility { get; set; } = ViewStates.Visible;

        public event EventHandler Click;

        internal virtual void PerformClick() => Click?.Invoke(this, EventArgs.Empty);

        // What `show` prints after the id and the kind; null for what it doesn't print.
        internal virtual string Describe() => null;

        // This view and the views below it in layout order; with onScreenOnly, only those that
        // are Visible with all their parents.
        internal virtual IEnumerable<View> Tree(bool onScreenOnly)
        {
            if (!onScreenOnly || Visibility == ViewStates.Visible)
            {
                yield return this;
            }
        }
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context)
        {
        }

        internal List<View> Children { get; } = new List<View>();

        internal override IEnumerable<View> Tree(bool onScreenOnly)
        {
            if (onScreenOnly && Visibility != ViewStates.Visible)
            {
                yield break;
            }
            yield return this;
            foreach (var child in Children)
            {
                foreach (var view in child.Tree(onScreenOnly))
                {
                    yield return view;
                }
            }
        }
    }
}

namespace Android.Widget
{
    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }
    }

    public class TextView : View
    {
        private string text = "";

        public TextView(Context context) : base(context)
        {
        }

        // As Android's setText, every set notifies, even with the same or empty text.
        public string Text
        {
            get => text;
            set
            {
                text = value ?? "";
                TextChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler TextChanged;

        internal override string Describe() => "\"" + Text + "\"";
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public class CheckBox : Button
    {
        public CheckBox(Context context) : base(context)
        {
        }

        // Set in code it raises no Click; a tap toggles it, then raises Click.
        public bool Checked { get; set; }

        internal override void PerformClick()
        {
            Checked = !Checked;
            base.PerformClick();
        }

        internal override string Describe() => base.Describe() + (Checked ? " checked" : "");
    }

    public class ProgressBar : View
    {
        private int progress;
        private int max = 100;

        public ProgressBar(Context context) : base(context)
        {
        }

        public int Max
        {
            get => max;
            set
            {
                max = value;
                progress = Math.Min(progress, max);
            }
        }

        // Kept within 0..Max; a change of value is told, a set to the same value is not.
        public int Progress
        {
            get => progress;
            set
            {
                int kept = Math.Clamp(value, 0, max);
                if (kept != progress)
                {
                    progress = kept;
                    OnProgressChanged();
                }
            }
        }

        private protected virtual void OnProgressChanged()
        {
        }

        internal override string Describe() => progress + "/" + max;
    }

    public class SeekBar : ProgressBar
    {
        public SeekBar(Context context) : base(context)
        {
        }

        public event EventHandler ProgressChanged;

        private protected override void OnProgressChanged() => ProgressChanged?.Invoke(this, EventArgs.Empty);
    }
}
