/*
 * Edits one external command through a text box and a browse button that opens the application
 * chooser. Bind must run first: it looks up the child controls and only then hooks their events.
 * Load shows the command of the action list's single ExternalAction, or that of a new
 * ExternalAction when the list doesn't qualify. Save wraps the current text in one ExternalAction
 * under the Press list. Typing, text changes and a chosen application raise OnChange, unless
 * SetPath is writing the text itself.
 */
namespace RenmeRia.Controllers.index
{
	using System;
	using MonoMac.WebKit;
	using IxreRia.Actions;
	using RenmeRia.HtmlControls;
    using MonoMac.Foundation;

	public class MacroApplication : Control, IxreRia.IEditor<ActionListCollection> 
	{
		/// <summary>
		/// While set by SetPath, FireChange returns at once, so a change event raised by the code's
		/// own write to the text box is not passed on.
		/// </summary>
		private bool isChanging = false;
		
		private Label applicationPathLabel;
		private TextBox applicationText;
		private Button browse;
		private Label descriptionTitleLabel;
		private Label descriptionContentsLabel;
		
		public MacroApplication(DomElement bound): base(bound)
		{
		}		
		
		protected override void HandlePostBind (DomDocument document)
		{
			this.applicationText.OnChange += this.HandleTextChange;
			this.applicationText.OnInput += this.HandleApplicationTextOnInput;
			this.browse.Click += this.HandleApplicationSelected;
		}

		void HandleApplicationTextOnInput (object sender, ControlEventHandlerArgs e)
		{
			this.FireChange();
		}

		private void HandleApplicationSelected(object sender, EventArgs e)
		{
            // The chooser's callback is queued to the main thread; the path is written before the
            // change is raised, so listeners calling GetValue see the new text.
            GlobalUIController.Instance.ShowChooseApplicationDialog(app => this.bound.BeginInvokeOnMainThread(() => { this.SetPath(app); this.FireChange(); }));
		}			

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
		
		/// <summary>
		/// Does nothing during SetPath or when no handler is subscribed.
		/// </summary>
		private void FireChange()
		{
			if (isChanging)
				return;
						
			if (changeHandlers != null)
				changeHandlers(this, EventArgs.Empty);
		}
		
		private void HandleTextChange (object sender, EventArgs e)
		{
			this.FireChange();
		}
		
		/// <summary>
		/// Returns the first action only when IsAvailableForExtraction accepts the list; otherwise
		/// a new ExternalAction, so Load always has a Command to read.
		/// </summary>
		private ExternalAction ExtractActionIfAvailble(ActionList actions) 
		{ 
			if (MacroApplication.IsAvailableForExtraction(actions))
				return actions[0] as ExternalAction;
				
			return new ExternalAction();
		} 
		
		private static string EscapeSpace (string path)
		{
			// Paths containing a space are wrapped in double quotes, so "/Applications/My App.app"
			// becomes "\"/Applications/My App.app\"". Other paths, quoted ones too, pass through unchanged.
			if (!path.Contains (" ") || path.StartsWith ("\""))
				return path;
			return string.Format("\"{0}\"", path);
		}
		
		private void SetPath (string path)
		{
			// A null path becomes empty, so EscapeSpace never gets null.
			if (path == null)
				path = "";
			this.isChanging = true;
			this.applicationText.StringValue = MacroApplication.EscapeSpace (path);
			this.isChanging = false;
		}
		
		#region IEditor<ActionList> Members
		
		/// <summary>
		/// True only for a list of exactly one action that is an ExternalAction; two
		/// ExternalActions, or none, give false.
		/// </summary>
		public static bool IsAvailableForExtraction(ActionList actions)
		{ 
			if (actions.Count == 1 )
			{ 
				ActionAbstract action = actions[0]; 
				if (action is ExternalAction)
					return true;
			} 
			
			return false;
		}
		
		public void Load (ActionListCollection item)
		{
			string path = this.ExtractActionIfAvailble(item.Combine()).Command;
			this.SetPath(path);
		}

		public ActionListCollection Create ()
		{
			throw new NotImplementedException ();
		}
		
		public string GetValue () {
			return this.applicationText.StringValue;
		}

		/// <summary>
		/// Builds a new collection on every call from the raw text, including any quotes
		/// EscapeSpace added; only the Press list is filled.
		/// </summary>
		public ActionListCollection Save ()
		{
			ActionListCollection all = new ActionListCollection();               
			ActionList al = new ActionList();         
			al.Add(new ExternalAction(this.GetValue(), false));
			
			all.Add(ActionListCollection.ActionListType.Press, al); 
			
			return all;
		}

		public bool IsValid ()
		{
			throw new NotImplementedException ();
		}

		/// <summary>
		/// The five required child controls are looked up before HandlePostBind subscribes to them,
		/// since the fields are null until then.
		/// </summary>
		protected override void Bind (DomDocument document)
		{
			base.Bind (document);
			this.applicationPathLabel = this.AddRequiredField<Label>(document, this.bound, "Label", "applicationPathLabel");
			this.applicationText = this.AddRequiredField<TextBox>(document, this.bound, "TextBox", "applicationText");
			this.browse = this.AddRequiredField<Button>(document, this.bound, "Button", "browse");
			this.descriptionTitleLabel = this.AddRequiredField<Label>(document, this.bound, "Label", "descriptionTitleLabel");
			this.descriptionContentsLabel = this.AddRequiredField<Label>(document, this.bound, "Label", "descriptionContentsLabel");
			this.HandlePostBind(document);
		}		
		#endregion
	}
}
