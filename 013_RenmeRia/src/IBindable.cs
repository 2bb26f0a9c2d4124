/*
 * Declares a single method that binds a control to a WebKit DOM document.
 */
using MonoMac.WebKit;

namespace RenmeRia
{
	public interface IBindable
	{
		void BindControl(DomDocument document);
	}
}
