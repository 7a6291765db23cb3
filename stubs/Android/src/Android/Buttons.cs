// Stand-in for Mono.Android's buttons and choice widgets (buttons, check boxes, switches, radio
// groups, the rating bar): each holds its state and tells its listeners when the state changes.
using System;
using Android.Content;

namespace Android.Widget
{
    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public class CompoundButton : Button
    {
        private bool @checked;

        public CompoundButton(Context context) : base(context)
        {
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public bool Checked
        {
            get => @checked;
            set
            {
                if (@checked == value) return;
                @checked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context)
        {
        }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context)
        {
        }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context)
        {
        }
    }

    public class CheckedTextView : TextView
    {
        public CheckedTextView(Context context) : base(context)
        {
        }
    }

    /// <summary>Radio buttons of which one (by id) is checked.</summary>
    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context) : base(context)
        {
        }

        public int CheckedRadioButtonId { get; private set; } = -1;

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        /// <summary>
        /// Only records the id in this stub. Android's RadioGroup also checks the child button with
        /// that id and unchecks the previous one.
        /// </summary>
        public void Check(int id)
        {
            if (CheckedRadioButtonId == id) return;
            CheckedRadioButtonId = id;
            CheckedChange?.Invoke(this, new CheckedChangeEventArgs(id));
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(int checkedId)
            {
                CheckedId = checkedId;
            }

            public int CheckedId { get; }
        }
    }

    public class RatingBar : Android.Views.View
    {
        private float rating;

        public RatingBar(Context context) : base(context)
        {
        }

        public event EventHandler<RatingBarChangeEventArgs> RatingBarChange;

        public float Rating
        {
            get => rating;
            set
            {
                if (rating == value) return;
                rating = value;
                RatingBarChange?.Invoke(this, new RatingBarChangeEventArgs(value));
            }
        }

        public class RatingBarChangeEventArgs : EventArgs
        {
            public RatingBarChangeEventArgs(float rating)
            {
                Rating = rating;
            }

            public float Rating { get; }
        }
    }
}
