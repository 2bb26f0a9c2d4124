/*
 * Converts an HTML file to PDF through one MultiplexingConverter that all instances share. Prepare
 * creates it on first use, registers the native bundle and turns off JavaScript, plugins and the
 * proxy. On every call it then copies this actor's margins and orientation into the global
 * settings. Work points the page at the source and writes the returned bytes to the destination.
 * Work uses the static converter without a null check, so it relies on Prepare having created it.
 */
using System;
using WkHtmlToXSharp;
using WkHtmlToXSharp.Mac;
using System.IO;

namespace BatchPDFCommand.Core.Actors
{
    public class HtmlConverter : Actor<DestinationItem, HtmlToPdfOption>
    {
        static MultiplexingConverter converter = null;

        /// <summary>
        /// Any error the converter reports is rethrown as a SellanexException, with the event's
        /// value appended to the message.
        /// </summary>
        static EventHandler<EventArgs<string>> error = (sender, e) =>
        {
            throw new SellanexException("Fail to convert the html file: " + e.Value);
        };

        public HtmlConverter()
            : base()
        {
        }

        /// <summary>
        /// Does nothing when no converter was ever created.
        /// </summary>
        public static void DisposeConverterOnExit()
        {
            if (converter == null)
            {
                return;
            }

            converter.Dispose();
        }

	    protected override void Prepare()
	    {
	        base.Prepare();

	        if (converter == null)
	        {
	            WkHtmlToXLibrariesManager.Register(new Mac32NativeBundle());

	            converter = new MultiplexingConverter();
	            converter.Error += error;
	            converter.ObjectSettings.Web.EnableJavascript = false;
	            converter.ObjectSettings.Web.EnablePlugins = false;
	            converter.ObjectSettings.Load.Proxy = "none";
	        }

	        // The global settings belong to the shared converter, so the margins and orientation
	        // written by the latest Prepare apply to every later conversion.
	        PdfGlobalSettings globalSettings = converter.GlobalSettings;
	        PdfMarginSettings margin = globalSettings.Margin;
	        margin.Top = Option.MarginTop;
	        margin.Bottom = Option.MarginBottom;
	        margin.Left = Option.MarginLeft;
	        margin.Right = Option.MarginRight;

	        globalSettings.Orientation = Option.Orientation;
	    }

        protected override void Work()
        {
            // Destination is passed by ref, so VerifyItem may change it before it is used as the
            // output path below.
            Helper.VerifyItem(WorkItem.Source, ref WorkItem.Destination);

            converter.ObjectSettings.Page = WorkItem.Source;
            byte[] result = converter.Convert();
            File.WriteAllBytes(WorkItem.Destination, result);
        }
    }
}
