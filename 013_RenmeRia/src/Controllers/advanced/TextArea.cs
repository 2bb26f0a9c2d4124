/*
 * Wraps an element whose text content is replaced from the main thread.
 */
using System;
using Utilities;
using RenmeRia.HtmlControls;
using MonoMac.WebKit;
using MonoMac.Foundation;

namespace RenmeRia.Controllers.advanced
{
    public class TextArea : Control
    {
        #region Constructor

        public TextArea(DomElement bound) : base (bound)
        {
        }

        #endregion

        #region Methods

        protected override void Bind(DomDocument document)
        {
            base.Bind(document);
            HandlePostBind(document);
        }

        public void SetValue(string val)
        {
			// Posted to the main thread because it touches the DOM, so the caller returns before
			// the text changes.
			Bound.BeginInvokeOnMainThread(delegate
            {
                try
                {
                    // Only a leading text node is updated; an empty element, or one that starts
                    // with another kind of node, is left unchanged. Failures are logged rather
                    // than rethrown.
                    if (Bound.FirstChild is DomText)
					{
                        var textNode = Bound.FirstChild as DomText;
                        SystemOutput.WriteLine("val:" + val);
                        textNode.TextContent = val;
                    }
                }
                catch (Exception)
                {
                    SystemOutput.WriteLine("Error setting TextArea text");
                }
            }
            );    
        }
        #endregion
    }
}
