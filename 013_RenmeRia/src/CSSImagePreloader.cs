/*
 * Reads a CSS file and builds JavaScript that preloads every image URL the stylesheet references.
 * GenerateJSCode parses the file, prints each parser error and each distinct class selector name,
 * and collects every URI term from rule declarations in rule order. UrlsToJS wraps the collected
 * URLs in a preloader function inside try/catch. MakePreloadCode emits one numbered Image variable
 * per URL.
 */
using System;
using System.IO;
using System.Collections.Generic;
using BoneSoft.CSS;

namespace RenmeRia
{
	public class CSSImagePreloader

	{
		public CSSImagePreloader ()
		{
		}

		/// <summary>
		/// Path.Combine joins dir and url, and Uri turns the result into an absolute URI for the
		/// src. A relative combined path makes the Uri constructor throw. With nr 3 the snippet
		/// declares img3.
		/// </summary>
		public static string MakePreloadCode(string url, string dir, ref int nr)
		{
			string path = Path.Combine(dir, url);

			var uri = new Uri(path);

			string code = String.Format(@"img{0} = new Image();
img{0}.src ='{1}';
", nr, uri.AbsoluteUri);
			return code;
		}

		public static string UrlsToJS(List<string> urls, string dir)
		{
			// The counter advances once per URL, so three URLs give img0, img1 and img2. Duplicate
			// URLs are kept and get separate variables. An empty list yields an empty preloader
			// function.
			int nr = 0;

	


			string js = @"
			// better image preloading @ http://blog.example/press/2009/12/28/3-ways-preload-images-css-javascript-ajax/
			try
			{
				function preloader() {
				";
			foreach(string url in urls)
			{
				js += MakePreloadCode(url, dir, ref nr);
				nr++;
			};

			js += @"
				};
				preloader();
			}
			catch(err)
			{
				
			}
			";


			return js;
		}

		public static string GenerateJSCode(string cssFile, string dir)
		{
			CSSDocument doc;
			
			CSSParser parser = new CSSParser();
			parser.ParseFile(cssFile);
			doc = parser.CSSDocument;
			{
				int count = 0;
				foreach(string error in parser.Errors)
				{
					Utilities.SystemOutput.WriteLine("Css Error Nr {0}:{1}",
					                                 count, error);
					count++;
				}
			}

			List<string> foundUrls = new List<string> ();
			{
				List<string> foundClasses = new List<string> ();

				foreach(RuleSet ruleSet in doc.RuleSets)
				{

					foreach(Selector selector in ruleSet.Selectors)
					{
						foreach(SimpleSelector simpleSelector in selector.SimpleSelectors)
						{
							if(simpleSelector.Class == null)
								continue;

							if(foundClasses.Contains(simpleSelector.Class))
								continue;

							foundClasses.Add(simpleSelector.Class);
							Utilities.SystemOutput.WriteLine("{0}", simpleSelector.Class);



						}
					}

					foreach(Declaration declaration in ruleSet.Declarations)
					{
						if(declaration.Expression == null)
							continue;

						if(declaration.Expression.Terms == null)
							continue;

						foreach(Term term in declaration.Expression.Terms)
						{
							// Only URI terms are kept, so a declaration with two url() values adds
							// both.
							if(term.Type != TermType.URI) continue;

							if(term.Value == null)
								continue;

							foundUrls.Add(term.Value);
						}

					}


						
					}

				return UrlsToJS(foundUrls, dir);
				}
			}
	}
}
