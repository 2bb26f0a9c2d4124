/*
 * Wraps a panel holding two labels, a two-knob slider and two hidden inputs, and raises one change
 * event carrying both knob values. Bind looks up the five children under the bound element, then
 * HandlePostBind subscribes to the hidden inputs and sets the knobs to 1 and 10. Setting
 * LowerValue or HigherValue moves a knob, copies the slider's reported position into the matching
 * hidden input and raises OnChange directly. A change event from either hidden input raises it
 * too, and the event always reports the hidden inputs.
 */
using System;
using MonoMac.WebKit;
using MonoMac.Foundation;
using RenmeRia.HtmlControls;

namespace RenmeRia.Controllers.index
{
    public class DoubleSliderValues : CustomPanel
    {
        private Label lblSlowest;
        private Label lblFastest;
        private DoubleSlider speed;
        private HiddenInput slider1Pos;
        private HiddenInput slider2Pos;
        
        /// <summary>
        /// Lower and Higher are fixed when the event is raised; HigherChanged is true when the
        /// upper knob or slider2Pos triggered it.
        /// </summary>
        public class DoubleSliderValuesEventArgs : EventArgs
        {
            private int _Lower;
            private int _Higher;
            private bool _HigherChanged;
            public DoubleSliderValuesEventArgs(int lower, int higher, bool higherChanged)
            {
                _Lower = lower;
                _Higher = higher;
                _HigherChanged = higherChanged;
            }
            public int Lower { get { return _Lower; } }
            public int Higher { get { return _Higher; } }
            public bool HigherChanged { get { return _HigherChanged; } }
        }

        public event EventHandler<DoubleSliderValuesEventArgs> OnChange;

        public DoubleSliderValues(DomElement bound)
            : base(bound)
        {
        }

        protected override void Bind(DomDocument document)
        {
            base.Bind(document);
            lblSlowest = AddRequiredField<Label>(document, bound, "Label", "lblSlowest");
            lblFastest = AddRequiredField<Label>(document, bound, "Label", "lblFastest");
            speed = AddRequiredField<DoubleSlider>(document, bound, "DoubleSlider", "speed");
            slider1Pos = AddRequiredField<HiddenInput>(document, bound, "HiddenInput", "slider1Pos");
            slider2Pos = AddRequiredField<HiddenInput>(document, bound, "HiddenInput", "slider2Pos");
            // Runs last because it subscribes to slider1Pos and slider2Pos, which stay null until
            // the lookups above have run.
            HandlePostBind(document);
        }

        /// <summary>
        /// Reads come from the slider itself, while OnChange reports the hidden inputs, which the
        /// setters keep in step with the knobs.
        /// </summary>
        public int LowerValue
        {
            get { return speed.LowerValue; }
            set
            {
                speed.LowerValue = value;
                // Reads the position back from the slider instead of storing value, so the hidden
                // input holds what the slider reports after the move.
                slider1Pos.Value = speed.LowerValue;
                // Must follow the write to slider1Pos, because the handler reports the hidden
                // inputs rather than the slider.
                HandleLowValueOnChange(this, EventArgs.Empty);  // we have to manually call onChange
            }
        }

        public int HigherValue
        {
            get { return speed.HigherValue; }
            set
            {
                speed.HigherValue = value;
                slider2Pos.Value = speed.HigherValue;
                HandleHighValueOnChange(this, EventArgs.Empty);  // we have to manually call onChange
            }
        }

        protected override void HandlePostBind(DomDocument document)
        {
            slider1Pos.OnChange += new EventHandler(HandleLowValueOnChange);
            slider2Pos.OnChange += new EventHandler(HandleHighValueOnChange);

            // Both defaults go through their setters, so OnChange fires twice if subscribed: first
            // with HigherChanged false while slider2Pos still holds its earlier value, then with
            // true and 1 and 10.
            LowerValue = 1;
            HigherValue = 10;
        }

        private void HandleHighValueOnChange(object sender, EventArgs e)
        {
            if (OnChange != null)
            {
                OnChange(this, new DoubleSliderValuesEventArgs(slider1Pos.Value, slider2Pos.Value,true));
            }
        }

        private void HandleLowValueOnChange(object sender, EventArgs e)
        {
            if (OnChange != null)
            {
                OnChange(this, new DoubleSliderValuesEventArgs(slider1Pos.Value, slider2Pos.Value,false));
            }
        }
    }
}
