// Stand-in for the JavaScript engine behind MonoMac.WebKit's WebScriptObject.EvaluateWebScript
// (WebKit's script bridge). No JavaScript runs. The few statement shapes the callers send are
// applied to the DOM, statement by statement (split at ';'), and the last value is returned:
//   window.document.getElementById('ID')[.PROP]            get (NSString, NSNumber or the style)
//   window.document.getElementById('ID').PROP=VALUE        set ('string', "string" or raw value)
//   window.document.getElementById('ID').setAttribute('a','v') / .focus() / .blur() / .onchange() / .click()
//   window.document.body.PROP[=VALUE]
//   $('#ID') / $(window.document.getElementById('ID')) with .click() .slideUp() .children().text('t')
//       .css('cssText'|'prop', 'v') .height() .offset().left|top .is(':focus') .noUiSlider('value'|'move', ..)
// Calls of page functions (beforeShowEvent(), ...) and anything else give null, as an undefined
// result would.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using MonoMac.Foundation;

namespace MonoMac.WebKit
{
	static class Script
	{
		static readonly Regex target = new Regex (@"^(?:\$\(\s*)?(?:window\.)?document\.getElementById\(\s*'((?:[^'\\]|\\.)*)'\s*\)(?:\s*\))?|^\$\(\s*'#([^']*)'\s*\)|^(?:window\.)?document\.body");

		internal static NSObject Evaluate (DomDocument document, string script)
		{
			NSObject result = null;
			if (document == null || script == null)
				return null;
			foreach (var statement in Split (script, ';')) {
				var s = statement.Trim ();
				if (s.Length > 0)
					result = Statement (document, s);
			}
			return result;
		}

		static NSObject Statement (DomDocument document, string s)
		{
			if (s.StartsWith ("var ", StringComparison.Ordinal))
				return null;
			// A sum of jQuery offsets and heights: no layout, so positions are 0 plus the constants.
			if (s.Contains (".offset()") || s.EndsWith (".height()", StringComparison.Ordinal) && !s.StartsWith ("$(", StringComparison.Ordinal))
				return new NSNumber (s.Split ('+').Skip (1).Sum (t => double.TryParse (t.Trim (), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0));
			var m = target.Match (s);
			if (!m.Success)
				return null;
			DomElement el = m.Groups [1].Success ? document.GetElementById (Unquote ("'" + m.Groups [1].Value + "'"))
				: m.Groups [2].Success ? document.GetElementById (m.Groups [2].Value) : document.body;
			var rest = s.Substring (m.Length).Trim ();
			if (el == null)
				return null;
			if (rest.Length == 0)
				return el;
			return s.StartsWith ("$(", StringComparison.Ordinal) ? JQuery (el, rest) : Member (el, rest);
		}

		static NSObject Member (DomElement el, string rest)
		{
			var call = Regex.Match (rest, @"^\.(\w+)\((.*)\)$");
			if (call.Success) {
				var args = Split (call.Groups [2].Value, ',').Select (a => Unquote (a.Trim ())).ToArray ();
				switch (call.Groups [1].Value) {
				case "setAttribute": el.SetAttribute (args [0], args [1]); break;
				case "focus": el.Focus (); break;
				case "blur": el.Blur (); break;
				case "click": Fire (el, "click"); break;
				case "onchange": Fire (el, "change"); break;
				}
				return null;
			}
			int eq = IndexOutside (rest, '=');
			if (eq > 0 && (eq + 1 >= rest.Length || rest [eq + 1] != '=')) {
				Set (el, rest.Substring (1, eq - 1).Trim (), Unquote (rest.Substring (eq + 1).Trim ()));
				return null;
			}
			return Get (el, rest.Substring (1).Trim ());
		}

		static NSObject JQuery (DomElement el, string rest)
		{
			var calls = Regex.Matches (rest, @"\.(\w+)\(((?:'(?:[^'\\]|\\.)*'|[^()'])*)\)(\[\d+\])?");
			var first = calls.Count > 0 ? calls [0] : null;
			var args = first == null ? new string [0] : Split (first.Groups [2].Value, ',').Select (a => Unquote (a.Trim ())).ToArray ();
			switch (first?.Groups [1].Value) {
			case "click": Fire (el, "click"); return null;
			case "slideUp": el.Style.SetProperty ("display", "none", null); return null;
			case "height": return new NSNumber (el.OffsetHeight);
			case "is": return new NSNumber (args.Length > 0 && args [0] == ":focus" && el.OwnerDocument?.ActiveElement == el);
			case "children":
				if (calls.Count > 1 && calls [1].Groups [1].Value == "text") {
					var text = Unquote (calls [1].Groups [2].Value.Trim ());
					foreach (var c in el.ChildNodes.OfType<DomElement> ())
						c.TextContent = text;
				}
				return null;
			case "css":
				if (args.Length == 2 && args [0] == "cssText")
					el.Style.CssText = args [1];
				else if (args.Length == 2)
					el.Style.SetProperty (args [0], args [1], null);
				else if (args.Length == 1)
					return Str (el.Style.GetPropertyValue (args [0]));
				return null;
			case "noUiSlider":
				// The slider's knob positions are kept on the element.
				if (args.Length > 0 && args [0] == "value") {
					var index = first.Groups [3].Success ? first.Groups [3].Value.Trim ('[', ']') : "0";
					return new NSNumber (int.TryParse (el.GetAttribute ("data-knob" + index), out var v) ? v : 0);
				}
				var move = Regex.Match (first.Groups [2].Value, @"knob:\s*(\d+),\s*to:\s*(-?\d+)");
				if (move.Success)
					el.SetAttribute ("data-knob" + move.Groups [1].Value, move.Groups [2].Value);
				return null;
			}
			return null;
		}

		/// <summary>Dispatches a bubbling event, as a user's action would.</summary>
		internal static void Fire (DomElement el, string type)
		{
			var e = new DomEvent ();
			e.InitEvent (type, true, true);
			el.DispatchEvent (e);
		}

		static NSObject Get (DomElement el, string prop)
		{
			if (prop == "style")
				return el.Style;
			if (prop.StartsWith ("style.", StringComparison.Ordinal))
				return Str (el.Style.GetPropertyValue (CssName (prop.Substring (6))));
			switch (prop) {
			case "value": return Str (IsTextArea (el) ? el.TextContent : el.GetAttribute ("value"));
			case "innerHTML": case "innerHtml": return Str (el.InnerHTML);
			case "innerText": case "textContent": return Str (el.TextContent);
			case "disabled": case "checked": return new NSNumber (el.HasAttribute (prop));
			case "selectedIndex":
				var options = el.GetElementsByTagName ("option").OfType<DomElement> ().ToList ();
				return new NSNumber (options.Count == 0 ? -1 : Math.Max (0, options.FindIndex (o => o.HasAttribute ("selected"))));
			case "clientHeight": return new NSNumber (el.ClientHeight);
			case "clientWidth": return new NSNumber (el.ClientWidth);
			default: return Str (el.GetAttribute (prop));
			}
		}

		static void Set (DomElement el, string prop, string value)
		{
			if (prop.StartsWith ("style.", StringComparison.Ordinal)) {
				el.Style.SetProperty (CssName (prop.Substring (6)), value, null);
				return;
			}
			switch (prop) {
			case "value":
				if (IsTextArea (el)) el.TextContent = value; else el.SetAttribute ("value", value);
				break;
			case "innerHTML": case "innerHtml": el.InnerHTML = value; break;
			case "innerText": case "textContent": el.TextContent = value; break;
			case "disabled": case "checked":
				if (value == "true" || value == "1") el.SetAttribute (prop, prop); else el.RemoveAttribute (prop);
				break;
			case "selectedIndex":
				int i = 0, index = int.TryParse (value, out var v) ? v : -1;
				foreach (var o in el.GetElementsByTagName ("option").OfType<DomElement> ()) {
					if (i++ == index) o.SetAttribute ("selected", "selected"); else o.RemoveAttribute ("selected");
				}
				break;
			default: el.SetAttribute (prop, value); break;
			}
		}

		static bool IsTextArea (DomElement el) => el.TagName.Equals ("textarea", StringComparison.OrdinalIgnoreCase);

		static NSString Str (string s) => new NSString (s ?? "");

		// backgroundColor -> background-color
		static string CssName (string name) => Regex.Replace (name, "[A-Z]", c => "-" + c.Value.ToLowerInvariant ());

		/// <summary>A script literal's value: a quoted string unescaped, else the text itself.</summary>
		static string Unquote (string v)
		{
			if (v.Length < 2 || !((v [0] == '\'' || v [0] == '"') && v [v.Length - 1] == v [0]))
				return v;
			var sb = new StringBuilder ();
			for (int i = 1; i < v.Length - 1; i++) {
				if (v [i] == '\\' && i + 1 < v.Length - 1) {
					i++;
					sb.Append (v [i] == 'n' ? '\n' : v [i] == 'r' ? '\r' : v [i] == 't' ? '\t' : v [i]);
				} else
					sb.Append (v [i]);
			}
			return sb.ToString ();
		}

		/// <summary>Splits at <paramref name="sep"/> outside quotes, brackets and braces.</summary>
		static string [] Split (string s, char sep)
		{
			var parts = new System.Collections.Generic.List<string> ();
			int depth = 0, start = 0;
			char quote = '\0';
			for (int i = 0; i < s.Length; i++) {
				char c = s [i];
				if (quote != '\0') {
					if (c == '\\') i++;
					else if (c == quote) quote = '\0';
				} else if (c == '\'' || c == '"') quote = c;
				else if (c == '(' || c == '[' || c == '{') depth++;
				else if (c == ')' || c == ']' || c == '}') depth--;
				else if (c == sep && depth == 0) {
					parts.Add (s.Substring (start, i - start));
					start = i + 1;
				}
			}
			parts.Add (s.Substring (start));
			return parts.ToArray ();
		}

		static int IndexOutside (string s, char c)
		{
			var parts = Split (s, c);
			return parts.Length > 1 ? parts [0].Length : -1;
		}
	}
}
