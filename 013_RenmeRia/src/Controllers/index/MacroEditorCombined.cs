/*
 * A panel that edits one action: a name box, a dropdown choosing one of four sub-editors
 * (recorder, application, text, disabled), and Reset, Default and Close buttons. Load picks the
 * sub-editor from the action's stored editor index, switches the page to it by a web script and
 * hands it the action lists. Save asks the selected sub-editor for new lists and writes them, the
 * name and the dropdown's editor index back into the static currentAction. Changes from the
 * sub-editors, the name box and the dropdown all end in FireMacroChanged, which stays quiet while
 * isChanging marks an update made by the code. Reset and Default work on the shared
 * EventController state and then reload.
 */
namespace RenmeRia.Controllers.index
{
	using System;
	using System.Collections.Generic;
	
	using MonoMac.WebKit;
	using MonoMac.Foundation;
	
	using HSAction = IxreRia.BLManager.Entities.Action;
	using HSMapping = IxreRia.BLManager.Entities.Mapping;
	using HSProfileAction = IxreRia.BLManager.Entities.ProfileAction;
	using HSLayer = System.Collections.Generic.List<IxreRia.BLManager.Entities.Mapping>;
	
	using IxreRia;
	using IxreRia.Actions;
	using RenmeRia.HtmlControls;
	
	public class MacroEditorCombined : CustomPanel, IEventsUser, IEditor<HSAction>
	{
		/// <summary>
		/// Becomes true once a change has reached a subscriber; Load and HandlePostBind clear it.
		/// </summary>
		public bool FirstOnEdit = false;
		
		// flag for setting values to the combobox from code, which fires events like human would do
		bool isChanging = false;
		/// <summary>
		/// Set only while HandleEditorTypeChanged runs; Load then keeps the user's editor choice,
		/// and Save skips its fallback to the recorder.
		/// </summary>
		bool userChange = false; // user has took an action with the combobox
		
		/// <summary>
		/// Static, so every instance shares it; Load sets it, Save and HandleAdvancedClick read it,
		/// and Save returns null before any Load.
		/// </summary>
		private static HSAction currentAction;
		
		private Label labelAutoGenName2;
        private TextBox mappingName;
        private Label labelAutoGenActionType2;
        private DropDownButtonCMB editorType;
        private MappingsButtons buttons;
        
		private RenmeRia.HtmlControls.MacroRecorder recorder;		
		private MacroApplication application;
		private MacroDisabled disabled;
		private TextMacro text;
		
		
        public MacroEditorCombined(DomElement bound): base(bound)
        {
        }
        
        // Handler for editor type change
		public void HandleEditorTypeChanged(object sender, EventArgs e)
		{            
			// The newly chosen sub-editor gets an empty collection so it starts blank;
			// HandleComboBoxChange, also subscribed, then makes it visible.
			if(this.isChanging == true)
				return;

			userChange = true;
			if (CurrentEditor() != null)
				CurrentEditor().Load(new ActionListCollection());
			this.FireMacroChanged();
			userChange = false;
		}

		public void HandleAdvancedClick(object sender, EventArgs e)
		{
			ActionListCollection all = GlobalUIController.Instance.Advanced.Window.Show(currentAction.ActionLists);
            // A null result from the advanced window means nothing is taken over; otherwise the
            // lists are marked for the macro editor and reloaded, so the recorder shows them.
            if (all == null) return;

			all.SetEditorIndex((int)ActionListCollection.Editors.macro);
			currentAction.ActionLists = all;
			this.Load(currentAction);
			this.FireMacroChanged();
		}
		
		public void MakeEditorVisible()
		{
			this.bound.BeginInvokeOnMainThread(() => {
			    // Uses the dropdown value as an index into the page's macro_ids; value 2 gives
			    // macro_switchid(macro_ids[2]).
			    String dashboard = String.Format("macro_switchid(macro_ids[{0}])", editorType.Value);
			    this.bound.EvaluateWebScript(dashboard);
			});
		}

		public void HandleComboBoxChange(object sender, ControlEventHandlerArgs e)
		{
			this.MakeEditorVisible();
		}
			
        protected override void HandlePostBind (DomDocument document)
        {
        	// combobox initial state
			EventController.Instance.OnSaveMacros += HandleEventControllerInstanceOnSaveMacros;
			// These two EventController subscriptions are global, and only they are removed again
			// by UnregisterEvents.
			EventController.Instance.ProfileChanged +=HandleEventControllerInstanceProfileChanged;
			this.mappingName.OnInput += HandleMappingNameChange;
			this.recorder.OnChange += HandleInEditorChange;
			this.application.OnChange += HandleInEditorChange;
			this.disabled.OnChange += HandleInEditorChange;
			// The dropdown has two handlers: this one reloads the chosen editor, and
			// HandleComboBoxChange below switches what the page shows.
			this.editorType.OnChange += HandleEditorTypeChanged;
			this.recorder.AdvancedClickEvent += HandleAdvancedClick;
			this.text.OnChange += HandleInEditorChange;
			this.FirstOnEdit = false;
			this.buttons.ButtonReset.Click += this.HandleButtonsButtonResethandleClick;
			this.buttons.ButtonDefault.Click += this.HandleButtonsButtonDefaulthandleClick;
			this.buttons.ButtonClose.Click += this.HandleButtonsButtonClosehandleClick;
			this.editorType.OnChange += this.HandleComboBoxChange;
			
			this.EnableResetButton(false);
			this.EnableDefaultButton(false);
        }

        private void HandleButtonsButtonClosehandleClick(object sender, ControlEventHandlerArgs e)
        {
        	EventController.Instance.RaiseCloseMacroEditor();
        }
        
		private void HandleEventControllerInstanceProfileChanged(object sender, ProfileChangedEventArgs e)
		{
			// A profile change carrying no item leaves the panel as it is.
			if(e.Item == null)
				return;
			this.IsVisible = false;
		}

		private void HandleEventControllerInstanceOnSaveMacros(object sender, EventArgs e)
		{
			// Copies the editor's contents into currentAction before hiding the panel and asking
			// for the editor to close.
			this.Save();
			this.IsVisible = false;
			EventController.Instance.RaiseCloseMacroEditor();
		}
		
		private void HandleButtonsButtonDefaulthandleClick(object sender, ControlEventHandlerArgs e)
		{
            if (EventController.Instance.Mapping != null)
            {
            	// Revert to default: the mapping gets the default action, the editor a copy with a new
            	// ID, as for a locked action, so editing it never changes the default action itself
            	HSProfileAction defaultAction = (HSProfileAction)EventController.Instance.Mapping.DefaultAction.Clone();
            	defaultAction.ID = Guid.NewGuid();
            	EventController.Instance.Mapping.Action = EventController.Instance.Mapping.DefaultAction;
            	EventController.Instance.Action = defaultAction;
            	EventController.Instance.Mapping.IsDirty = true;
            	EventController.Instance.Action.IsFresh = true;
            	
            	Load(EventController.Instance.Action);
            }
            
            // These flags and the save/cancel state are set even when no mapping exists.
            EventController.Instance.EditedActions = true;
            EventController.Instance.EditedMapping = true;
            EventController.Instance.SetEnableSaveCancelState(true);
            EventController.Instance.RaiseActionListChanged();
		}

		private void HandleButtonsButtonResethandleClick(object sender, ControlEventHandlerArgs e)
		{
			// Saves first, so the reset acts on the action with the editor's contents. With no
			// mapping, only the action is reset; a fresh mapping is dropped in favour of the base
			// layer's; a fresh action takes the reset mapping's action; otherwise both are reset.
			this.Save();
			if (EventController.Instance.Mapping == null)
			{
                EventController.Instance.Profile.Profile.ResetAction(EventController.Instance.Action);
				Load(EventController.Instance.Action);
			}
			else
			{
				if(EventController.Instance.Mapping.IsFresh)
				{
					if(EventController.Instance.Mapping.IsHotKey)
					{
						EventController.Instance.Profile.Profile.HotKeyLayers[EventController.Instance.Mapping.Alternator].Remove(EventController.Instance.Mapping);
						// Mapping is still the removed one while the index is read, so this picks
						// the layer 0 mapping with the same HotspotID.
						EventController.Instance.Mapping = EventController.Instance.Profile.Profile.HotKeyLayers[0][EventController.Instance.Mapping.HotspotID];
					}
					else
					{
						EventController.Instance.Profile.Profile.Layers[EventController.Instance.Mapping.Alternator].Remove(EventController.Instance.Mapping);
						EventController.Instance.Mapping = EventController.Instance.Profile.Profile.Layers[0][EventController.Instance.Mapping.HotspotID];
					}
				}
				else
				{
					if (EventController.Instance.Action.IsFresh)
					{
						EventController.Instance.Profile.Profile.ResetMapping(EventController.Instance.Mapping);
						// The reset mapping's action becomes the edited action and stays marked
						// fresh.
						EventController.Instance.Action = (HSProfileAction)EventController.Instance.Mapping.Action;
						EventController.Instance.Action.IsFresh = true;
						Load(EventController.Instance.Action);
					}
					else
					{
						EventController.Instance.Profile.Profile.ResetAction(EventController.Instance.Action);
						EventController.Instance.Profile.Profile.ResetMapping(EventController.Instance.Mapping);
						Load(EventController.Instance.Action);
						
						// Update Hotkeys as well if there are any.
						if(EventController.Instance.Mapping.IsHotKey)
						{
							// Every hotkey mapping whose action has the same ID as the reset
							// mapping's action gets that very action object.
							foreach(int l in EventController.Instance.Profile.Profile.HotKeyLayers.Keys)
							{
								foreach(HSMapping m in EventController.Instance.Profile.Profile.HotKeyLayers[l])
								{
									if(m.Action.ID == EventController.Instance.Mapping.Action.ID)
									{
										m.Action = EventController.Instance.Mapping.Action;
									}
								}
							}
						}
					}
				}
			}
			
			EventController.Instance.RaiseActionListChanged();
		}
		
		public void FireMacroChanged()
		{
			if (isChanging)
				return;
						
			if (this.changeHandlers != null)
			{
				this.changeHandlers(this, EventArgs.Empty);
				// Set only when at least one subscriber was called.
				FirstOnEdit = true;
			}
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

		public void HandleInEditorChange(object sender, EventArgs e)
		{
			this.FireMacroChanged();
		}
		
		public void HandleMappingNameChange(object sender, EventArgs e)
		{
			this.FireMacroChanged();
		}
		
		// Visibility routines
		private IEditor<ActionListCollection> CurrentEditor()
		{
			// Null when the dropdown value is outside 0 to 3.
			return GetEditorByIndex(this.editorType.Value);
		}
		
		private IEditor<ActionListCollection> GetEditorByIndex (int index)
		{
			switch (index)
			{
			// This order (0 recorder, 1 application, 2 text, 3 disabled) must match both Translate
			// methods below and the page's macro_ids.
			case 0: return this.recorder;
			case 1: return this.application;
			case 2: return this.text;
			case 3: return this.disabled;
			default: return null;
			}
		}
		
		public static int TranslateEditorIDToNr (ActionListCollection.Editors id)
		{
			switch (id)
			{
			case ActionListCollection.Editors.macro: return 0;
			case ActionListCollection.Editors.application: return 1;
			case ActionListCollection.Editors.text: return 2;
			case ActionListCollection.Editors.disabled: return 3;
			// Unknown ids fall back to 3, so a stored index outside the known editors opens the
			// disabled editor.
			default: return 3;
			}
		}
		
		public static ActionListCollection.Editors TranslateEditorNrToId(int nr)
		{
			switch (nr)
			{
			case 0: return ActionListCollection.Editors.macro;
			case 1: return ActionListCollection.Editors.application;
			case 2: return ActionListCollection.Editors.text;
			case 3: return ActionListCollection.Editors.disabled;
			default: return ActionListCollection.Editors.disabled;
			}
		}
		
		
		public int GetEditorNrFromItem(HSAction item)
		{
			ActionListCollection.Editors editor = GetEditorIdFromItem(item);
			return TranslateEditorIDToNr (editor);
		}
			
		private ActionListCollection.Editors GetEditorIdFromItem(HSAction item)
		{
			// A null action or null lists count as disabled; otherwise the stored index is cast to
			// Editors.
			if (item == null || item.ActionLists == null)
				return ActionListCollection.Editors.disabled;
			else
				return (ActionListCollection.Editors)item.ActionLists.GetEditorIndex();
		}
		
		private void ShowEditor(int editorNr)
		{	
			this.editorType.Value = editorNr;
			MakeEditorVisible();
		}
		
		public void ShowEditor(int editorNr, ActionListCollection actionLists)
		{
			this.ShowEditor(editorNr);
			
			// special case for the editor recorder and the delay
			IEditor<ActionListCollection> currentEditor = GetEditorByIndex(editorNr);
			if(currentEditor == recorder)
			{
				// The recorder's IsDefault flag is refreshed from the button states before it
				// loads.
				UpdateRecorderIsDefaultFlag();
			}
			// From Load, editorNr comes through TranslateEditorIDToNr and so is always 0 to 3,
			// giving a non-null editor.
			currentEditor.Load(actionLists);
		}
		
		public void Load(HSAction action)
		{
			if (action == null)
				return;
			
			this.EnableResetButton (false);
			this.EnableDefaultButton (false);
			
			// Stays true unless Default is enabled; Reset through the mapping then needs Default
			// enabled, a dirty mapping or mapping action, and a non-fresh action.
			bool noActions = true;
			if (EventController.Instance.Mapping != null)
			{
				HSMapping mapping = EventController.Instance.Mapping;
				
				if (mapping.DefaultAction != null)
				{
					// Default is offered when the mapping holds an action other than its default,
					// or when this action is disabled.
					if (mapping.DefaultAction.ID != mapping.Action.ID || action.State == IxreRia.BLManager.Entities.ActionStateEnum.Disabled)
					{
						EnableDefaultButton(true);
						noActions = false;
					}
				}
				
				if (mapping.Action.IsDirty || mapping.IsDirty)
				{
					if (!action.IsFresh && !noActions)
					{
						EnableResetButton(true);
					}
				}
			}
			
			// Apart from any mapping, a dirty action that isn't fresh enables Reset.
			if (action.IsDirty && !action.IsFresh)
			{
				EnableResetButton (true);
			}
			
			//order is important
			this.isChanging = true;
			// isChanging is raised before the dropdown and sub-editor are set, so their events
			// don't reach subscribers, and lowered only after the name is written.
			currentAction = action;
			// During a user's editor switch the stored editor isn't shown again, so the user's
			// choice stands.
			if (!this.userChange)
			{
				int editorNr = GetEditorNrFromItem(action);	
				this.ShowEditor(editorNr, action.ActionLists);
			}
			this.mappingName.StringValue = action.Name;
			this.FirstOnEdit = false;
			this.isChanging = false;
		}
		
		public HSAction Create()
		{
			return null;
		}
		
		public HSAction Save()			
		{
			if (currentAction == null)
				return null;
			
			if(CurrentEditor() == null) return currentAction;
			// Replaces ActionLists with a new collection from the selected sub-editor.
			currentAction.ActionLists = this.CurrentEditor().Save(); 
			
			if (!this.userChange)
			{
				// When not in a user switch and press, release and trigger are all empty, the
				// dropdown is set to 0 without raising changes, unless the saved editor index is
				// disabled. The index written below is then the macro editor's.
				if (currentAction.ActionLists.press == null || currentAction.ActionLists.press.Count == 0)
				{
					if (currentAction.ActionLists.release == null || currentAction.ActionLists.release.Count == 0)
					{
						if (currentAction.ActionLists.trigger == null || currentAction.ActionLists.trigger.Count == 0)
						{
							if (currentAction.ActionLists != null && currentAction.ActionLists.GetSavedEditorIndex() != (int)ActionListCollection.Editors.disabled)
							{
								this.isChanging = true;
								this.editorType.Value = 0;
								this.isChanging = false;
							}
						}
					}
				}					
			}
			
			currentAction.Name = this.mappingName.StringValue;			
			// The dropdown decides the stored editor index, overriding any index the sub-editor
			// set, such as MacroDisabled's 1.
			currentAction.ActionLists.SetEditorIndex((int)TranslateEditorNrToId(this.editorType.Value));
			
			return currentAction;
		}

		public bool IsValid()
		{
			return true;
		}
        
        public void EnableResetButton (bool enable)
        {
			this.buttons.ButtonReset.IsEnabled = enable;
			this.UpdateRecorderIsDefaultFlag ();
		}

        public void EnableDefaultButton (bool enable)
        {
			this.buttons.ButtonDefault.IsEnabled = enable;
			this.UpdateRecorderIsDefaultFlag ();
		}
		
		private void UpdateRecorderIsDefaultFlag()
		{
			try
			{
				// The recorder counts as default only when both Reset and Default are disabled;
				// any exception here gives false instead.
				this.recorder.SetIsDefault (!this.buttons.ButtonReset.IsEnabled && !this.buttons.ButtonDefault.IsEnabled);
			}
			catch
			{				
				this.recorder.SetIsDefault (false);
			}			
		}
		
		/// <summary>
		/// To be called when closing the properties window
		/// </summary>
		public void UnregisterEvents()
		{
			EventController.Instance.OnSaveMacros -= HandleEventControllerInstanceOnSaveMacros;
			EventController.Instance.ProfileChanged -=HandleEventControllerInstanceProfileChanged;
		}


		protected override void Bind (DomDocument document)
		{
			// Fills all child control fields before HandlePostBind subscribes to them.
			base.Bind (document);
			this.labelAutoGenName2 = this.AddRequiredField<Label>(document, this.bound, "Label", "labelAutoGenName2");
			this.mappingName = this.AddRequiredField<TextBox>(document, this.bound, "TextBox", "mappingName");
			this.labelAutoGenActionType2 = this.AddRequiredField<Label>(document, this.bound, "Label", "labelAutoGenActionType2");
			this.editorType = this.AddRequiredField<DropDownButtonCMB>(document, this.bound, "DropDownButtonCMB", "editorType");
			this.buttons = this.AddRequiredField<MappingsButtons>(document, this.bound, "MappingsButtons", "buttons");
			this.recorder = this.AddRequiredField<RenmeRia.HtmlControls.MacroRecorder>(document, this.bound, "MacroRecorder", "recorder");
			this.application = this.AddRequiredField<MacroApplication>(document, this.bound, "MacroApplication", "application");
			this.disabled = this.AddRequiredField<MacroDisabled>(document, this.bound, "MacroDisabled", "disabled");
			this.text = this.AddRequiredField<TextMacro>(document, this.bound, "TextMacro", "text");
			this.HandlePostBind(document);
		}
	}
}
