// Stand-in for the WkHtmlToXSharp library (HTML to PDF through the native wkhtmltox engine).
// The native engine is not available here, so each Convert call runs the wkhtmltopdf program
// (Debian package wkhtmltopdf) with the same settings and reads the PDF from its output.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace WkHtmlToXSharp
{
	public class EventArgs<T> : EventArgs
	{
		public EventArgs(T value)
		{
			Value = value;
		}

		public T Value { get; private set; }
	}

	public enum PdfOrientation
	{
		Portrait,
		Landscape
	}

	/// <summary>
	/// Margins as wkhtmltopdf reads them: a number with a unit ("2cm", "10mm"); a bare number is
	/// taken as millimetres.
	/// </summary>
	public class PdfMarginSettings
	{
		public string Top { get; set; }
		public string Bottom { get; set; }
		public string Left { get; set; }
		public string Right { get; set; }
	}

	public class PdfGlobalSettings
	{
		public PdfGlobalSettings()
		{
			Margin = new PdfMarginSettings();
		}

		public PdfMarginSettings Margin { get; private set; }
		public PdfOrientation Orientation { get; set; }
	}

	public class WebSettings
	{
		public WebSettings()
		{
			EnableJavascript = true;
			EnablePlugins = true;
		}

		public bool EnableJavascript { get; set; }
		public bool EnablePlugins { get; set; }
	}

	public class LoadSettings
	{
		public string Proxy { get; set; }
	}

	public class PdfObjectSettings
	{
		public PdfObjectSettings()
		{
			Web = new WebSettings();
			Load = new LoadSettings();
		}

		public WebSettings Web { get; private set; }
		public LoadSettings Load { get; private set; }
		/// <summary>The page to convert: a file path or a URL.</summary>
		public string Page { get; set; }
	}

	/// <summary>
	/// Selects the native engine bundle; the program needs none, so registering is a no-op.
	/// </summary>
	public static class WkHtmlToXLibrariesManager
	{
		public static void Register(object nativeBundle)
		{
		}
	}

	public class MultiplexingConverter : IDisposable
	{
		/// <summary>The program run for each conversion.</summary>
		private const string Program = "wkhtmltopdf";

		public MultiplexingConverter()
		{
			GlobalSettings = new PdfGlobalSettings();
			ObjectSettings = new PdfObjectSettings();
		}

		public PdfGlobalSettings GlobalSettings { get; private set; }
		public PdfObjectSettings ObjectSettings { get; private set; }

		public event EventHandler<EventArgs<string>> Error;

		/// <summary>
		/// Converts ObjectSettings.Page and returns the PDF bytes. A failure raises Error with the
		/// program's message.
		/// </summary>
		public byte[] Convert()
		{
			var args = new List<string> { "-q" };
			AddMargin(args, "-T", GlobalSettings.Margin.Top);
			AddMargin(args, "-B", GlobalSettings.Margin.Bottom);
			AddMargin(args, "-L", GlobalSettings.Margin.Left);
			AddMargin(args, "-R", GlobalSettings.Margin.Right);
			args.Add("-O");
			args.Add(GlobalSettings.Orientation.ToString());
			args.Add(ObjectSettings.Web.EnableJavascript ? "--enable-javascript" : "--disable-javascript");
			args.Add(ObjectSettings.Web.EnablePlugins ? "--enable-plugins" : "--disable-plugins");
			if (!string.IsNullOrEmpty(ObjectSettings.Load.Proxy))
			{
				args.Add("-p");
				args.Add(ObjectSettings.Load.Proxy);
			}
			args.Add(ObjectSettings.Page);
			args.Add("-");

			var info = new ProcessStartInfo(Program, string.Join(" ", args.ConvertAll(Quote)))
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				CreateNoWindow = true
			};
			using (var process = Process.Start(info))
			using (var output = new MemoryStream())
			{
				var errorText = process.StandardError.ReadToEndAsync();
				process.StandardOutput.BaseStream.CopyTo(output);
				process.WaitForExit();
				if (process.ExitCode == 0 && output.Length > 0)
				{
					return output.ToArray();
				}
				Error?.Invoke(this, new EventArgs<string>(errorText.Result.Trim()));
				return null;
			}
		}

		private static void AddMargin(List<string> args, string flag, string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return;
			}
			args.Add(flag);
			args.Add(value);
		}

		private static string Quote(string arg)
		{
			return "\"" + arg.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
		}

		public void Dispose()
		{
		}
	}
}

namespace WkHtmlToXSharp.Mac
{
	/// <summary>The macOS 32-bit native engine bundle; nothing to load here.</summary>
	public class Mac32NativeBundle
	{
	}
}
