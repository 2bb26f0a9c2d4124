/*
 * Returns the named attribute's value, or null when the node lacks that attribute.
 */
using MonoMac.WebKit;

namespace RenmeRia
{
	public static class DomNodeExtensions
	{
		public static string GetAttributeValueOrNull(this DomNode node, string attributeName)
		{
			DomNode tmp = node.Attributes[attributeName];
			string value = (tmp == null) ? null : tmp.Value;
			return value;
		}
	}
}
