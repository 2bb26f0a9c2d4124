/*
 * Exposes the default, reset and close buttons of the mapping editor as read-only properties. Bind
 * looks the three buttons up among the bound element's children before HandlePostBind runs, so the
 * properties return null until binding has happened.
 */
using MonoMac.WebKit;
using MonoMac.Foundation;
using MonoMac.ObjCRuntime;
using RenmeRia.HtmlControls;
using Utilities;

namespace RenmeRia.Controllers.index
{
	public class MappingsButtons : Control
	{
		private Button buttonEditorDefault;	
		private Button buttonEditorReset;
		private Button buttonEditorClose;

		public MappingsButtons (DomElement bound) : base (bound)
		{

		}
   
        public Button ButtonReset
        {
            get
            {
                return buttonEditorReset;
            }
        }

        public Button ButtonDefault
        {
            get
            {
                return buttonEditorDefault;
            }
        }

		public Button ButtonClose
		{
			get
			{
				return buttonEditorClose;
			}
		}

		protected override void Bind (DomDocument document)
		{
			base.Bind (document);

			buttonEditorDefault = AddRequiredField<Button> (document, bound, "Button", "buttonEditorDefault");
			buttonEditorReset = AddRequiredField<Button> (document, bound, "Button", "buttonEditorReset");
			buttonEditorClose = AddRequiredField<Button> (document, bound, "Button", "buttonEditorClose");

            // Runs after all three button fields are set, so post-bind work can use them.
            HandlePostBind(document);
		}
	}
}
