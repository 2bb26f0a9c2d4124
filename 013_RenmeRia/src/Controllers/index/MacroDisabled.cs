/*
 * A page for the disabled choice, showing two labels and taking no input. Load ignores what it
 * gets, Save returns an empty collection marked with editor index 1, and IsValid always returns
 * true. OnChange accepts subscribers, but nothing in this class raises it.
 */
namespace RenmeRia.Controllers.index
{
	using System;
	using MonoMac.WebKit;
	using IxreRia.Actions;
	using RenmeRia.HtmlControls;
	
	public class MacroDisabled : Control, IxreRia.IEditor<ActionListCollection> 
	{
		private Label labelAutoGenDescription2;
		private Label labelAutoGenDescriptionText2;
		
		public MacroDisabled(DomElement bound)
			: base(bound)
		{
		}
		
		#region IEditor<ActionList> Members
		
		private event EventHandler changeHandlers;        
        public event EventHandler OnChange
        {
            add 
            { 
                lock(this)
                {
                    this.changeHandlers += value; 
                }
            }
            remove 
            { 
                lock(this)
                {
                    this.changeHandlers -= value; 
                }
            }
        }

		public void Load(ActionListCollection item)
		{
			
		}

		public ActionListCollection Create()
		{
			throw new NotImplementedException();
		}

		public ActionListCollection Save()
		{
			ActionListCollection all = new ActionListCollection();
			// Index 1 is set here, but MacroEditorCombined.Save overwrites the editor index
			// afterwards from its dropdown's value.
			all.SetEditorIndex (1);
			return all;
		}

		public bool IsValid()
		{
			return true;
		}
		
		protected override void Bind (DomDocument document)
		{
			base.Bind (document);
			this.labelAutoGenDescription2 = this.AddRequiredField<Label>(document, this.bound, "Label", "labelAutoGenDescription2");
			this.labelAutoGenDescriptionText2 = this.AddRequiredField<Label>(document, this.bound, "Label", "labelAutoGenDescriptionText2");
			this.HandlePostBind(document);
		}
		#endregion

	}
}
