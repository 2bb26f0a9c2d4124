/*
 * Builds a list box whose items come from semicolon-separated text, either from data attributes on
 * the bound element or from a caller. Bind stores the document, binds the base list, then runs
 * HandlePostBind. HandlePostBind sets the CSS classes and, unless loading is switched off, loads
 * the items and selects one. Loaded is raised after every load so that owners can read the
 * selection.
 */
using System;
using System.Collections.Generic;
using MonoMac.WebKit;
using Utilities;
using RenmeRia.HtmlControls;
using Localization;


namespace RenmeRia.Controllers
{
	public class ComboBoxDropDownList : HtmlControls.ListBox
	{
		public event EventHandler Loaded;
		#region Member Variables
		
		private DomDocument _Document;
		#endregion

		#region Constructors
		public ComboBoxDropDownList(DomElement bound)
			: base(bound)
		{
		}
		#endregion

		#region Getters/Setters
		public int GetIndex(string value)
		{
			// Returns -1 when no item matches, since FindIndex does so.
			return _items.FindIndex(listItem => listItem.Item.Equals(value));
		}

		#endregion
		
		#region Bind
		protected override void Bind(DomDocument document)
		{
			// Stored before HandlePostBind runs, because LoadData there renders through _Document.
			_Document = document;
			base.Bind(document);
			HandlePostBind(document);
		}
		
		public void LoadDataFromTags(string data,string selected)
		{
			// Empty entries are dropped, so "a;;b;" gives two items, "a" and "b".
			string[] sItems = data.Split(";".ToCharArray(),StringSplitOptions.RemoveEmptyEntries);
			List<string> items = new List<string>(sItems);

			ShowListItems(_Document, items, "cmb-list-item");
			SelectItemByVal(selected);
			if (Loaded != null)
			{
				Loaded(this, EventArgs.Empty);
			}
		}

		protected override void HandlePostBind(DomDocument document)
		{
			SelectedClass = "cmb-list-item-selected";
			RegularClass = "cmb-list-item";

			// Lower-cased, so "False" also turns off the automatic load.
			string load = bound.GetAttribute("data-load-list").ToLower();
			if (load != "false")
			{
				LoadData();
			}
		}

		protected void LoadData()
		{
			string data = bound.GetAttribute("data-list-contents");
			string selected = bound.GetAttribute("data-list-selected");
			LoadDataFromTags(data, selected);
		}
		#endregion
	}
}
