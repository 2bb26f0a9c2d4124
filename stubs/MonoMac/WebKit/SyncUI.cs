// Stand-in for MonoMac.WebKit's WebFrame.LoadHtmlString (WebKit bindings), as the sync client's
// licence view calls it: the HTML text is parsed into the frame's document later, on the
// main-thread queue, then FinishedLoad is raised, as LoadRequest does for a file.
using MonoMac.Foundation;

namespace MonoMac.WebKit
{
	public partial class WebFrame
	{
		public void LoadHtmlString (string htmlString, NSUrl baseUrl)
		{
			BeginInvokeOnMainThread (() => {
				DomDocument = DomDocument.Parse (htmlString ?? "", baseUrl?.AbsoluteString ?? "about:blank", view);
				view.OnFinishedLoad ();
			});
		}
	}
}
