/*
 * Wraps a bound slider-like element that exposes value, min and max through HtmlUtils script calls
 * that look the element up by its Id. Bind registers a DOM "change" listener, which routes through
 * OnChangeEventHandler to the lock-free OnChange event. RaiseValueChanged calls the same handler
 * directly, so code that changes Value can notify subscribers.
 */
using System;
using MonoMac.WebKit;

// ReSharper disable once CheckNamespace
namespace RenmeRia.HtmlControls
{
    public class ScrollBar : Control
    {

        #region events
        private EventHandler<ControlEventHandlerArgs> _OnChangeEvent;
        /// <summary>
        /// DOM-side listener created in the constructor and attached in Bind.
        /// </summary>
        private readonly DomEventRedirect _OnChange;

        public ScrollBar(DomElement bound)
            : base(bound)
        {

            _OnChange = new DomEventRedirect(OnChangeEventHandler);
        }

        /// <summary>
        /// Lock-free add and remove: the delegate chain is rebuilt from a snapshot and retried with
        /// CompareExchange if another thread changed it.
        /// </summary>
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
                } while (origEvent != System.Threading.Interlocked.CompareExchange(ref _OnChangeEvent, compared, origEvent));
            }
            remove
            {
                EventHandler<ControlEventHandlerArgs> origEvent;
                EventHandler<ControlEventHandlerArgs> compared;
                do
                {
                    origEvent = _OnChangeEvent;
                    compared = (EventHandler<ControlEventHandlerArgs>)Delegate.Remove(origEvent, value);
                } while (origEvent != System.Threading.Interlocked.CompareExchange(ref _OnChangeEvent, compared, origEvent));
            }
        }
        #endregion

        #region Binding

        protected override void Bind(DomDocument document)
        {
            bound.AddEventListener("change", _OnChange, true);
        }
        #endregion

        #region Interface
        /// <summary>
        /// Reading wraps any lookup failure in a new exception and keeps the original error as
        /// InnerException.
        /// </summary>
        public string Value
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
                    throw new Exception("Bound element not found", ex);
                }
                return result;
            }
            set
            {
                HtmlUtils.SetStringAttributeValueJSByID(bound, Id, "value", value);
            }
        }

        /// <summary>
        /// Reads "min" and passes 0 as the fallback value for HtmlUtils to return when it cannot
        /// get a number.
        /// </summary>
        public int Min
        {
            get
            {
                return HtmlUtils.TryGetIntAttributeValueJSByID(bound, Id, "min", 0);
            }
            set
            {
                HtmlUtils.SetStringAttributeValueJSByID(bound, Id, "min", value.ToString());
            }
        }

        /// <summary>
        /// Reads "max" and passes 100 as the fallback value.
        /// </summary>
        public int Max
        {
            get
            {
                return HtmlUtils.TryGetIntAttributeValueJSByID(bound, Id, "max", 100);
            }
            set
            {
                HtmlUtils.SetStringAttributeValueJSByID(bound, Id, "max", value.ToString());
            }
        }

        #endregion

        private void OnChangeEventHandler(object sender, EventArgs e)
        {
            if (_OnChangeEvent != null)
                _OnChangeEvent(sender, new ControlEventHandlerArgs(this));
        }

        /// <summary>
        /// Setting Value from script does not raise a DOM change event, so this call is the way to
        /// notify OnChange subscribers after such a change.
        /// </summary>
        public void RaiseValueChanged()
        {
            OnChangeEventHandler(this, EventArgs.Empty);
        }
    }
}
