/*
 * Wraps an HTML select element as a control whose OnChange event fires both when the user picks an
 * option and when Value is set from code. Bind attaches a DOM "change" listener through the
 * redirect created in the constructor. Both paths end in OnChangeEventHandler, which passes this
 * control to subscribers in ControlEventHandlerArgs. Value reads and writes the element's
 * selectedIndex, found by Id, through script.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime;

using MonoMac;
using MonoMac.Foundation;
using MonoMac.WebKit;
using MonoMac.ObjCRuntime;

using IxreRia.BLManager;
using IxreRia.BLManager.Entities;

using Utilities;

namespace RenmeRia.HtmlControls
{
    public class DropDownButton : Control
    {
        /// <summary>
        /// Created once in the constructor, so Bind registers this same redirect object with the
        /// DOM.
        /// </summary>
        DomEventRedirect _OnChange;

        EventHandler<ControlEventHandlerArgs> _OnChangeEvent;

        public DropDownButton(DomElement bound)
            : base(bound)
        {
            _OnChange = new DomEventRedirect(OnChangeEventHandler);
        }

        /// <summary>
        /// Lock-free add and remove that retry on contention, so concurrent subscriptions are not
        /// lost.
        /// </summary>
        public event EventHandler<ControlEventHandlerArgs> OnChange
        {
            add
            {
                EventHandler<ControlEventHandlerArgs> cb, n;
                do
                {
                    cb = _OnChangeEvent;
                    n = (EventHandler<ControlEventHandlerArgs>)Delegate.Combine(cb, value);
                }
                while (Interlocked.CompareExchange(ref _OnChangeEvent, n, cb) != cb);
            }
            remove
            {
                EventHandler<ControlEventHandlerArgs> cb, n;
                do
                {
                    cb = _OnChangeEvent;
                    n = (EventHandler<ControlEventHandlerArgs>)Delegate.Remove(cb, value);
                }
                while (Interlocked.CompareExchange(ref _OnChangeEvent, n, cb) != cb);
            }
        }

        /// <summary>
        /// The setter raises OnChange itself, because setting selectedIndex from script does not
        /// raise the DOM change event. As a result, handlers also fire on programmatic changes.
        /// </summary>
        public int Value
        {
            get { return HtmlUtils.GetIntAttributeValueJSByID(bound, Id, "selectedIndex"); }
            set
            {
                HtmlUtils.SetAttributeValueJSByID(bound, Id, "selectedIndex", value.ToString());
                OnChangeEventHandler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The listener is registered with capture set to true, and then the base HandlePostBind
        /// step runs.
        /// </summary>
        protected override void Bind(DomDocument document)
        {
            bound.AddEventListener("change", _OnChange, true);
            HandlePostBind(document);
        }

        /// <summary>
        /// Subscribers get the original sender, either the DOM redirect or this control from the
        /// Value setter, while the args always carry this control.
        /// </summary>
        void OnChangeEventHandler(object sender, EventArgs e)
        {
            if (_OnChangeEvent != null)
                _OnChangeEvent(sender, new ControlEventHandlerArgs(this));
        }
    }
}
