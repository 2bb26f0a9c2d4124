/*
 * Event data for either one processed item (its index, status, exception and item text) or an
 * ActionReport. Each constructor fills only its own fields.
 */
using System;

namespace BatchPDFCommand.Core
{
	public class ProcessItemEventArgs : EventArgs
	{
		public int Index;
		public ItemStatus Status;
		public ActionReport Report;
		public Exception Exception;
		public string Item;

		public ProcessItemEventArgs(int index)
		{
			Index = index;
		}

		public ProcessItemEventArgs(int index, ItemStatus status, Exception exception, string item)
		{
			Index = index;
			Status = status;
			Exception = exception;
			Item = item;
		}

		public ProcessItemEventArgs(ActionReport report)
		{
			Report = report;
		}
	}
}
