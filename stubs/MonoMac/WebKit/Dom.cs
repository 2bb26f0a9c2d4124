// Stand-in for MonoMac.WebKit's DOM classes (WebKit DOM bindings): nodes, elements, text, attributes,
// node lists, inline style and DOM events with listeners and dispatch (capture, target, bubble), over
// an AngleSharp document tree. One wrapper object per node, so listeners stay with their node.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using AngleSharp.Html.Parser;
using MonoMac.Foundation;

namespace MonoMac.WebKit
{
	public enum DomNodeType : ushort
	{
		Element = 1, Attribute = 2, Text = 3, CData = 4, EntityReference = 5, Entity = 6,
		ProcessingInstruction = 7, Comment = 8, Document = 9, DocumentType = 10, DocumentFragment = 11, Notation = 12,
	}

	public partial class DomObject : WebScriptObject
	{
	}

	public partial class DomNode : DomObject
	{
		static readonly ConditionalWeakTable<INode, DomNode> wrappers = new ConditionalWeakTable<INode, DomNode> ();
		internal readonly INode Node;
		readonly List<(string type, DomEventListener listener, bool capture)> listeners = new List<(string, DomEventListener, bool)> ();

		internal DomNode (INode node) { Node = node; }

		internal static DomNode Wrap (INode node)
		{
			if (node == null)
				return null;
			return wrappers.GetValue (node, n => {
				switch (n) {
				case IDocument d: return new DomDocument (d);
				case IHtmlElement h: return new DomHtmlElement (h);
				case IElement e: return new DomElement (e);
				case IText t: return new DomText (t);
				default: return new DomNode (n);
				}
			});
		}

		internal static T Wrap<T> (INode node) where T : DomNode => Wrap (node) as T;

		internal override DomDocument ScriptDocument => OwnerDocument;

		public DomDocument OwnerDocument => this as DomDocument ?? Wrap<DomDocument> (Node.Owner);
		public DomNodeType NodeType => (DomNodeType) Node.NodeType;
		public string Name => Node.NodeName.ToLowerInvariant ();
		public virtual string Value { get => Node.NodeValue; set => Node.NodeValue = value; }
		public string TextContent { get => Node.TextContent; set => Node.TextContent = value; }
		public DomNode ParentNode => Wrap (Node.Parent);
		public DomElement ParentElement => Wrap<DomElement> (Node.ParentElement);
		public DomNode FirstChild => Wrap (Node.FirstChild);
		public DomNodeList ChildNodes => new DomNodeList (Node.ChildNodes.Select (Wrap));
		public virtual DomNamedNodeMap Attributes => null;

		public DomNode AppendChild (DomNode newChild) => Wrap (Node.AppendChild (newChild.Node));
		public DomNode RemoveChild (DomNode oldChild) => Wrap (Node.RemoveChild (oldChild.Node));
		public DomNode ReplaceChild (DomNode newChild, DomNode oldChild) => Wrap (Node.ReplaceChild (newChild.Node, oldChild.Node));

		public void AddEventListener (string type, DomEventListener listener, bool useCapture)
		{
			if (!listeners.Any (l => l.type == type && l.listener == listener && l.capture == useCapture))
				listeners.Add ((type, listener, useCapture));
		}

		/// <summary>Dispatches the event through the tree: capturing listeners from the root down,
		/// the target's own listeners, then (if it bubbles) non-capturing listeners upwards.</summary>
		public void DispatchEvent (DomEvent evt)
		{
			// A click on a checkbox toggles it first and is followed by a change event.
			var checkbox = evt.Type == "click" && this is DomElement box && box.TagName.Equals ("input", StringComparison.OrdinalIgnoreCase)
				&& (box.GetAttribute ("type") ?? "").Equals ("checkbox", StringComparison.OrdinalIgnoreCase) ? box : null;
			checkbox?.Toggle ("checked");
			var path = new List<DomNode> ();
			for (var n = ParentNode; n != null; n = n.ParentNode)
				path.Add (n);
			foreach (var n in Enumerable.Reverse (path))
				n.Fire (evt, true, false);
			Fire (evt, true, true);
			if (evt.Bubbles)
				foreach (var n in path)
					n.Fire (evt, false, false);
			evt.CurrentTarget = null;
			if (evt.Type == "contextmenu")
				OwnerDocument?.View?.ShowContextMenu (this);
			if (checkbox != null) {
				var change = new DomEvent ();
				change.InitEvent ("change", true, false);
				checkbox.DispatchEvent (change);
			}
		}

		void Fire (DomEvent evt, bool capture, bool atTarget)
		{
			evt.CurrentTarget = this;
			foreach (var l in listeners.Where (l => l.type == evt.Type && (atTarget || l.capture == capture)).ToList ())
				l.listener.HandleEvent (evt);
		}

		public override string ToString () => Node.NodeName;
	}

	public partial class DomCharacterData : DomNode
	{
		internal DomCharacterData (INode node) : base (node) { }
	}

	public partial class DomText : DomCharacterData
	{
		internal DomText (IText node) : base (node) { }

		public DomText ReplaceWholeText (string content)
		{
			Node.NodeValue = content;
			return this;
		}
	}

	public partial class DomAttr : DomNode
	{
		readonly IAttr attr;
		internal DomAttr (IAttr attr) : base (null) { this.attr = attr; }
		public override string Value { get => attr.Value; set => attr.Value = value; }
		public override string ToString () => attr.Name;
	}

	public partial class DomNamedNodeMap : DomObject
	{
		readonly IElement element;
		internal DomNamedNodeMap (IElement element) { this.element = element; }
		public DomNode this [string name] => element.Attributes [name] is IAttr a ? new DomAttr (a) : null;
	}

	public partial class DomElement : DomNode
	{
		internal DomElement (IElement element) : base (element) { }

		internal IElement Element => (IElement) Node;

		public string TagName => Element.TagName;
		public override DomNamedNodeMap Attributes => new DomNamedNodeMap (Element);
		public string GetAttribute (string name) => Element.GetAttribute (name) ?? "";
		public void SetAttribute (string name, string value) => Element.SetAttribute (name, value);
		public void SetAttributeNS (string namespaceURI, string qualifiedName, string value) => Element.SetAttribute (namespaceURI, qualifiedName, value);
		public void RemoveAttribute (string name) => Element.RemoveAttribute (name);
		public bool HasAttribute (string name) => Element.HasAttribute (name);
		internal void Toggle (string name) { if (HasAttribute (name)) RemoveAttribute (name); else SetAttribute (name, name); }
		public DomAttr GetAttributeNode (string name) => Element.Attributes [name] is IAttr a ? new DomAttr (a) : null;
		public DomNodeList GetElementsByTagName (string name) => new DomNodeList (Element.GetElementsByTagName (name).Select (Wrap));
		public DomElement FirstElementChild => Wrap<DomElement> (Element.FirstElementChild);
		public DomCssStyleDeclaration Style => new DomCssStyleDeclaration (Element);
		public string InnerText { get => Element.TextContent; set => Element.TextContent = value; }
		public string InnerHTML { get => Element.InnerHtml; set => Element.InnerHtml = value; }
		public string OuterHTML => Element.OuterHtml;
		public string ClassName { get => Element.ClassName ?? ""; set => Element.ClassName = value; }

		// No layout: sizes are what the inline style says in pixels, else 0.
		public int ClientHeight => Style.Pixels ("height");
		public int ClientWidth => Style.Pixels ("width");
		public int OffsetHeight => Style.Pixels ("height");

		public void Focus () { if (OwnerDocument != null) OwnerDocument.ActiveElement = this; }
		public void Blur () { if (OwnerDocument != null && OwnerDocument.ActiveElement == this) OwnerDocument.ActiveElement = null; }
	}

	public partial class DomHtmlElement : DomElement
	{
		internal DomHtmlElement (IElement element) : base (element) { }
	}

	public partial class DomDocument : DomNode
	{
		internal DomDocument (IDocument document) : base (document) { }

		internal IDocument Document => (IDocument) Node;
		internal WebView View;
		string baseUri;

		internal static DomDocument Parse (string html, string baseUri, WebView view)
		{
			var d = Wrap<DomDocument> (new HtmlParser ().ParseDocument (html));
			d.baseUri = baseUri;
			d.View = view;
			return d;
		}

		public string BaseURI => baseUri;
		public DomHtmlElement body => Wrap<DomHtmlElement> (Document.Body);
		public DomElement DocumentElement => Wrap<DomElement> (Document.DocumentElement);
		public DomElement ActiveElement { get; internal set; }
		public DomElement GetElementById (string elementId) => Wrap<DomElement> (Document.GetElementById (elementId));
		public DomNodeList GetElementsByTagName (string name) => new DomNodeList (Document.GetElementsByTagName (name).Select (Wrap));
		public DomElement CreateElement (string tagName) => Wrap<DomElement> (Document.CreateElement (tagName));
		public DomElement CreateElementNS (string namespaceURI, string qualifiedName) => Wrap<DomElement> (Document.CreateElement (namespaceURI, qualifiedName));
		public DomText CreateTextNode (string data) => Wrap<DomText> (Document.CreateTextNode (data));
		public DomEvent CreateEvent (string eventType) => new DomEvent ();
	}

	public partial class DomNodeList : DomObject, IEnumerable<DomNode>
	{
		readonly List<DomNode> items;
		internal DomNodeList (IEnumerable<DomNode> items) { this.items = items.ToList (); }
		public int Count => items.Count;
		public DomNode this [int index] => index >= 0 && index < items.Count ? items [index] : null;
		public IEnumerator<DomNode> GetEnumerator () => items.GetEnumerator ();
		IEnumerator IEnumerable.GetEnumerator () => GetEnumerator ();
	}

	/// <summary>The element's inline style (its style attribute) read and written per property.</summary>
	public partial class DomCssStyleDeclaration : DomObject
	{
		readonly IElement element;
		internal DomCssStyleDeclaration (IElement element) { this.element = element; }

		List<KeyValuePair<string, string>> Declarations () =>
			(element.GetAttribute ("style") ?? "").Split (';')
				.Select (d => d.Split (new [] { ':' }, 2)).Where (p => p.Length == 2 && p [0].Trim ().Length > 0)
				.Select (p => new KeyValuePair<string, string> (p [0].Trim ().ToLowerInvariant (), p [1].Trim ())).ToList ();

		public string CssText {
			get => string.Join (" ", Declarations ().Select (d => d.Key + ": " + d.Value + ";"));
			set => element.SetAttribute ("style", value ?? "");
		}

		public string GetPropertyValue (string propertyName) =>
			Declarations ().LastOrDefault (d => d.Key == propertyName).Value ?? "";

		public void SetProperty (string propertyName, string value, string priority)
		{
			var list = Declarations ().Where (d => d.Key != propertyName).ToList ();
			if (!string.IsNullOrEmpty (value))
				list.Add (new KeyValuePair<string, string> (propertyName, value + (string.IsNullOrEmpty (priority) ? "" : " !" + priority)));
			element.SetAttribute ("style", string.Join (" ", list.Select (d => d.Key + ": " + d.Value + ";")));
		}

		internal int Pixels (string propertyName)
		{
			var v = GetPropertyValue (propertyName).Replace ("!important", "").Replace ("px", "").Trim ();
			return double.TryParse (v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d) ? (int) d : 0;
		}
	}

	public partial class DomEvent : DomObject
	{
		public string Type { get; private set; } = "";
		public bool Bubbles { get; private set; }
		public DomNode CurrentTarget { get; internal set; }

		public void InitEvent (string eventTypeArg, bool canBubbleArg, bool cancelableArg)
		{
			Type = eventTypeArg;
			Bubbles = canBubbleArg;
		}
	}

	public abstract partial class DomEventListener : NSObject
	{
		public abstract void HandleEvent (DomEvent evt);
	}
}
