/*
 * Wraps a bound DOM element that holds a text area and two message panels, so callers can set the
 * text, show or hide either message and learn about focus and mouse activity. Bind fills the three
 * child fields and then calls HandlePostBind, which registers capture-phase DOM listeners on the
 * bound element. Each listener raises a matching .NET event with this panel as sender. SetValue
 * and the two visibility setters use the child fields, so they can only run after Bind.
 */
using System;
using MonoMac.WebKit;
using RenmeRia.HtmlControls;

namespace RenmeRia.Controllers.advanced
{
    public class TextAreaPanel : Control
    {
        #region Fields

        /// <summary>
        /// Each DOM listener object is kept in a field, so the panel holds a reference to every
        /// redirect it passes to AddEventListener.
        /// </summary>
        private DomEventRedirect focus;
        private DomEventRedirect blur;
        private DomEventRedirect click;
        private DomEventRedirect onmouseover;
        private DomEventRedirect onmouseout;
        private TextArea textArea;
        private CustomPanel clickHereRecordingMsg;
        private CustomPanel startTypingMsg;

        #endregion Fields

        public TextAreaPanel(DomElement bound)
            : base(bound)
        {
        }

        #region Events

        /// <summary>
        /// All five events carry EventArgs.Empty, so the DOM event details never reach subscribers.
        /// </summary>
        public event EventHandler FocusIn;

        public event EventHandler FocusOut;

        public event EventHandler MouseUp;

        public event EventHandler MouseOut;

        public event EventHandler MouseOver;

        #endregion Events

        protected override void HandlePostBind(DomDocument document)
        {
            RegisterEvents();
        }

        public void SetValue(string actionsString)
        {
            textArea.SetValue(actionsString);
        }

        public void SetClickHereRecordingMsgVisible(bool visible)
        {
            clickHereRecordingMsg.IsVisible = visible;
        }

        public void SetStartTypingMsgVisible(bool visible)
        {
            startTypingMsg.IsVisible = visible;
        }

        /// <summary>
        /// It uses focusin and focusout rather than focus and blur because those two bubble, so
        /// focus moving into any descendant, such as the text area, reaches the listener on bound.
        /// The final true registers each listener in the capture phase.
        /// </summary>
        private void RegisterEvents()
        {
            click = new DomEventRedirect(HandleMouseUp);
            onmouseover = new DomEventRedirect(HandleMouseOver);
            onmouseout = new DomEventRedirect(HandleMouseOut);
            focus = new DomEventRedirect(HandleFocusIn);
            blur = new DomEventRedirect(HandleFocusOut);

            bound.AddEventListener("focusin", focus, true);
            bound.AddEventListener("focusout", blur, true);
            // The MouseUp event is fed by the DOM mouseup event through the field named click; no
            // DOM click listener is registered.
            bound.AddEventListener("mouseup", click, true);
            bound.AddEventListener("mouseover", onmouseover, true);
            bound.AddEventListener("mouseout", onmouseout, true);
        }

        public void HandleFocusIn(object sender, EventArgs e)
        {
            if (FocusIn != null)
            {
                FocusIn(this, System.EventArgs.Empty);
            }
        }

        public void HandleFocusOut(object sender, EventArgs e)
        {
            if (FocusOut != null)
            {
                FocusOut(this, System.EventArgs.Empty);
            }
        }

        public void HandleMouseUp(object sender, EventArgs e)
        {
            if (MouseUp != null)
            {
                MouseUp(this, System.EventArgs.Empty);
            }
        }

        public void HandleMouseOut(object sender, EventArgs e)
        {
            if (MouseOut != null)
            {
                MouseOut(this, System.EventArgs.Empty);
            }
        }

        public void HandleMouseOver(object sender, EventArgs e)
        {
            if (MouseOver != null)
            {
                MouseOver(this, System.EventArgs.Empty);
            }
        }

        protected override void Bind(DomDocument document)
        {
            base.Bind(document);
            // Children are resolved after base.Bind and before HandlePostBind. SetValue and the
            // visibility setters dereference these fields, so calling them before Bind throws a
            // NullReferenceException.
            textArea = ControlExtensions.AddRequiredField<TextArea>(this, document, bound, "TextArea", "textArea");
            clickHereRecordingMsg = ControlExtensions.AddRequiredField<CustomPanel>(this, document, bound, "CustomPanel", "clickHereRecordingMsg");
            startTypingMsg = ControlExtensions.AddRequiredField<CustomPanel>(this, document, bound, "CustomPanel", "startTypingMsg");
            HandlePostBind(document);
        }
    }
}
