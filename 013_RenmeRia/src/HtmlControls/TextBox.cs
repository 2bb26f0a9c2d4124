/*
 * A text input control that exposes OnInput, OnChange and OnKeyUp events. Bind attaches three DOM
 * listeners, which forward through private handlers to those events. Bind also sets a default
 * maxlength of 250 and blocks the context menu. Reads and writes of StringValue go through
 * HtmlUtils by element Id, and writes are cut to MaxLength first. Each keyup either raises the
 * change path when Enter is pressed or trims an over-long value, and then raises OnKeyUp.
 */
using System;
using System.Threading;
using Localization;
using MonoMac.WebKit;

// ReSharper disable once CheckNamespace
namespace RenmeRia.HtmlControls
{
    public class TextBox : Control
    {

        #region events
        /// <summary>
        /// These three DOM listeners are created in the constructor and attached in Bind.
        /// </summary>
        private readonly DomEventRedirect _OnInput;
        private readonly DomEventRedirect _OnChange;
        private readonly DomEventRedirect _OnKeyUp;
        private EventHandler<ControlEventHandlerArgs> _OnInputEvent;
        private EventHandler<ControlEventHandlerArgs> _OnChangeEvent;
        private EventHandler<ControlEventHandlerArgs> _OnKeyUpEvent;

        public TextBox(DomElement bound)
            : base(bound)
        {
            _OnInput = new DomEventRedirect(OnInputEventHandler);
            _OnChange = new DomEventRedirect(OnChangeEventHandler);
            _OnKeyUp = new DomEventRedirect(OnKeyUpEventHandler);

        }

        /// <summary>
        /// All three events use the same lock-free pattern: the chain is built from a snapshot and
        /// swapped in with CompareExchange, retrying if another thread changed it meanwhile.
        /// </summary>
        public event EventHandler<ControlEventHandlerArgs> OnInput
        {
            add
            {
                EventHandler<ControlEventHandlerArgs> origEvent;
                EventHandler<ControlEventHandlerArgs> compared;
                do
                {
                    origEvent = _OnInputEvent;
                    compared = (EventHandler<ControlEventHandlerArgs>)Delegate.Combine(origEvent, value);
                } while (origEvent != Interlocked.CompareExchange(ref _OnInputEvent, compared, origEvent));
            }
            remove
            {
                EventHandler<ControlEventHandlerArgs> origEvent;
                EventHandler<ControlEventHandlerArgs> compared;
                do
                {
                    origEvent = _OnInputEvent;
                    compared = (EventHandler<ControlEventHandlerArgs>)Delegate.Remove(origEvent, value);
                } while (origEvent != Interlocked.CompareExchange(ref _OnInputEvent, compared, origEvent));
            }
        }

        public event EventHandler<ControlEventHandlerArgs> OnChange
        {
            add
            {
                EventHandler<ControlEventHandlerArgs> origEvent;
                EventHandler<ControlEventHandlerArgs> compared;
                do
                {
                    origEvent = _OnChangeEvent;
                    compared = (EventHandler<ControlEventHandlerArgs>)Delegate.Combine(origEvent, value);
                } while (origEvent != Interlocked.CompareExchange(ref _OnChangeEvent, compared, origEvent));
            }
            remove
            {
                EventHandler<ControlEventHandlerArgs> origEvent;
                EventHandler<ControlEventHandlerArgs> compared;
                do
                {
                    origEvent = _OnChangeEvent;
                    compared = (EventHandler<ControlEventHandlerArgs>)Delegate.Remove(origEvent, value);
                } while (origEvent != Interlocked.CompareExchange(ref _OnChangeEvent, compared, origEvent));
            }
        }

        public event EventHandler<ControlEventHandlerArgs> OnKeyUp
        {
            add
            {
                EventHandler<ControlEventHandlerArgs> origEvent;
                EventHandler<ControlEventHandlerArgs> compared;
                do
                {
                    origEvent = _OnKeyUpEvent;
                    compared = (EventHandler<ControlEventHandlerArgs>)Delegate.Combine(origEvent, value);
                } while (origEvent != Interlocked.CompareExchange(ref _OnKeyUpEvent, compared, origEvent));
            }
            remove
            {
                EventHandler<ControlEventHandlerArgs> origEvent;
                EventHandler<ControlEventHandlerArgs> compared;
                do
                {
                    origEvent = _OnKeyUpEvent;
                    compared = (EventHandler<ControlEventHandlerArgs>)Delegate.Remove(origEvent, value);
                } while (origEvent != Interlocked.CompareExchange(ref _OnKeyUpEvent, compared, origEvent));
            }
        }
        #endregion

        #region Interface

        /// <summary>
        /// Returns int.MinValue as a "no limit" marker when the attribute is missing, empty or not
        /// an integer. ValidateStringLength checks for this marker.
        /// </summary>
        public int MaxLength
        {
            get
            {
                //result == "" => int.MinValue
                //incorrect format => int.MinValue
                int result;
                try
                {
                    result = int.Parse(bound.GetAttribute("maxlength"));
                }
                catch
                {
                    result = int.MinValue;
                }
                return result;
            }
            set { bound.SetAttribute("maxlength", value.ToString()); }
        }

        public string StringValue
        {
            get
            {
                string result;
                try
                {
                    result = HtmlUtils.GetStringAttributeValueJSByID(bound, Id, "value");
                }
                catch (Exception ex)
                {
                    // The message is looked up through the Localization LString, and the original
                    // error is kept as InnerException.
                    throw new Exception(new LString("7d7abf55-01eb-4aa1-84f5-d787cbf704f9", "Bound element not found, property not found or value type is different").Translated, ex);
                }
                return result;
            }
            set
            {
                // Truncates before the write, so script cannot place a value longer than maxlength
                // into the field.
                string v = ValidateStringLength(value);
                HtmlUtils.SetStringAttributeValueJSByID(bound, Id, "value", v);
            }
        }

        /// <summary>
        /// Cuts the value to the current limit. With MaxLength 5, "abcdefg" becomes "abcde". When
        /// there is no limit, or the value is already short enough, it is returned unchanged. Each
        /// check reads the maxlength attribute again.
        /// </summary>
        private string ValidateStringLength(string value)
        {
            if (MaxLength != int.MinValue)
            {
                string result = value;
                // A null value would throw here whenever a limit is set.
                if (result.Length > MaxLength)
                    result = result.Substring(0, MaxLength);
                return result;
            }
            return value;
        }

        #endregion

        #region Binding

        private void OnInputEventHandler(object sender, EventArgs ea)
        {

            if (_OnInputEvent != null)
                _OnInputEvent(sender, new ControlEventHandlerArgs(this));
        }

        private void OnChangeEventHandler(object sender, EventArgs e)
        {
            if (_OnChangeEvent != null)
                _OnChangeEvent(sender, new ControlEventHandlerArgs(this));
        }

        /// <summary>
        /// Enter (key code 13, as reported by GetKeyUpValueJS) raises the OnChange path. Any other
        /// key re-checks the length and writes back only when trimming changed the text. OnKeyUp
        /// subscribers are raised in both cases, after that step.
        /// </summary>
        private void OnKeyUpEventHandler(object sender, EventArgs e)
        {
            if (HtmlUtils.GetKeyUpValueJS(bound) == 13) // keyup == enter
            {
                OnChangeEventHandler(sender, e);
            }
            else
            {
                //MAX Length
                string v = ValidateStringLength(StringValue);
                if (v != StringValue)
                    StringValue = v;
            }
            if (_OnKeyUpEvent != null)
                _OnKeyUpEvent(sender, new ControlEventHandlerArgs(this));
        }

        /// <summary>
        /// The 250-character default set here replaces any maxlength set before binding, so
        /// MaxLength must be set after Bind for a different limit to last.
        /// </summary>
        protected override void Bind(DomDocument document)
        {
            HtmlUtils.SetKeyUpValueJS(bound);
            bound.AddEventListener("input", _OnInput, true);
            bound.AddEventListener("change", _OnChange, true);
            bound.AddEventListener("keyup", _OnKeyUp, true);
            bound.SetAttribute("maxlength", "250");
            bound.SetAttribute("oncontextmenu", "return false;");
        }
        #endregion

    }
}
