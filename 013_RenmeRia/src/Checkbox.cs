/*
 * Wraps a bound DOM checkbox element: the checked state is read and written through script calls
 * by element Id, and after Bind each DOM "change" event is re-raised as OnCheckedChanged with this
 * control as sender.
 */
using System;
using MonoMac.WebKit;
using RenmeRia.HtmlControls;

namespace RenmeRia
{
    public class Checkbox : Control
    {
        #region Local Data

        private DomEventRedirect change;
        #endregion

        #region Constructors

        public Checkbox(DomElement bound) : base(bound)
        {
        }

        #endregion

        #region Public Events and Properties

        public event EventHandler OnCheckedChanged;

        public bool IsChecked
        {
            get
            {
                // Any nonzero value of the "checked" attribute counts as checked.
                return (bound.GetIntAttributeValueJSByID(Id, "checked") != 0);
            }
            set
            {
                bound.SetAttributeValueJSByID(Id, "checked", GetBoolString(value));
            }
        }

        #endregion

        #region Protected Methods

        protected override void Bind(DomDocument document)
        {
            change = new DomEventRedirect(HandleOnChange);
            bound.AddEventListener("change", change, false);
            // Returning false from oncontextmenu suppresses the browser's context menu on the
            // checkbox.
            this.bound.SetAttribute("oncontextmenu", "return false;");
        }

        #endregion

        #region Event Handlers

        private void HandleOnChange(object sender, EventArgs ea)
        {
            // With no subscribers the DOM event is simply dropped.
            if (this.OnCheckedChanged != null)
            {
                this.OnCheckedChanged(this, ea);
            }
        }

        #endregion
    }
}
