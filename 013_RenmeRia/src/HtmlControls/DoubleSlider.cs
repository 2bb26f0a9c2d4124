/*
 * Drives a noUiSlider widget through jQuery scripts evaluated on the bound element, finding it by
 * its element id. Getters read index 0 or 1 of the widget's value array, and setters move knob 0
 * or 1.
 */
using System;
using MonoMac.WebKit;
using MonoMac.Foundation;

namespace RenmeRia.HtmlControls
{
    public class DoubleSlider : Control
    {
        public event EventHandler<ControlEventHandlerArgs> OnChange;

        public DoubleSlider(DomElement bound)
            : base(bound)
        {
        }

        public int LowerValue
        {
            get
            {
                string val = String.Format("$('#{0}').noUiSlider('value')[0];", Id);
                // The cast throws InvalidCastException if the script returns anything other than
                // an NSNumber.
                NSNumber num = (NSNumber)bound.EvaluateWebScript(val);
                return num.Int32Value;
            }
            set
            {
                // Doubled braces give literal braces, so for Id "s" and value 4 the script is
                // $('#s').noUiSlider('move', {knob: 0, to: 4});
                string val = String.Format("$('#{0}').noUiSlider('move', {{knob: {1}, to: {2}}});", Id, 0, value);
                bound.EvaluateWebScript(val);
            }
        }

        public int HigherValue
        {
            get
            {
                string val = String.Format("$('#{0}').noUiSlider('value')[1];", Id);
                NSNumber num = (NSNumber)bound.EvaluateWebScript(val);
                return num.Int32Value;
            }
            set
            {
                string val = String.Format("$('#{0}').noUiSlider('move', {{knob: {1}, to: {2}}});", Id, 1, value);
                bound.EvaluateWebScript(val);
            }
        }

        protected override void Bind(DomDocument document)
        {
            base.Bind(document);
            HandlePostBind(document);
        }
    }
}
