/*
 * Wraps elements of a WebKit DOM as managed controls that C# code can drive. A Control is built
 * around one DomElement, and BindControl then gives it an id, registers it in ControlCache under
 * that id, reads its data-type and data-name attributes, and calls the virtual Bind so a subclass
 * can attach listeners or prepare the element. Most style, value and focus changes go through
 * HtmlUtils calls keyed by that id, so they need BindControl to have run first. Child lookup walks
 * the DOM, matches data-type against a managed type name, and resolves each match back to its
 * cached control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MonoMac.WebKit;
using IxreRia.BLManager.Entities;
using MonoMac.Foundation;
using MonoMac.AppKit;
using RenmeRia.Tools;

namespace RenmeRia.HtmlControls
{
    /// <summary>
    /// Relays five DOM mouse events to .NET events; each DOM event goes through its own
    /// DomEventRedirect into a private handler that raises the public event with a
    /// ControlEventHandlerArgs naming this button.
    /// </summary>
    public class Button : TranslatableControl
    {
        public event EventHandler<ControlEventHandlerArgs> Click;
        public event EventHandler<ControlEventHandlerArgs> MouseOver;
        public event EventHandler<ControlEventHandlerArgs> MouseOut;
        public event EventHandler<ControlEventHandlerArgs> MouseDown;
        public event EventHandler<ControlEventHandlerArgs> MouseUp;

        /// <summary>
        /// Created once in the constructor and handed to AddEventListener in Bind; each wraps
        /// exactly one of the private handlers below.
        /// </summary>
        private DomEventRedirect click;
        private DomEventRedirect mouseDown;
        private DomEventRedirect mouseUp;
        private DomEventRedirect mouseOver;
        private DomEventRedirect mouseOut;

        public Button(DomElement bound)
            : base(bound)
        {
            this.click = new DomEventRedirect(new EventHandler(OnClick));
            this.mouseOver = new DomEventRedirect(new EventHandler(OnMouseOver));
            this.mouseOut = new DomEventRedirect(new EventHandler(OnMouseOut));
            this.mouseDown = new DomEventRedirect(new EventHandler(OnMouseDown));
            this.mouseUp = new DomEventRedirect(new EventHandler(OnMouseUp));
        }

        /// <summary>
        /// The getter returns all text under the element, but the setter writes only the first
        /// child node, so that child must be a DomText or the assignment fails on a null reference.
        /// </summary>
        protected override string LocalizedValue
        {
            get
            {
                return bound.InnerText;
            }
            set
            {
                DomText text = bound.FirstChild as DomText;
                text.TextContent = value;
            }
        }

        public void SetForegroundColor(System.Drawing.Color color)
        {
            // Alpha is dropped: MakeColorString writes only red, green and blue, as #RRGGBB.
            HtmlUtils.SetStringAttributeValueJSByID(bound, Id, "style.color", MakeColorString(color));
        }

        public void SetBackgroundColor(System.Drawing.Color color)
        {
            HtmlUtils.SetStringAttributeValueJSByID(bound, Id, "style.background", MakeColorString(color));
        }

        public string InnerHTML
        {
            set
            {
                HtmlUtils.SetStringAttributeValueJSByID(bound, Id, "innerHTML", value);
            }
        }

        public string Value
        {
            get
            {
                return HtmlUtils.GetStringAttributeValueJSByID(bound, Id, "value");
            }
            set
            {
                HtmlUtils.SetStringAttributeValueJSByID(bound, Id, "value", value);
            }
        }

        /// <summary>
        /// Write-only: true gives the element focus through its JavaScript focus(), and false calls
        /// blur().
        /// </summary>
        public bool IsHighlighted
        {
            set
            {
                if (value)
                {
                    Focus();
                }
                else
                {
                    LoseFocus();
                }
            }
        }

        /// <summary>
        /// Pure mapping to a CSS cursor name that touches no DOM state: true gives "move", false
        /// gives "default".
        /// </summary>
        public string GetCursorText(bool cursorState)
        {
            string ret = "default";
            if (cursorState)
            {
                ret = "move";
            }

            return ret;
        }

#region Event Handling
        /// <summary>
        /// The DOM sender is passed on unchanged, but the args always name this Button rather than
        /// carrying the DOM event.
        /// </summary>
        private void OnClick(object sender, EventArgs e)
        {
            DomEventHandlerArgs de = e as DomEventHandlerArgs;

            if (Click != null)
                Click(sender, new ControlEventHandlerArgs(this));
        }

        private void OnMouseDown(object sender, EventArgs e)
        {
            if (MouseDown != null)
                MouseDown(sender, new ControlEventHandlerArgs(this));
        }

        private void OnMouseUp(object sender, EventArgs ea)
        {
            if (MouseUp != null)
                MouseUp(sender, new ControlEventHandlerArgs(this));
        }

        private void OnMouseOver(object sender, EventArgs e)
        {
            DomEventHandlerArgs de = e as DomEventHandlerArgs;

            if (MouseOver != null)
                MouseOver(sender, new ControlEventHandlerArgs(this));
        }

        private void OnMouseOut(object sender, EventArgs e)
        {
            DomEventHandlerArgs de = e as DomEventHandlerArgs;

            if (MouseOut != null)
                MouseOut(sender, new ControlEventHandlerArgs(this));
        }

        /// <summary>
        /// All five listeners are registered with useCapture true, so they fire in the DOM capture
        /// phase; base.Bind runs only after they are attached.
        /// </summary>
        protected override void Bind(DomDocument document)
        {
            bound.AddEventListener("click", this.click, true);
            bound.AddEventListener("mouseover", this.mouseOver, true);
            bound.AddEventListener("mouseout", this.mouseOut, true);
            bound.AddEventListener("mousedown", this.mouseDown, true);
            bound.AddEventListener("mouseup", this.mouseUp, true);
            base.Bind(document);
        }

#endregion
    }

    /// <summary>
    /// Base for every bound DOM wrapper; it keeps the element, its id, and the data-name and
    /// data-type values, and implements the binding sequence that subclasses extend through Bind.
    /// </summary>
    public abstract class Control : IBindable
    {
        #region Constructors

        /// <summary>
        /// Only stores the element; id, name and type stay null until BindControl runs.
        /// </summary>
        public Control(DomElement bound)
        {
            this.bound = bound;     
        }
        #endregion

        #region Public properties

        /// <summary>
        /// When true, showing the control clears style.display to "" so the stylesheet decides,
        /// instead of writing "inline" or "block".
        /// </summary>
        public bool DisplayAsClear
        {
            get
            {
                return this.displayAsClear;
            }
            set
            {
                this.displayAsClear = value;
            }
        }

        /// <summary>
        /// Compares by reference: returns true whenever the given element is not the bound
        /// element's current parent.
        /// </summary>
        public bool CheckHasBadParent(DomElement parent)
        {
            if (parent != bound.ParentElement)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only an inline style.display counts; an empty value reads as hidden. Examples: "" gives
        /// false, "block" gives true, "none" gives false.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                string result = HtmlUtils.GetStringAttributeValueJSByID(this.bound, this.id, "style.display");

                if (string.IsNullOrEmpty(result))
                    return false;

                if (result != "none")
                {
                    return true;
                }

                return false;  
            }
            set
            { 

                // All work runs on the main thread. An inline display seen here (any letter case)
                // latches IsInline to true, so hiding and then showing restores "inline" rather
                // than "block"; for example, "INLINE" is hidden as "none" and shown again as
                // "inline".
                NSApplication.SharedApplication.InvokeOnMainThread(delegate {

                    string result = HtmlUtils.GetStringAttributeValueJSByID(this.bound, this.id, "style.display");

                    if (result != null)
                        if (result.ToLower() == "inline")
                        {
                            if (!this.IsInline)
                                this.IsInline = true;
                        }

                    if (value)
                    {
                        if (this.displayAsClear)
                            HtmlUtils.SetStringAttributeValueJSByID(this.bound, this.id, "style.display", "");
                        else
                            HtmlUtils.SetStringAttributeValueJSByID(this.bound, this.id, "style.display", this.IsInline ? "inline" : "block");
                    }
                    else
                    {
                        HtmlUtils.SetStringAttributeValueJSByID(this.bound, this.id, "style.display", "none");
                    }
                });
            }
        }

        public bool IsEnabled
        {
            get
            {
                return HtmlUtils.GetBoolAttributeValueJSByID(bound, Id, "disabled");
            }
            set
            {
                // Writes the negation of value as a string, so IsEnabled = false sets disabled to
                // "true".
                HtmlUtils.SetAttributeValueJSByID(bound, Id, "disabled", GetBoolString(!value));
            }
        }

        /// <summary>
        /// Example: red 10, green 200, blue 255 formats as "#0AC8FF", two upper-case hex digits per
        /// channel.
        /// </summary>
        public static string MakeColorString(System.Drawing.Color color)
        {
            return String.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
        }

        private bool inLine = false;
        public bool IsInline
        {
            get { return this.inLine; }
            set { this.inLine = value; }
        }

        public float Opacity
        {
            set
            {
                // Invariant culture keeps the decimal point a '.', so 0.5f is always written as
                // "0.5" whatever the user's locale.
                HtmlUtils.SetStringAttributeValueJSByID(bound, Id, "style.opacity", value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        public void SetAttribute(string attributeName, string value)
        {
            bound.SetAttribute(attributeName, value);
        }

#endregion

#region Internal functions

        /// <summary>
        /// Writes the data-type and data-name attributes that BindNameAndType later reads back, and
        /// caches both values in fields.
        /// </summary>
        internal void SetTypeAndName(string type, string name)
        {
            SetType (type);
            SetName (name);
        }

        private void SetName(string name)
        {
            SetAttribute(DataNameString, name);
            this.name = name;
        }

        #endregion

#region Private members

        private string id;
        private string name;
		string type;
        private bool displayAsClear = false;

        private void SetType(string type)
		{
			SetAttribute(DataTypeString, type);
			this.type = type;
		}

        /// <summary>
        /// Missing and empty data-name both give null; the result is used only to build the error
        /// text in CheckChildNodes.
        /// </summary>
        private string GetName(DomElement domElement)
        {
            string s = domElement.GetAttribute(DataNameString);

            if (string.IsNullOrEmpty(s))
            {
                return null;
            }
            
            return s;
        }

#endregion

        public string GetBoolString(bool value)
        {
            return ((value == false) ? "false" : "true");            
        }
        
        public const string DataIdString = "data-id";
        public const string DataTypeString = "data-type";
        public const string DataNameString = "data-name";

        /// <summary>
        /// When recursive, each child's descendants are collected before the child itself, so the
        /// list comes out in post-order. Non-elements and elements without data-type are skipped; a
        /// match under HtmlUtils.IsOfSubType must have an id, be found in ControlCache, and cast to
        /// TControl, or an exception is thrown.
        /// </summary>
        private void CheckChildNodes<TControl>(string managedTypeName, List<TControl> items, DomNode bound, bool recursive) where TControl : Control
        {
            foreach (DomNode domNode in bound.ChildNodes)
            {
                if (recursive)
                    CheckChildNodes<TControl>(managedTypeName, items, domNode, recursive);
                
                if (!(domNode is DomElement))
                {
                    continue;
                }

                DomElement domElement = (DomElement)domNode;

                string value = domElement.GetAttribute(DataTypeString);

                if (value == null)
                {
                    continue;
                }

                if (!HtmlUtils.IsOfSubType(managedTypeName, value))
                {
                    continue;
                }

                string id = ControlCache.GetControlId(domElement);
                if (id == null)
                {
                    throw new Exception(string.Format("Control \"{0}\"->\"{1}\" has no id, but all should have one", value, GetName(domElement)));
                }

                Control control = ControlCache.GetControlById(id);

                if (control == null)
                {
                    throw new Exception(string.Format("Control \"{0}\" not found by id {1}", value, id));
                }

                TControl concrete = control as TControl;

                if (concrete == null)
                {
                    throw new Exception(string.Format("Control \"{0}\" by id {1}, type is invalid", value, id));
                }

                items.Add(concrete);
            }
        }

        /// <summary>
        /// Searches direct children only.
        /// </summary>
        public List<T> GetChildControlsList<T>(string managedTypeName) where T : Control
        {
            return GetChildControlsList<T>(managedTypeName, false);
        }
        
        public List<T> GetChildControlsList<T>(string managedTypeName, bool recursive) where T : Control 
        {
            List<T> list = new List<T>();

            CheckChildNodes (managedTypeName, list, bound, recursive);

            return list;
        }

        public string Id
        {
            get { return id; }
        }

#region IBindable Members

        internal DomElement Bound
        {
            get { return bound; }
        }

        protected DomElement bound;

        /// <summary>
        /// Keeps an existing HTML id or creates a GUID and writes it back to the element, then
        /// caches the control under that id, which the id-keyed HtmlUtils calls rely on.
        /// </summary>
        public void BindID(DomElement bound, DomDocument document)
        {
            string id = bound.GetAttribute("id");
            if (string.IsNullOrEmpty(id))
            {
                id = Guid.NewGuid().ToString();
                bound.SetAttribute("id", id);
            }
            this.id = id;

            ControlCache.Store(this.id, this);
        }

        public string Name
        {
            get { return name; }
		}

        public string Type
        {
			get { return type; }
        }

        /// <summary>
        /// An empty attribute is turned into null, so callers need only a null check.
        /// </summary>
        public string GetAttribute(string attributeName)
        {
            string attribute = bound.GetAttribute(attributeName);
            return string.IsNullOrEmpty(attribute) ? null : attribute;
        }

		/// <summary>
		/// The document body is named "body" and keeps a null type. Any other element must have
		/// data-type, and must have data-name unless its type is exactly "Label".
		/// </summary>
		public void BindNameAndType(DomElement bound, DomDocument document)
		{
            if (bound == document.body)
            {
                name = "body";
                return;
            }

			type = GetTypeAttribute();
			if (type == null)
			{
                throw new Exception(string.Format("Attribute {0} is not set", DataTypeString));
			}

			name = GetNameAttribute();
			if (name == null && type != "Label")
			{
                throw new Exception(string.Format("Attribute {0} is not set", DataNameString));
			}
		}

		string GetTypeAttribute()
		{
            return GetAttribute(DataTypeString);
		}

		string GetNameAttribute()
		{
            return GetAttribute(DataNameString);
		}

        /// <summary>
        /// Tries classType1, classType2 and so on until no direct child of that type has the
        /// candidate Name. Example: children named "Profile1" and "Profile2" give "Profile3"; a
        /// lone "Profile2" gives "Profile1".
        /// </summary>
        public string MakeUniqueChildName<T>(string classType) where T : Control
        {
            int nameCounter = 1;
            string unique = "";
            bool found = false;

            List<T> childControls = GetChildControlsList<T>(classType);

            //ensure profile name is unique, 
            do {
                unique = string.Format("{0}{1}", classType, nameCounter);
                found = true;

                foreach (T control in childControls)
                {
                    if (control.Name == unique)
                    {
                        found = false;
                        break;
                    }
                }
                
                if (found) {
                    break;
                }

                nameCounter++;
                
            } while (!found);

            return unique;
        }

        /// <summary>
        /// The id is bound first so the cache and id-keyed calls work. Name and type checks come
        /// next and may throw after the control is already cached; subclass Bind runs last.
        /// </summary>
        public void BindControl(DomDocument document)
        {
            BindID(bound, document);
            BindNameAndType(bound, document);
            Bind(document);
        }

#endregion

        protected virtual void Bind(DomDocument document)
        {

        }

        /// <summary>
        /// The field is bound right away, so the returned control is already cached and its
        /// subclass Bind has run.
        /// </summary>
        protected internal TControl AddRequiredField<TControl>(DomDocument document, DomElement bound, string type, string name) where TControl : Control 
        {
            var c = HtmlUtils.CreateField<TControl>(document, bound, type, name);
            c.BindControl(document);
            return c;
        }

        /// <summary>
        /// When TryCreateField gives null, null is returned without any binding.
        /// </summary>
        protected TControl TryAddOptionalField<TControl>(DomDocument document, DomElement bound, string type, string name) where TControl : Control 
        {
            var c = HtmlUtils.TryCreateField<TControl>(document, bound, type, name);
            if (c != null)
            {
                c.BindControl(document);
            }
            return c;
        }

        protected virtual void HandlePostBind(DomDocument document)
        {
        }

        /// <summary>
        /// OrderBy is a stable sort, so mappings with equal names keep their layer order; the
        /// result is evaluated lazily each time it is enumerated, and only layer 0 is used.
        /// </summary>
        protected IEnumerable<Mapping> GetSortedBaseLayerMappings(MasterProfile masterProfile)
        {
            Mappings mappings = masterProfile.Profile.Layers[0];

            //sort mappings by device name or action name
            //sort - must be stable for the same name, so we don't pop and push items in it
            return mappings.OrderBy(mapping => GetMappingName(mapping), new AlphanumComparer());
        }

        /// <summary>
        /// A mapping whose parent is a Profile takes the name of the hotspot at its HotspotID in
        /// the device picture; any other mapping takes its action's name.
        /// </summary>
        string GetMappingName(Mapping mapping)
        {
            if (mapping.Parent is Profile)
            {
                Profile prof = (Profile)mapping.Parent;
                Hotspot hs = prof.Device.DevicePicture.Hotspots[mapping.HotspotID];

                return hs.Name;
            }
            return mapping.Action.Name;
        }

        #region Common control functions

        public void Focus()
        {
            HtmlUtils.CallFunctionJSByID(bound, Id, "focus");
        }

        public void LoseFocus()
        {
            HtmlUtils.CallFunctionJSByID(bound, Id, "blur");
        }

        #endregion
    }

    /// <summary>
    /// Bind is overridden to do nothing, so binding a panel only sets its id, name and type.
    /// </summary>
    public class CustomPanel : Control
    {
        public CustomPanel(DomElement bound)
            : base(bound)
        {

        }

        protected override void Bind(DomDocument document)
        {
        }
    }

    /// <summary>
    /// A text element whose visible text is its first text node; Bind makes sure such a node
    /// exists.
    /// </summary>
    public class Label : TranslatableControl
    {
        public enum WordBreak
        {
            Normal,
            BreakAll,
            Hyphenate
        }

        public Label(
            DomElement bound) : 
                base(
                    bound)
        {
        }

        public void SetInnerText(string text)
        {
            HtmlUtils.SetStringAttributeValueJSByID(bound, Id, "innerText", text);
        }

        public void SetInnerHtml(string text)
        {
            HtmlUtils.SetStringAttributeValueJSByID(bound, Id, "innerHTML", text);
        }

        /// <summary>
        /// Normal selects the non-breaking class; BreakAll and Hyphenate both fall to the default
        /// branch, so they give the same class string.
        /// </summary>
        public static string BreakToVal(WordBreak how)
        {
            switch (how)
            {
                case WordBreak.Normal:
                    return "modalTextLabel dontBreakTextWords";
                default:
                    return "modalTextLabel breakTextWords";
            }
        }

        /// <summary>
        /// Replaces the whole class attribute, so any class set earlier is dropped.
        /// </summary>
        public void SetWordBreak(WordBreak how)
        {
            var newClass = BreakToVal(how);
            bound.SetAttribute("class", newClass);
        }

        protected override string LocalizedValue
        {
            get
            {
                return StringValue;
            }
            set
            {
                StringValue = value;
            }
        }

        /// <summary>
        /// The setter has the same precondition as Button's: the first child must be a DomText.
        /// </summary>
        public string StringValue
        {
            get
            {
                return bound.InnerText;
            }
            set
            {
                DomText text = bound.FirstChild as DomText;
                text.TextContent = value;
            }
        }

        /// <summary>
        /// An empty label gets a single-space text node so the StringValue setter has a node to
        /// write into; if the first child is an element, nothing is added.
        /// </summary>
        protected override void Bind(DomDocument document)
        {
            if (bound.FirstChild == null)
            {
                bound.AppendChild(document.CreateTextNode(" "));
            }

            base.Bind(document);
        }
    }
}
