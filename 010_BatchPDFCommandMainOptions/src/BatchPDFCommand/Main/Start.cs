/*
 * Runs the command-line tool. Main checks the license and lets only the activate and help verbs
 * through when it is missing. Run rewrites the arguments and parses them into a verb's options
 * object. Activate and deactivate are handled directly. Any other verb's options collect the items
 * to process from the given files and folders, and its actor then processes them while static
 * VirtualActor events print progress and a final report. The HTML converter is disposed only after
 * processing returns.
 */
using System;
using BatchPDFCommand.Core;
using CommandLine;
using BatchPDFCommand.Main.Options;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using BatchPDFCommand.Main.Authorization;
using BatchPDFCommand.Core.Actors;
using System.Reflection;

namespace BatchPDFCommand.Main
{
	public class Start
	{
		private static readonly object Locker = new object();

		public static void Main(string[] args)
		{
			// Mapping "?" to "help" before the license check means "bpc ?" also bypasses the gate.
			args = args.Select(arg => arg == "?" ? "help" : arg).ToArray();
			// With no arguments FirstOrDefault yields null, so an empty string keeps the verb
			// comparison simple.
			var command1 = args.FirstOrDefault() ?? String.Empty;
			if (Licensing.IsLicensed || (args.Length > 0 && (command1 == "activate" || command1 == "help")))
			{
				Run(args);
			}
			else
				Helper.WriteErrorToConsole("Trial expired. To continue using Batch PDF Command, you need to buy it online at " + Environment.NewLine + "    http://shop.example/BuyNow.aspx?product=bpc" + Environment.NewLine + "and then use the below command to activate" + Environment.NewLine + "    bpc activate");
		}

		public static void Run(string[] args)
		{
			// Lets long options be written with one dash: "-opacity" becomes "--opacity", while
			// "--opacity" is left as is.
			args = args.Select(arg => arg.StartsWith("-") && !arg.StartsWith("--") ? "-" + arg : arg).ToArray();
			var options = ParseOptions(args);
			if (options is ActivateOptions)
			{
				Licensing.Activate((((ActivateOptions)options)).ProductKey);
				return;
			}
			if (options is DeactivateOptions)
			{
				Licensing.Deactivate();
				return;
			}
			// Any verb other than activate or deactivate is expected to derive from BaseOptions;
			// otherwise this cast throws.
			var currentOptions = (BaseOptions)options;
			BaseOptions.CurrentOptions = currentOptions;
			var items = RetrieveItems(currentOptions);
			ExecuteOnItems(currentOptions, items);
			HtmlConverter.DisposeConverterOnExit();
		}

		/// <summary>
		/// Execute on items
		/// options object will be dynamic for generic behavior
		/// </summary>
		private static void ExecuteOnItems(dynamic options, List<ActionItem> items)
		{
			// Options are dynamic, so Actor resolves to the concrete generic actor type of the
			// parsed verb.
			var actor = options.Actor;
			VirtualActor.AllItemsFinished += (sender, args) =>
			{
				if (args.Exception != null)
				{
					Helper.WriteErrorToConsole("Failed to process items with error: " + args.Exception.Message);
				}
				PrintReport(args.Report);
			};
			VirtualActor.ItemStarted += (sender, args) =>
			{
				// Item events may be raised from several threads, so the lock keeps each console
				// line whole.
				lock (Locker)
				{
					Console.WriteLine("Start processing item " + args.Item);
				}
			};
			VirtualActor.ItemFinished += (sender, args) =>
			{
				lock (Locker)
				{
					var msg = "Finished processing item " + args.Item;
					if (args.Status == ItemStatus.Error)
					{
						msg += " with error: " + args.Exception.Message;
						Helper.WriteErrorToConsole(msg);
					}
					else
						Console.WriteLine(msg);
				}
			};
			// When the actor's item type is DestinationItem the list is cast element by element,
			// which throws if any item is not one.
			var itemType = Helper.GetItemType(actor.GetType());
			if (itemType == typeof(DestinationItem))
				actor.Act(items.Cast<DestinationItem>().ToArray());
			else
				actor.Act(items.ToArray());
		}

		private static void PrintReport(ActionReport report)
		{
			Console.WriteLine($"{report.DoneItemsCount} items done, {report.ErrorItemsCount} items failed, {report.UndoneItemsCount} items not processed");
		}

		#region helpers
		public static string StartupDirectory
		{
			get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
		}

		public static List<ActionItem> RetrieveItems(BaseOptions options)
		{
			var inputType = options.SourceFormat;
			// parse files into ActionItem which later act upon
			var items = options.InputFilesOrFolders.Where(File.Exists).Select((path) => { return options.GetActionItem(path, null); }).ToList();
			var retrievor = new ItemRetrievor(inputType, (file, rootDirectory) => items.Add(options.GetActionItem(file, rootDirectory)));
			var dirs = options.InputFilesOrFolders.Where(Directory.Exists).ToList();
			if (dirs.Any())
			{
				var task = retrievor.RetrieveFilesInDirectories(dirs.ToArray());
				// Blocks until the folder scan has finished, so the count printed below includes
				// those files.
				task.Wait();
			}
			Console.WriteLine("Found " + items.Count + " items to process");
			return items;
		}

		public static object ParseOptions(string[] args)
		{
			var parser = new Parser(config =>
			{
				config.CaseSensitive = false;
				config.CaseInsensitiveEnumValues = true;
				// Unknown arguments are skipped instead of making the parse fail.
				config.IgnoreUnknownArguments = true;
				config.HelpWriter = Console.Error;
			});
			object parsedOptions = null;
			parser.ParseArguments(args, ActionOptions.VerbTypes)
				.WithParsed(subOptions => parsedOptions = subOptions)
				.WithNotParsed(errors => ExitWithFailure());
			return parsedOptions;
		}

		public static void ExitWithFailure()
		{
			Environment.Exit(1);
		}
		#endregion
	}
}
