/*
 * Wraps a bound DOM element as a combo box built from a button, an optional label and a dropdown
 * list, and re-raises the list's selection events as its own. Bind must run before ListItems or
 * SelectByIndex, because the list is only assigned there.
 */
using System;
using MonoMac.WebKit;
using RenmeRia.HtmlControls;
using MonoMac.Foundation;
using MonoMac.AppKit;
using MonoMac.ObjCRuntime;
using MonoMac.CoreGraphics;

namespace RenmeRia.Controllers
{
	public class ComboBox : Control
	{
		public ComboBox(DomElement bound) : base(bound)
		{
		}

		public event EventHandler<ComboBoxList.ComboBoxEventArgs> OnSelectionChanged;

		private Button cbButton;
		private ComboBoxList cbList;
		private Label cbLabel;

    public ComboBoxList ListItems
    {
      get
      {
        return cbList;
      }
    }

		protected override void Bind (DomDocument document)
		{
			base.Bind(document);

			cbButton = AddRequiredField<Button>(document, bound, "Button", "cbButton");
			cbLabel = TryAddOptionalField<Label>(document, bound, "Label", "cbLabel");
			cbList = AddRequiredField<ComboBoxList>(document, bound, "ComboBoxList", "cbList");
			// Forwarding keeps the list's sender and index unchanged.
			cbList.OnSelectionChanged += HandleOnSelectionChanged;
		}

		void HandleOnSelectionChanged (object sender, ComboBoxList.ComboBoxEventArgs e)
		{
			if (OnSelectionChanged != null)
				OnSelectionChanged(sender, e);
		}
	  
    public void SelectByIndex (int index)
    {
      cbList.SelectItemByIndex(index);
    }
	}
}
