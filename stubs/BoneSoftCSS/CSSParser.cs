// Stand-in for the BoneSoft.CSS stylesheet parser library: reads a CSS file into rule sets
// (selectors with the classes of their simple selectors, declarations with their terms), enough for
// finding the classes and url(...) values a stylesheet names. Plain regular expressions; @-rules
// other than plain rule sets are skipped.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace BoneSoft.CSS
{
	public enum TermType { String, URI }

	public class Term
	{
		public TermType Type { get; set; }
		public string Value { get; set; }
	}

	public class Expression
	{
		public List<Term> Terms { get; } = new List<Term> ();
	}

	public class Declaration
	{
		public Expression Expression { get; set; }
	}

	public class SimpleSelector
	{
		public string Class { get; set; }
	}

	public class Selector
	{
		public List<SimpleSelector> SimpleSelectors { get; } = new List<SimpleSelector> ();
	}

	public class RuleSet
	{
		public List<Selector> Selectors { get; } = new List<Selector> ();
		public List<Declaration> Declarations { get; } = new List<Declaration> ();
	}

	public class CSSDocument
	{
		public List<RuleSet> RuleSets { get; } = new List<RuleSet> ();
	}

	public class CSSParser
	{
		static readonly Regex rule = new Regex (@"([^{}@;]+)\{([^{}]*)\}");
		static readonly Regex term = new Regex (@"url\(\s*(?:'([^']*)'|""([^""]*)""|([^)]*?))\s*\)|(""[^""]*""|'[^']*'|[^\s,]+)");

		public List<string> Errors { get; } = new List<string> ();
		public CSSDocument CSSDocument { get; private set; } = new CSSDocument ();

		public CSSDocument ParseFile (string path) => ParseText (File.ReadAllText (path));

		CSSDocument ParseText (string css)
		{
			CSSDocument = new CSSDocument ();
			css = Regex.Replace (css, @"/\*.*?\*/", "", RegexOptions.Singleline);
			foreach (Match m in rule.Matches (css)) {
				var set = new RuleSet ();
				foreach (var sel in m.Groups [1].Value.Split (',').Select (s => s.Trim ()).Where (s => s.Length > 0)) {
					var selector = new Selector ();
					foreach (var part in Regex.Split (sel, @"\s*[\s>+~]\s*").Where (p => p.Length > 0)) {
						var cls = Regex.Match (part, @"\.([\w-]+)");
						selector.SimpleSelectors.Add (new SimpleSelector { Class = cls.Success ? cls.Groups [1].Value : null });
					}
					set.Selectors.Add (selector);
				}
				foreach (var decl in m.Groups [2].Value.Split (';')) {
					var kv = decl.Split (new [] { ':' }, 2);
					if (kv.Length < 2) {
						if (decl.Trim ().Length > 0)
							Errors.Add ("Declaration without value: " + decl.Trim ());
						continue;
					}
					var expression = new Expression ();
					foreach (Match t in term.Matches (kv [1])) {
						bool url = !t.Groups [4].Success;
						expression.Terms.Add (new Term {
							Type = url ? TermType.URI : TermType.String,
							Value = url ? t.Groups [1].Value + t.Groups [2].Value + t.Groups [3].Value : t.Groups [4].Value,
						});
					}
					set.Declarations.Add (new Declaration { Expression = expression });
				}
				CSSDocument.RuleSets.Add (set);
			}
			return CSSDocument;
		}
	}
}
