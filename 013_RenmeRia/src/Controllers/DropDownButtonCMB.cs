/*
 * Combines a button and a ComboBoxDropDownList into one drop-down control that exposes the
 * selected index as Value. Clicking the button shows the list and subscribes to the global mouse
 * monitor. Picking an item hides the list, copies the item's text to the button and its index to
 * Value, and raises OnChange. While the list is open, a mouse press followed by a release anywhere
 * hides it and unsubscribes. Setting Value selects an item in code and also raises OnChange.
 */
using System;
using RenmeRia.HtmlControls;
using MonoMac.WebKit;
using Utilities;
using Localization;

namespace RenmeRia.Controllers
{
	public class DropDownButtonCMB : Control
	{
		#region Member Variables
		private Button dropButton;
		private ComboBoxDropDownList list;
		/// <summary>
		/// True only inside the Value setter, so that FireListChange calls reached during that
		/// window do nothing.
		/// </summary>
		private bool changing = false;

		private int intValue;
	    bool press = false;
		/// <summary>
		/// Last button state seen from the monitor, used to skip repeated events with the same
		/// state.
		/// </summary>
		private uint lastKeys = 0;
		#endregion

		#region Events
		public event EventHandler<ControlEventHandlerArgs> OnChange;
		#endregion

		#region Constructors
		public DropDownButtonCMB(DomElement bound) : base(bound)
		{

		}
		#endregion

		#region Getters/Setters

		public string GetIndexValue(int index)
		{
			return (string)list.GetValByIndex(index);
		}
		#endregion

		#region Bind
		protected override void Bind(DomDocument document)
		{
			base.Bind(document);
			dropButton = AddRequiredField<Button>(document, bound, "Button", "dropButton");
			list = AddRequiredField<ComboBoxDropDownList>(document, bound, "ComboBoxDropDownList", "list");
			HandlePostBind(document);
		}

	    public int GetValueIndex(string value)
	    {
		    return list.GetIndex(value);
	    }

		public int Value
		{
			get
			{
				return intValue;
			}
			set
			{
				intValue = value;

				// Any FireListChange reached while the selection is being applied returns early.
				// The call after the reset still raises OnChange once per set.
				changing = true;
				string val = (string)list.GetValByIndex(value);
				list.SelectItemByVal(val);

				dropButton.InnerHTML = list.Selected.StringValue;
				changing = false;
				FireListChange(new ControlEventHandlerArgs(this));
			}
		}

		public void FireListChange(ControlEventHandlerArgs e)
		{
			if (changing)
			{
				return;
			}

			if (OnChange != null)
			{
				OnChange(this, e);
			}
		}

		public void HandleListChange(object sender, EventArgs e)
		{
			// Unsubscribes first so that the release of this click cannot also run the close
			// logic.
			UnregisterEvents();

			list.IsVisible = false;
			UpdateStoredValues();
			FireListChange(new ControlEventHandlerArgs(this));
		}

		public void HandleDropButtonClick(object sender, ControlEventHandlerArgs e)
		{
			if (list.IsVisible)
			{
				return;
			}
			list.IsVisible = true;
			RegisterEvents();
			// No real state equals uint.MaxValue, so the first monitor event after opening is
			// never skipped.
			lastKeys = uint.MaxValue;
		}

		public void ElapsedEventHandler(Object sender, GlobalMousePositionMonitor.MousePositionEventArgs e)
		{
			// Example: states 1, 1, 0 give a press, then a skipped duplicate, then a release that
			// hides the list.
			if (lastKeys == e.Keys)
			{
				return;
			}
			lastKeys = e.Keys;

			if (e.Keys != 0)
			{
                press = true;
			} else if (press)
			{
				UnregisterEvents();
				list.IsVisible = false;
                press = false;
			}
		}

		public void RegisterEvents()
		{
			GlobalMousePositionMonitor.Instance.OnMousePositionOrStateChanges += ElapsedEventHandler;
            // Resets press so that a press left over from an earlier opening cannot close the list
            // at once.
            press = false;
		}

		public void UnregisterEvents()
		{
			GlobalMousePositionMonitor.Instance.OnMousePositionOrStateChanges -= ElapsedEventHandler;
			// Resets the state so that a later opening starts clean, together with the MaxValue
			// set on open.
			lastKeys = 0;
		}

		public void UpdateStoredValues()
		{
			dropButton.InnerHTML = list.Selected.StringValue;
			intValue = list.Selected.Index;
		}

		protected void HandleListLoaded(Object sender, EventArgs e)
		{
			UpdateStoredValues();
		}

		protected override void HandlePostBind(DomDocument document)
		{
			dropButton.Click += HandleDropButtonClick;
			list.Click += HandleListChange;
			list.Loaded += HandleListLoaded;
		}
		#endregion

		public void LoadDataFromTags(string data, string selected)
		{
			list.LoadDataFromTags(data, selected);
		}
	}
}
