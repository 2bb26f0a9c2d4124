/*
 * A slider pairs an HTML scrollbar with an editable text box and up/down buttons. The text shows
 * the slider position either times a multiplier or looked up in a table of values, followed by an
 * optional units suffix. Bind grabs the child controls and then HandlePostBind writes the first
 * text and wires the handlers, so nothing else may run before Bind. Dragging, stepping or setting
 * Value goes through HandleScrollbarOnChange, and typing goes through
 * HandleScrollbarValueOnChange. Both end in RaiseOnChangeEvent, which resizes the filled
 * background bar and raises OnChange. The multiplier and the table exclude each other, because
 * setting one resets the other.
 */
using System;
using MonoMac.WebKit;
using RenmeRia.HtmlControls;

namespace RenmeRia.Controllers.index
{
    public class ScrollComponent : CustomPanel
    {
        /// <summary>
        /// Pixel width of the background bar when the slider is at MaxValue;
        /// UpdateScrollbarBackground scales it by the relative position.
        /// </summary>
        private const float scrollBarWidth = 260;

        #region "Designer-defined HTML controls"

        private HtmlControls.ScrollBar scrollbar;
        private HtmlControls.TextBox scrollbarValue;
        private HtmlControls.Button sliderUp;
        private HtmlControls.Button sliderDown;
        /// <summary>
        /// Panel whose width shows the filled part of the track, sized only by
        /// UpdateScrollbarBackground.
        /// </summary>
        private ScrollBgPanel scrollBarBg;

        #endregion

        public ScrollComponent( DomElement bound ) : base(bound)
        {
        }

        /// <summary>
        /// Factor from slider position to displayed number, where 1 shows the raw position; it is
        /// ignored while _ValueTable has entries.
        /// </summary>
        private int _ValueMultiplier = 1;
        /// <summary>
        /// Maps a slider position, used as index, to the number shown; while it is empty the
        /// multiplier is used instead.
        /// </summary>
        private int[] _ValueTable = new int[0];
        /// <summary>
        /// Set while HandleScrollbarValueOnChange runs, so that a call arriving during that time
        /// returns at once.
        /// </summary>
        private bool _SkipUpdate = false;

        public event EventHandler<ControlEventHandlerArgs> OnChange;

        /// <summary>
        /// The change handlers append this suffix to the value text; if reading the attribute
        /// throws, the suffix is empty.
        /// </summary>
        public string Units
        {
            get
            {
                try
                {
                    return bound.GetAttribute("units");
                }
                catch (Exception)
                {
                    return String.Empty;
                }
                
            }
        }

        public ScrollBar ScrollBar
        {
            get { return scrollbar; }
        }

        public HtmlControls.TextBox TextBox
        {
            get { return scrollbarValue; }
        }

        /// <summary>
        /// The getter parses the scrollbar's string value, so it throws when that value is null or
        /// not a number.
        /// </summary>
        public int Value
        {
            get { return int.Parse(scrollbar.Value); }
            set
            {
                scrollbar.Value = value.ToString();
                // The setter calls the handler directly, so the text refreshes and OnChange fires
                // without the scrollbar raising its own event.
                HandleScrollbarOnChange(this, new ControlEventHandlerArgs(scrollbar));
            }
        }

        public int MinValue
        {
            get { return scrollbar.Min; }
            set { scrollbar.Min = value; }
        }

        public int MaxValue
        {
            get { return scrollbar.Max; }
            set { scrollbar.Max = value; }
        }

        public int ValueMultiplier
        {
            set
            {
                // A null scrollbar value means it is not loaded yet, and the multiplier is then
                // left unchanged.
                if (scrollbar.Value == null)
                {
                    Utilities.SystemOutput.WriteLine("Setting value for scrollbar when it is not loaded");
                    return;
                }
                _ValueMultiplier = value;
                // Example: position 3 with multiplier 50 shows 150; the table is emptied
                // afterwards so that the multiplier takes effect.
                scrollbarValue.StringValue = String.Format("{0}", int.Parse(scrollbar.Value)*_ValueMultiplier);
                _ValueTable = new int[0];
            }
        }

        public int[] ValueTable
        {
            get { return _ValueTable; }
            set
            {
                // The range becomes 0..Length-1 so each position indexes the table; a table of 5
                // entries gives 0..4, and the multiplier goes back to 1.
                _ValueTable = value;
                MinValue = 0;
                MaxValue = value.Length - 1;
                try
                {
                    scrollbarValue.StringValue = _ValueTable[int.Parse(scrollbar.Value)].ToString();
                }
                catch
                {
                    // The lookup threw because the current position is outside the new table or
                    // not a number, so the slider moves to the last index instead.
                    scrollbar.Value = (_ValueTable.Length - 1).ToString();
                    if (scrollbar.Value != null)
                    {
                        scrollbarValue.StringValue = _ValueTable[int.Parse(scrollbar.Value)].ToString();
                    }
                }
                _ValueMultiplier = 1;
            }
        }

        protected override void HandlePostBind(DomDocument document)
        {
            // Table mode shows the entry at the current position, and otherwise the position times
            // the multiplier; this first text is written before the handlers below are attached.
            if (_ValueTable.Length > 0)
            {
                scrollbarValue.StringValue = String.Format("{0}{1}", _ValueTable[int.Parse(scrollbar.Value)], this.Units);
            }
            else
            {
                scrollbarValue.StringValue = String.Format("{0}{1}", int.Parse(scrollbar.Value) * _ValueMultiplier, this.Units);
            }
            
            scrollbar.OnChange += HandleScrollbarOnChange;
            scrollbarValue.OnChange += HandleScrollbarValueOnChange;
            scrollbarValue.OnInput += HandleScrollbarValueOnInput;
            sliderUp.Click += HandleSliderUpClick;
            sliderDown.Click += HandleSliderDownClick;
        }

        /// <summary>
        /// Keeps the text box to at most four characters, so typing 12345 leaves 1234.
        /// </summary>
        private void HandleScrollbarValueOnInput(object sender, ControlEventHandlerArgs e)
        {
            if (e.Ctl as TextBox == null)
            {
                return;
            }
            var tb = e.Ctl as TextBox;
            if (tb.StringValue.Length > 4)
            {
                tb.StringValue = tb.StringValue.Substring(0, 4);
            }

        }

        /// <summary>
        /// Steps down by one and clamps at Min, then goes through the scrollbar's own value-changed
        /// event instead of calling a handler here.
        /// </summary>
        private void HandleSliderDownClick(object sender, ControlEventHandlerArgs e)
        {
            // get the value
            int currentValue = int.Parse(scrollbar.Value);
            // decrement
            currentValue--;
            if (currentValue < scrollbar.Min)
            {
                currentValue = scrollbar.Min;
            }
            // set the srollbar value
            scrollbar.Value = currentValue.ToString();
            // raise the event up the scrollbar so that everything responds normally
            scrollbar.RaiseValueChanged();
        }

        /// <summary>
        /// Steps up by one and clamps at Max, then raises the scrollbar's value-changed event in
        /// the same way as the down button.
        /// </summary>
        private void HandleSliderUpClick(object sender, ControlEventHandlerArgs e)
        {
            // get the value
            int currentValue = int.Parse(scrollbar.Value);
            // increment
            currentValue++;
            if (currentValue > scrollbar.Max)
            {
                currentValue = scrollbar.Max;
            }
            // set the srollbar value
            scrollbar.Value = currentValue.ToString();
            // raise the event up the scrollbar so that everything responds normally
            scrollbar.RaiseValueChanged();
        }

        /// <summary>
        /// Redraws the background from the current Value before subscribers are told, so the bar
        /// already matches when they run.
        /// </summary>
        private void RaiseOnChangeEvent(object sender, ControlEventHandlerArgs e)
        {
            UpdateScrollbarBackground(MinValue, MaxValue, Value);
            if ( OnChange != null )
            {
                OnChange(sender, e);
            }
        }

        /// <summary>
        /// adjust scrollbar width based on passed in values
        /// </summary>
        /// <param name="minValue"></param>
        /// <param name="maxValue"></param>
        /// <param name="val"></param>
        private void UpdateScrollbarBackground(int minValue, int maxValue, int val)
        {
            // Example: with range 0..10, value 5 gives 0.5 of 260, which is a width of 130, and
            // value 3 gives 78.
            double difference = maxValue - minValue;
            float scrollbarPercent = (val - minValue) / (float)difference;
            float dimension = scrollBarWidth * scrollbarPercent;
            dimension = (float) Math.Round(dimension, 0);
            scrollBarBg.Width = (int) dimension;
        }


        private void HandleScrollbarValueOnChange(object sender, ControlEventHandlerArgs e)
        {
            if ( _SkipUpdate )
            {
                return;
            }

            _SkipUpdate = true;

            // first, guard against bad entry
            int textValue = 0;

            // Starts from the number currently shown for the slider, so text that fails to parse,
            // such as 50% with a units suffix, leaves the slider where it was.
            if (_ValueTable.Length > 0)
            {
                textValue = _ValueTable[int.Parse(scrollbar.Value)];
            }
            else
            {
                textValue = int.Parse(scrollbar.Value) * _ValueMultiplier;
            }
            try
            {
                textValue = int.Parse(((TextBox)e.Ctl).StringValue);
            }
            catch
            {
                // do nothing
            }


            // Table mode clamps to the first and last entries and then swaps the number for the
            // index of the nearest entry, so from here on textValue is a slider position.
            if (_ValueTable.Length > 0)
            {
                // limit entry bounds to values in range
                if (textValue < _ValueTable[0])
                {
                    textValue = _ValueTable[0];
                }
                else if (textValue > _ValueTable[_ValueTable.Length - 1])
                {
                    textValue = _ValueTable[_ValueTable.Length - 1];
                }
                // Table values are not linear, so we have to snap to closest value
                textValue = findClosestValue(textValue, _ValueTable);
                // by setting the textbox stringValue we reformat not-linear text to show value properly.
                ((TextBox)e.Ctl).StringValue = String.Format("{0}{1}", _ValueTable[textValue], this.Units);
            }
            else
            {
                // Integer division truncates. Example: with multiplier 100, a typed 250 becomes
                // slider position 2 and is redisplayed as 200.
                textValue = textValue/_ValueMultiplier;
                // limit entry bounds to values in range
                if (textValue < MinValue)
                {
                    textValue = MinValue;
                }
                else if (textValue > MaxValue)
                {
                    textValue = MaxValue;
                }
                // set entry box value independent of slider - slider is a multiplier:1 of value input
                ((TextBox)e.Ctl).StringValue = String.Format("{0}{1}", (textValue*_ValueMultiplier), this.Units);
            }

            // now we set the slider value
            scrollbar.Value = textValue.ToString();

            // finally, update the gui to and send new value
            UpdateScrollbarBackground(MinValue, MaxValue, textValue);
            // The background was already drawn from textValue above; this redraws it from Value
            // and then notifies subscribers.
            RaiseOnChangeEvent(sender, e);

            _SkipUpdate = false;
        }

        /// <summary>
        /// Returns the number of times a strictly closer entry was found, minus one, which equals
        /// the nearest entry's index for an ascending table. Example: table {10, 20, 50} and value
        /// 22 give differences 12, 2 and 28, so the index goes to 0, then 1, and 1 is returned. On
        /// a tie the earlier entry wins, so 15 between 10 and 20 returns 0.
        /// </summary>
        private int findClosestValue(int val, int[] names)
        {
            int nCurrentIndex = -1;
            int smallestDiff = int.MaxValue;
            foreach (int name in names)
            {
                // assuming names is sorted from small to large, the difference shrinks until the closest value is passed.
                if (Math.Abs(name - val) < smallestDiff)
                {
                    nCurrentIndex++;
                    smallestDiff = Math.Abs(name - val);
                }
            }

            return nCurrentIndex;
        }


        /// <summary>
        /// Runs for slider moves and for the Value setter: it rebuilds the text from the position
        /// and then notifies subscribers.
        /// </summary>
        private void HandleScrollbarOnChange(object sender, ControlEventHandlerArgs e)
        {
            if (scrollbar.Value == null)
            {
                return;
            }

            if (_ValueTable.Length > 0)
            {
                scrollbarValue.StringValue = String.Format("{0}{1}", _ValueTable[int.Parse(scrollbar.Value)], Units);
            }
            else
            {
                scrollbarValue.StringValue = String.Format("{0}{1}", int.Parse(scrollbar.Value) * _ValueMultiplier, Units);
            }

            RaiseOnChangeEvent(sender, e);
        }

        #region "Bind and grab fields"

        /// <summary>
        /// Grabs the required child controls by type and id inside the bound element, then calls
        /// HandlePostBind, which reads them and subscribes to them and so must come last.
        /// </summary>
        protected override void Bind(DomDocument document)
        {
            base.Bind(document);
            scrollBarBg = this.AddRequiredField<ScrollBgPanel>(document, bound, "ScrollBgPanel", "scrollBarBg");
            scrollbar = this.AddRequiredField<ScrollBar>(document, bound, "ScrollBar", "scrollbar");
            scrollbarValue = this.AddRequiredField<TextBox>(document, bound, "TextBox", "scrollbarValue");
            sliderUp = this.AddRequiredField<Button>(document, bound, "Button", "sliderUp");
            sliderDown = this.AddRequiredField<Button>(document, bound, "Button", "sliderDown");
            HandlePostBind(document);
        }

        #endregion
    }
}
