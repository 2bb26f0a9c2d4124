namespace RenmeRia.Controllers.index
{
	using System;

	using RenmeRia.HtmlControls;

	using MonoMac.WebKit;

    /// <summary>
    /// The vertical scrollbar controller
    /// </summary>
    public class VScrollComponent : Control
    {
        // The scroll bar visual element
        ScrollBar _ScrollBar;

        // The scroll bar background panel
        ScrollBgPanel _ScrollBarBg;

        // the width of the scrollbar
        const float _ScrollbarWidth = 146;        
        
        /// <summary>
        /// Initializes a new instance of the <see cref="VScrollComponent"/> class.
        /// </summary>
        /// <param name="bound">
        /// A reference to the dom element to which the actions should be bound.
        /// </param>
        public VScrollComponent(DomElement bound)
            : base(bound)
        {
        }

        /// <summary>
        /// Raised when the scroll component's value has changed.
        /// </summary>
        public event EventHandler<ControlEventHandlerArgs> OnChange;

        /// <summary>
        /// Called when the control is bound to the DOM.
        /// </summary>
        /// <param name="document">
        /// A reference to the DOM document to with the control is bound.
        /// </param>
        protected override void Bind(DomDocument document)
        {
            base.Bind(document);

			// The page must contain ids "scroll" and "scrollBarBg" inside the bound element.
			_ScrollBar = AddRequiredField<ScrollBar>(document, bound, "ScrollBar", "scroll");
            _ScrollBarBg = AddRequiredField<ScrollBgPanel>(document, bound, "ScrollBgPanel", "scrollBarBg");

            HandlePostBind(document);
        }

        /// <summary>
        /// Called after the control's fields have been bound.
        /// </summary>
        /// <param name="document">
        /// A reference to the DOM document to with the control is bound.
        /// </param>
        protected override void HandlePostBind(DomDocument document)
        {
            _ScrollBar.OnChange += HandleOnScrollBarChange;
        }

        /// <summary>
        /// Handles the scroll bar change.
        /// This function handles and forwards user action on the UI.
        /// </summary>
        /// <param name="sender">
        /// Sender object
        /// </param>
        /// <param name="e">
        /// Event parameter
        /// </param>
        void HandleOnScrollBarChange(object sender, ControlEventHandlerArgs e)
        {
            // The background is resized before listeners run, so they see a consistent display.
            UpdateScrollbarBackground(this.MinValue, this.MaxValue, IntValue);
            RaiseOnChange(e);
        }

        /// <summary>
        /// Invokes the On Change event.
        /// </summary>
        /// <param name="e">
        /// Holds event data.
        /// </param>
        void RaiseOnChange(ControlEventHandlerArgs e)
        {
            if (OnChange != null)
            {
                OnChange(this, e);
            }
        }

        /// <summary>
        /// Updates the progress bar according to the min, max, and current DPI values.
        /// </summary>
        /// <param name="minValue">
        /// The minimum scrollbar value.
        /// </param>
        /// <param name="maxValue">
        /// The maximum scrollbar value.
        /// </param>
        /// <param name="value">
        /// The scrollbar value from which to base the background on.
        /// </param>
        private void UpdateScrollbarBackground(int minValue, int maxValue, int value)
        {
            // Equal min and max make the range zero and the ratio infinite or NaN.
            int scrollbarRange = maxValue - minValue;
            // Value is offset by min before dividing by the range, so the ratio runs from 0 at min
            // to 1 at max.
            float scrollbarValue = (float)(value - minValue) / scrollbarRange;
            float newWidth = _ScrollbarWidth * scrollbarValue;
            // The background covers the unfilled part, so it shrinks as the value grows: 146 at 0,
            // 0 at full range.
            int scrollBackgroundWidth = (int)Math.Round(_ScrollbarWidth - newWidth, 0);
            _ScrollBarBg.Width = scrollBackgroundWidth;
        }

        /// <summary>
        /// Gets / sets the minimum value
        /// </summary>
        public int MinValue 
        {
            get 
            {
                return this._ScrollBar.Min;
            }

            set 
            {
                this._ScrollBar.Min = value;                
            }
        }

        /// <summary>
        /// Gets / sets the maximum value
        /// </summary>
        public int MaxValue 
        {
            get 
            {
                return this._ScrollBar.Max;
            }

            set 
            {
                this._ScrollBar.Max = value;                
            }
        }

        /// <summary>
        /// Gets / sets the current value
        /// </summary>
        public string Value 
        {
            get 
            {
                return this._ScrollBar.Value;
            }

            set 
            {
                // The value is a string; a non-numeric value throws in int.Parse after the
                // scrollbar already holds it.
                this._ScrollBar.Value = value;
                this.UpdateScrollbarBackground(this.MinValue, this.MaxValue, int.Parse(value));
            }
        }

        /// <summary>
        /// return current value as an int
        /// </summary>
        public int IntValue 
        {
            get
            {
                return int.Parse(this.Value);
            }
        }
    }
}
