/*
 * Event arguments that carry one HtmlControls Control, set in the constructor and exposed
 * read-only through Ctl.
 */
using System;
using System.Net.Sockets;
using System.IO;
using TextReader = System.IO.TextReader;
using TextWriter = System.IO.TextWriter;

namespace RenmeRia
{
	public class ControlEventHandlerArgs : EventArgs
	{
		private RenmeRia.HtmlControls.Control control;
		public ControlEventHandlerArgs(RenmeRia.HtmlControls.Control control)
		{
			this.control = control;
		}
		public RenmeRia.HtmlControls.Control Ctl
		{
			get {return control;}
		}
	}
}
