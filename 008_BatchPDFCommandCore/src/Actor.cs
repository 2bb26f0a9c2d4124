using System;
using System.Threading;

namespace BatchPDFCommand.Core
{
	/// <summary>
	/// Runs one job over a batch of items: Prepare once, Work for each item, then Finish, and
	/// reports each step through VirtualActor's events.
	/// </summary>
	public abstract class Actor<TItem, TOption> : VirtualActor
		where TItem : ActionItem
		where TOption : BaseOption
	{
		/// <summary>
		/// The item being worked on by Work.
		/// </summary>
		protected TItem WorkItem;

		public TOption Option { get; set; }

		/// <summary>
		/// Returns when every item is done. When the option allows it, items run in parallel on
		/// the thread pool, each on its own copy of this actor, so per-item fields are not shared.
		/// </summary>
		public void Act(TItem[] items)
		{
			try
			{
				Prepare();
			}
			catch (Exception ex)
			{
				NotPrepared(items.Length, ex);
				return;
			}

			int done = 0;
			int errors = 0;
			if (Option != null && Option.CanBeParallel && items.Length > 1)
			{
				for (int i = 0; i < items.Length; i++)
				{
					int index = i;
					var copy = (Actor<TItem, TOption>)MemberwiseClone();
					ThreadPool.QueueWorkItem(() =>
					{
						if (copy.ActOn(index, items[index]))
							Interlocked.Increment(ref done);
						else
							Interlocked.Increment(ref errors);
					});
				}
				ThreadPool.WaitForIdle();
			}
			else
			{
				for (int i = 0; i < items.Length; i++)
				{
					if (ActOn(i, items[i]))
						done++;
					else
						errors++;
				}
			}

			Exception finishException = null;
			try
			{
				Finish();
			}
			catch (Exception ex)
			{
				finishException = ex;
			}
			var report = new ActionReport
			{
				DoneItemsCount = done,
				ErrorItemsCount = errors,
				UndoneItemsCount = items.Length - done - errors
			};
			FinishAllItems(report, finishException);
		}

		private bool ActOn(int index, TItem item)
		{
			StartItem(index, item.Source);
			WorkItem = item;
			try
			{
				Work();
				FinishItem(index, ItemStatus.Done, null, item.Source);
				return true;
			}
			catch (Exception ex)
			{
				FinishItem(index, ItemStatus.Error, ex, item.Source);
				return false;
			}
		}
	}
}
