using System;
using System.Collections.Generic;
using MonoMac.WebKit;
using IxreRia;
using IxreRia.Utils;
using IxreRia.Actions;
using IxreRia.BLManager.Entities;
using Localization;
using RenmeRia.HtmlControls;
using Action = IxreRia.BLManager.Entities.Action;

namespace RenmeRia.Controllers.index
{
    /// <summary>
    /// The actions column beside the mappings: the profile's actions and the New Action button.
    /// A click on an action opens it in the macro editor (OnActionClick); the action context menu
    /// (new, copy, edit, rename, delete) is handled here.
    /// </summary>
    public class ActionsContainer : Control, IEventsUser
    {
        private ActionsPanel actions;
        private ButtonWithLabel newAction;

        public event EventHandler<ListBox.ListItemEventArgs> OnActionClick;
        public event EventHandler<ControlEventHandlerArgs> NewActionClick;

        public ActionsContainer(DomElement bound)
            : base(bound)
        {
        }

        private void HandleActionsClick(object sender, ListBox.ListItemEventArgs e)
        {
            if (OnActionClick != null)
                OnActionClick(this, e);
        }

        private void HandleNewActionClick(object sender, ControlEventHandlerArgs e)
        {
            if (NewActionClick != null)
                NewActionClick(this, e);
        }

        private void HandleListChanged(object sender, EventArgs e)
        {
            actions.UpdateActionsList();
        }

        /// <summary>
        /// Opens the action in the macro editor, detached from any mapping.
        /// </summary>
        private void EditAction(ProfileAction action)
        {
            EventController.Instance.Mapping = null;
            EventController.Instance.Action = action;
            EventController.Instance.RaiseOpenMacroEditor();
        }

        private void MarkActionsEdited()
        {
            EventController.Instance.EditedActions = true;
            EventController.Instance.SetEnableSaveCancelState(true);
            actions.UpdateActionsList();
        }

        private void HandleActionNew(object sender, ContextMenuController.ContextMenuEventArgs e)
        {
            if (EventController.Instance.Profile == null)
                return;
            ProfileAction action = new ProfileAction();
            action.ID = Guid.NewGuid();
            action.Name = EventController.Instance.Profile.Profile.GetUniqueActionName(new LString("{085eac11-53ee-4fdc-afa2-52b5a09ce493}", "New Action").Translated, action.ID, 50);
            action.State = ActionStateEnum.CUSTOM;
            action.ActionLists = new ActionListCollection();
            action.IsFresh = true;
            EventController.Instance.AddActionToProfileActionsIfFreshAndNotAddedYet(action);
            MarkActionsEdited();
            EditAction(action);
        }

        private void HandleActionCreateCopy(object sender, ContextMenuController.ContextMenuEventArgs e)
        {
            Action original = (Action)e.Object;
            ProfileAction copy = (ProfileAction)original.Clone();
            copy.ID = Guid.NewGuid();
            copy.Name = EventController.Instance.Profile.Profile.GetUniqueActionName(original.Name, copy.ID, 50);
            copy.State = ActionStateEnum.CUSTOM;
            copy.IsFresh = true;
            EventController.Instance.AddActionToProfileActionsIfFreshAndNotAddedYet(copy);
            MarkActionsEdited();
        }

        private void HandleActionEditInEditor(object sender, ContextMenuController.ContextMenuEventArgs e)
        {
            EditAction((ProfileAction)e.Object);
        }

        private void HandleActionRename(object sender, ContextMenuController.ContextMenuEventArgs e)
        {
            Action action = (Action)e.Object;
            string result = GlobalUIController.Instance.ShowMessageGetInput("Change Action Name",
                new LString("{9cd4b638-c926-4438-bf5d-a61daf997c8e}", "Rename").Translated, action.Name);
            if (result == null)
                return;
            action.Name = EventController.Instance.CheckActionName(result);
            action.IsDirty = true;
            MarkActionsEdited();
        }

        private void HandleActionDelete(object sender, ContextMenuController.ContextMenuEventArgs e)
        {
            Action action = (Action)e.Object;
            string message = string.Format(new LString("{823c36bf-042a-48ed-8ab7-9cb271f5c73a}", "Delete").Translated + " '{0}'?", action.Name);
            if (IxreRia.BLManager.BLManager.ShowResultMessageBoxFromOtherThreadEvent2(message, WPFMessageBoxButtons.YesNo, WPFMessageBoxImage.Question) != WPFMessageBoxResult.Yes)
                return;
            action.IsDeleted = true;
            action.IsDirty = true;
            EventController.Instance.RaiseDeleteAction(action);
            MarkActionsEdited();
        }

        protected override void HandlePostBind(DomDocument document)
        {
            actions.Click += HandleActionsClick;
            newAction.Click += HandleNewActionClick;
            EventController.Instance.ProfileChanged += HandleListChanged;
            EventController.Instance.ActionListChanged += HandleListChanged;
            EventController.Instance.ActionNameChanged += HandleListChanged;
            ContextMenuController.Instance.OnActionNew += HandleActionNew;
            ContextMenuController.Instance.OnActionCreateCopy += HandleActionCreateCopy;
            ContextMenuController.Instance.OnActionEditInEditor += HandleActionEditInEditor;
            ContextMenuController.Instance.OnActionRename += HandleActionRename;
            ContextMenuController.Instance.OnActionDelete += HandleActionDelete;
        }

        public void UnregisterEvents()
        {
            EventController.Instance.ProfileChanged -= HandleListChanged;
            EventController.Instance.ActionListChanged -= HandleListChanged;
            EventController.Instance.ActionNameChanged -= HandleListChanged;
            ContextMenuController.Instance.OnActionNew -= HandleActionNew;
            ContextMenuController.Instance.OnActionCreateCopy -= HandleActionCreateCopy;
            ContextMenuController.Instance.OnActionEditInEditor -= HandleActionEditInEditor;
            ContextMenuController.Instance.OnActionRename -= HandleActionRename;
            ContextMenuController.Instance.OnActionDelete -= HandleActionDelete;
        }

        protected override void Bind(DomDocument document)
        {
            base.Bind(document);
            actions = this.AddRequiredField<ActionsPanel>(document, bound, "ActionsPanel", "actions");
            newAction = this.AddRequiredField<ButtonWithLabel>(document, bound, "ButtonWithLabel", "newAction");
            HandlePostBind(document);
        }
    }

    /// <summary>
    /// The list of the current profile's actions: keyboard keys, mouse buttons, macros, then the
    /// user's own actions.
    /// </summary>
    public class ActionsPanel : ListBox
    {
        /// <summary>
        /// One action row; data-type "ActionsListItem" and data-id let the context menu find the
        /// action. A press and release on it go to the drag-and-drop controller, as the mapping
        /// buttons do, so the action can be dropped on a mapping.
        /// </summary>
        public class ActionsListItem : ListBox.ListItem
        {
            private DomEventRedirect _mouseDown;
            private DomEventRedirect _mouseUp;

            public ActionsListItem(DomElement bound, Action action, int index)
                : base(bound, action.Name, action, index)
            {
                ActionItem = action;
                _mouseDown = new DomEventRedirect((s, e) => EventController.Instance.DragDrop.MouseDown(GlobalUIController.Instance.GetCurrentMouseLocation(), ActionItem, null));
                _mouseUp = new DomEventRedirect((s, e) => EventController.Instance.DragDrop.MouseUp(ActionItem, null));
            }

            public Action ActionItem { get; private set; }

            protected override void Bind(DomDocument document)
            {
                DomElement text = document.CreateElement("p");
                text.SetAttribute(DataIdString, ActionItem.ID.ToString());
                text.SetAttribute(DataTypeString, "ActionsListItem");
                text.AppendChild(document.CreateTextNode(_string));
                Bound.AppendChild(text);
                Bound.AddEventListener("click", _click, true);
                Bound.AddEventListener("mousedown", _mouseDown, true);
                Bound.AddEventListener("mouseup", _mouseUp, true);
            }
        }

        private DomDocument _Document;

        public ActionsPanel(DomElement bound)
            : base(bound)
        {
        }

        public void UpdateActionsList()
        {
            ClearList();
            if (_Document == null || EventController.Instance.Profile == null)
                return;
            Profile profile = EventController.Instance.Profile.Profile;
            List<Action> all = new List<Action>();
            all.AddRange(profile.GetSingleKeyKeyboardActions());
            all.AddRange(profile.GetSingleKeyMouseActions());
            all.AddRange(profile.GetMacroActions());
            all.AddRange(profile.GetCustomActions());
            foreach (Action action in all)
            {
                DomElement element = _Document.CreateElement("div");
                ActionsListItem item = new ActionsListItem(element, action, _items.Count);
                item.SetTypeAndName("ListItem", MakeUniqueChildName<ListItem>("ListItem"));
                item.Bound.SetAttribute(DataIdString, action.ID.ToString());
                item.Bound.SetAttribute("class", "item-action");
                item.BindControl(_Document);
                Bound.AppendChild(element);
                item.Click += OnClick;
                _items.Add(item);
            }
        }

        protected override void Bind(DomDocument document)
        {
            base.Bind(document);
            _Document = document;
        }
    }
}
