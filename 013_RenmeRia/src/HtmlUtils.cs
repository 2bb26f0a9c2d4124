using System;
using MonoMac.Foundation;
using MonoMac.WebKit;
using System.IO;
using System.Diagnostics;
using RenmeRia.HtmlControls;
using System.Reflection;
using Localization;

namespace RenmeRia {
    public static class HtmlUtils {
        private static string _PregeneratedString = string.Empty;

        public static string GetAllHTML(WebView mainWebView) {
            DomNodeList htmlList = mainWebView.MainFrameDocument.GetElementsByTagName("html");
            // Index 0 is the document's root html element; OuterHTML includes that root tag
            // itself.
            DomHtmlElement htmlMain = (DomHtmlElement)htmlList[0];
            string htmlOut = htmlMain.OuterHTML;
            return htmlOut;
        }

        public static  string MakeUnique(string path, string fn, string ext) {
            string baseName = string.Format("{0}.{1}", fn, ext);
            string fullpath = Path.Combine(path, baseName);
            int count = 0;
            while(File.Exists(fullpath)) {
                // The first candidate has no number; later ones append a counter starting at 0.
                // Example: if skin.html exists, skin0.html is tried, then skin1.html.
                baseName = string.Format("{0}{2}.{1}", fn, ext, count);
                fullpath = Path.Combine(path, baseName);
                count++;
            }
            return fullpath;
        }
        public static void DumpHtmlToFileAndOpenBrowser(WebView mainWebView, string name) {
            string htmlOut = HtmlUtils.GetAllHTML(mainWebView);
            string path = SkinsController.GetSkinFilePath("");
            string fullpath = MakeUnique(path, name, "html");
            try {
                // Errors from writing the file or launching the viewer are swallowed, so this call
                // never throws.
                File.WriteAllText(fullpath, htmlOut);
                // The "open" command hands the file to the system's default handler for .html.
                System.Diagnostics.Process.Start("open", fullpath);
            } catch { 
            }
        }

        //Returns NSObject - either a Node type (for we are looking for the style?) or 
        //string/number for other attributes
        public static T GetAttributeValueJSByID<T>(DomNode bound, string id, string attrib) where T : NSObject {
            try {
                T value = null;
                try {

                    // The id is placed inside single quotes and attrib is appended as raw script,
                    // so attrib may be a property chain such as style or value. The id is not
                    // escaped, so it must not contain a single quote.
                    string command = string.Format("window.document.getElementById('{0}').{1}", id, attrib);

                    // The result type depends on the property. A style property comes back as a
                    // DomCssStyleDeclaration; text and numbers come back as NSString or NSNumber.
                    // The branches below convert between these only for the NSString and NSNumber
                    // targets.
                    NSObject objValue = bound.EvaluateWebScript(command);
                    //NEW WAY special case to Cast node objects into strings
                    if (objValue is DomCssStyleDeclaration) {
                        DomCssStyleDeclaration domStyleValue = objValue as DomCssStyleDeclaration;
                        if (domStyleValue != null && typeof(T) == typeof(NSString)) {
                            string cssText = domStyleValue.CssText;
                            NSString str = new NSString(cssText);
                            NSObject obStr = str;
                            // When a string is requested for a style object, the declaration's
                            // CssText is returned instead of the node itself.
                            value = (T)obStr;
                            return value;
                        }
                    } else if (objValue is NSString) {
                        if (typeof(T) == typeof(NSNumber)) {  //if user wants a NSString to be converted to a NSNumber
                            // Only whole integers parse. A value such as "12px" or "1.5" makes
                            // int.Parse throw; the inner catch swallows that and the method
                            // returns null.
                            objValue = new NSNumber(int.Parse((NSString)objValue));
                        }
                    } else if (typeof(T) == typeof(NSString) && objValue is NSNumber) {
                        //if we have a NSNumber, they are looking for a string
                        //convert to a NSString
                        NSNumber numb = (NSNumber)objValue;
                        // The number is truncated to int before formatting, so 2.7 is returned as
                        // "2".
                        int val = (int)numb;
                        string strval = val.ToString();
                        NSString strobj = (NSString)strval;
                        return (T)(NSObject)strobj;
                    }
                    // For any other combination the value is kept only if it is already a T;
                    // otherwise null is returned rather than throwing.
                    if (objValue is T)
                        value = (T)objValue;
                }
                catch { }
                return value;
            }
            catch {
                throw new Exception("Failed to get value");
            }
        }

        public static void SetStringAttributeValueJSByID(DomElement bound, string id, string attrib, string val) {
            // Backslashes are doubled before quotes are escaped. If the order were reversed, the
            // backslash added for each quote would be doubled too. Example: a'b\ becomes a\'b\\
            // inside the '...' literal.
            string tmpStr = val.Replace(@"\", @"\\").Replace("'", @"\'").Replace("\r", @"\r").Replace("\n", @"\n");
            string command = string.Format("window.document.getElementById('{0}').{1}='{2}'", id, attrib, tmpStr);
            NSObject idNode = bound.EvaluateWebScript(command);
            NSLogWrapper.Log(idNode);
        }


        /*/Function Name        : SetStringAttributeValueJSByIDViaSetAttribute/
        /Description          : Alternative method to SetStringAttributeValueJSByID, using setAttribute.
        /Parameters           : bound, ID of element, attribute and its value.
        /Returns              : Nothing
         */
        public static void SetStringAttributeValueJSByIDViaSetAttribute(DomElement bound, string id, string attrib, string val) {
            string tmpStr = val.Replace(@"\", @"\\").Replace("'", @"\'");
            string command = string.Format("window.document.getElementById('{0}').setAttribute('{1}','{2}');", id, attrib, tmpStr);

            // The value is read before and after the write, but neither result is used by this
            // method.
            string originalString = GetStringAttributeValueJSByID(bound, id, attrib);
            NSObject idNode = bound.EvaluateWebScript(command);
            NSLogWrapper.Log(idNode);


            string newString = GetStringAttributeValueJSByID(bound, id, attrib);
        }

        /*/Function Name        : BeginSetStringAttributeValueJSByID/
        /Description          : Clears the string _PregeneratedString.
        /Parameters           : Nothing
        /Returns              : Nothing
         */
        public static void BeginSetStringAttributeValueJSByID() {
            // Call this before queuing a batch, so statements left over from an earlier failed
            // commit are not re-sent.
            _PregeneratedString = string.Empty;
        }

        /*/Function Name        : AddSetStringAttributeValueJSByID/
        /Description          : Setting a String Attribute Value by JS.
        /Parameters           : id, attribute and string val.
        /Returns              : Nothing
         */
        public static void AddSetStringAttributeValueJSByID(string id, string attrib, string val) {
            string tmpStr = val.Replace(@"\", @"\\").Replace("'", @"\'");
            string command = string.Format("window.document.getElementById('{0}').{1}='{2}';", id, attrib, tmpStr);
            // Each statement ends in ';' so the concatenated batch runs as one script. The batch
            // is a single static buffer shared by every caller until it is committed or reset.
            _PregeneratedString = _PregeneratedString + command;
        }

        /*/Function Name        : CommitStringAttributeValueJSByID/
        /Description          : Evaluates the accumulated script and clears it on success.
        /Parameters           : bound
        /Returns              : Nothing
         */
        public static void CommitStringAttributeValueJSByID(DomElement bound) {
            try {
                // The buffer is cleared only after the evaluation succeeds. If it throws, the same
                // statements stay queued and run again with the next Commit, unless Begin is
                // called first.
                bound.EvaluateWebScript(_PregeneratedString);
                _PregeneratedString = string.Empty;
            } 
            catch { 
            
            }
        }

        public static void SetStringAttributeValueJS(DomElement bound, string tag, string attrib, string val) {
            string tmpStr = val.Replace(@"\", @"\\").Replace("'", @"\'");
            // Here tag is a property path on window.document rather than an element id.
            string command = string.Format("window.document.{0}.{1}='{2}'", tag, attrib, tmpStr);
            NSObject idNode = bound.EvaluateWebScript(command);
            NSLogWrapper.Log(idNode);

        }

        public static string GetStringAttributeValueJSByID(this DomNode bound, string id, string attrib) {
            try {
                // Any failure, a null element, or a value that is neither a string, a number nor a
                // style yields an empty string.
                NSString value = GetAttributeValueJSByID<NSString>(bound, id, attrib);
                string res = (string)value;
                return res;
            } catch { }
            return "";
        }

        public static int TryGetIntAttributeValueJSByID(DomNode bound, string id, string attrib, int returnDefault) {
            try {
                NSNumber value = GetAttributeValueJSByID<NSNumber>(bound, id, attrib);
                // A null result throws NullReferenceException here, which is caught and turns into
                // returnDefault.
                int res = value.IntValue;
                return res;
            } catch { }
            return returnDefault;
        }

        public static int GetIntAttributeValueJSByID(this DomNode bound, string id, string attrib) {
            try {
                NSNumber value = GetAttributeValueJSByID<NSNumber>(bound, id, attrib);
                int res = value.IntValue;
                return res;
            } catch { }
            // This is reached only when the lookup or conversion failed, including a null result.
            throw new Exception(string.Format("GetIntAttributeValueJSByID: Failed to get int value ID:{0} Att: {1}", id, attrib));
        }

        public static bool GetBoolAttributeValueJSByID(DomNode bound, string id, string attrib) {
            try {
                NSNumber value = GetAttributeValueJSByID<NSNumber>(bound, id, attrib);
                // An NSNumber of 0 maps to true and any other value to false.
                bool res = ((int)value) == 0 ? true : false;
                return res;
            } catch { }
            throw new Exception(string.Format("GetBoolAttributeValueJSByID: Failed to get int value ID:{0} Att: {1}", id, attrib));
        }

        public static void SetAttributeValueJSByID(this DomElement bound, string id, string attrib, string val) {
            // val is inserted unquoted and unescaped, so the caller must pass a valid script
            // expression; for text, that means including the quotes.
            string command = string.Format("window.document.getElementById('{0}').{1}={2}", id, attrib, val);

            string originalString = GetStringAttributeValueJSByID(bound, id, attrib);
            NSObject idNode = bound.EvaluateWebScript(command);
            NSLogWrapper.Log(idNode);

            string newString = GetStringAttributeValueJSByID(bound, id, attrib);
        }

        /// <summary>
        /// Calls the JavaScript function with the given parameter found by an ID.
        /// </summary>
        /// <param name="bound"></param>
        /// <param name="id"></param>
        /// <param name="function"></param>
        /// <param name="param"></param>
        public static NSObject CallFunctionJSByID(DomNode bound, string id, string function, string param) {
            try {
                // param is inserted verbatim between the parentheses, so string arguments must
                // arrive already quoted. An empty param produces a call with no arguments.
                string command = string.Format("window.document.getElementById('{0}').{1}({2})", id, function, param);
                NSObject objRet = bound.EvaluateWebScript(command);
                return objRet;
            } catch{ }
            // Both a script failure and a missing element give null, so callers cannot tell them
            // apart.
            return null;
        }

        /// <summary>
        /// Calls the JavaScript function with no parameters found by an ID.
        /// </summary>
        /// <param name="bound"></param>
        /// <param name="id"></param>
        /// <param name="function"></param>
        public static NSObject CallFunctionJSByID(DomNode bound, string id, string function) {
            return CallFunctionJSByID(bound, id, function, string.Empty);
        }
        public static NSObject GetElementById(DomNode bound, string id) {
            try {
                string command = string.Format("window.document.getElementById('{0}');", id);
                NSObject objRet = bound.EvaluateWebScript(command);
                return objRet;
            } catch { }
            return null;
        }
        /// <summary>
        /// Calls the JavaScript function with the given parameter.
        /// </summary>
        /// <param name="bound"></param>
        /// <param name="function"></param>
        /// <param name="param"></param>
        public static void CallFunctionJS(DomNode bound, string function, string param) {
            try {
                string command = string.Format("{0}({1})", function, param);
                bound.EvaluateWebScript(command);
            } catch { }
        }

        /// <summary>
        /// Call function in JS with no parameters.
        /// </summary>
        /// <param name="bound"></param>
        /// <param name="function"></param>
        public static void CallFunctionJS(DomNode bound, string function) {
            HtmlUtils.CallFunctionJS(bound, function, string.Empty);
        }

        public static void SetKeyUpValueJS(DomElement bound) {
            //need to set the onkeyup to call our setKeyUpValue function
            bound.SetAttribute("onkeyup", "setKeyUpValue(event)");
        }

        public static int GetKeyUpValueJS(DomElement bound) {
            // This reads the value stored by the page's setKeyUpValue handler, which
            // SetKeyUpValueJS wires to onkeyup.
            NSObject objRet = bound.EvaluateWebScript("getKeyUpValue()");
            NSNumber number = objRet as NSNumber;
            if (number == null) {
                // int.MaxValue is the sentinel for "no numeric value available".
                return int.MaxValue;
            }
            return number.IntValue;
        }

        public static bool IsOfType(string firstType, string secondType) {
            // The match is exact, or on the last dotted segment. Example: "Button" matches
            // "Button" and "Ui.Button", but not "MyButton".
            if (secondType != firstType && !secondType.EndsWith(string.Format(".{0}", firstType)))
                return false;

            return true;
        }

        public static bool IsOfSubType(string baseType, string topType) {
            // The match is exact, or on a dotted prefix. Example: "Ui" matches "Ui" and
            // "Ui.Button", but not "UiX".
            if (topType != baseType && !topType.StartsWith(string.Format("{0}.", baseType)))
                return false;

            return true;
        }


        /*/Function Name        : FindBoundNode/
        /Description          : Recursive search for a particular node
        /Parameters           : Bound, type and Name
        /Returns              : Node
         */
        public static DomElement FindBoundNode(DomNode bound, string type, string name) {
            // The search is depth-first, and descendants are checked before the node itself, so
            // the deepest matching element wins. The bound node is never tested.
            foreach (DomNode inner in bound.ChildNodes) {
                DomElement result = FindBoundNode(inner, type, name);
                if (result != null)
                    return result;
                DomElement innerElement = inner as DomElement;
                if (innerElement == null)
                    continue;
               string innerType = innerElement.GetAttribute("data-type");
                // An element without data-type matches only when no type is requested.
                if (string.IsNullOrEmpty(innerType)) {
                    if (!string.IsNullOrEmpty(type))
                        continue;
                } else if (!HtmlUtils.IsOfType(type, innerType))
                    continue;
                string innerName = innerElement.GetAttribute("data-name");
                // Likewise, an element without data-name matches only an empty name; otherwise the
                // names must be equal, case-sensitively.
                if (string.IsNullOrEmpty(innerName)) {
                    if (!string.IsNullOrEmpty(name))
                        continue;
                } else if (innerName != name)
                    continue;

                return innerElement;
            }
            return null;
        }

        /*/Function Name        : TryCreateField/
        /Description          : Creates a HTML Element control if the Node is not NULL.
        /Parameters           : document, bound, type and name.
        /Returns              : Control
         */
        public static TControl TryCreateField<TControl>(DomDocument document, DomElement bound, string type, string name) where TControl : Control {
            DomElement boundNode = FindBoundNode(bound, type, name);
            // Returns null instead of throwing when no tagged element exists.
            return boundNode == null ? null : CreateField<TControl>(boundNode, type);
        }

        /*/Function Name        : CreateField/
        /Description          : Create a HTML control.
        /Parameters           : document, bound, type and name.
        /Returns              : Control
         */
        public static TControl CreateField<TControl>(DomDocument document, DomElement bound, string type, string name) where TControl : Control {
            DomElement boundNode = FindBoundNode(bound, type, name);
            if (boundNode == null)
                throw new Exception((new LString("e8a3cbcd-ab8c-466f-b5ad-c9b467254cb3", "HTML node not found for item: ")).Translated + name);
            return CreateField<TControl>(boundNode, type);
        }

        /*/Function Name        : CreateField/
        /Description          : Find constructor and invoke it by passing the boundNode.
        /Parameters           : boundNode, type.
        /Returns              : Control
         */
        private static TControl CreateField<TControl>(DomElement boundNode, string type) where TControl : Control {
            ConstructorInfo constructor = GetConstructorOnlyWithDomElementParameter<TControl>();
            // Each call builds a new control around the found element.
            TControl returnControl = (TControl)constructor.Invoke(new object[] { boundNode });

            return returnControl;
        }

        /*/Function Name        : GetConstructorOnlyWithDomElementParameter/
        /Description          : Find the constructor of the object of type TControl and if the parameters match DomElement, then return the Constructor type info.
        /Parameters           : No Parameters
        /Returns              : ConstructorInfo
         */
        private static ConstructorInfo GetConstructorOnlyWithDomElementParameter<TControl>() where TControl : Control {
            Type type = typeof(TControl);
            // GetConstructors returns only public instance constructors. A control type must
            // therefore declare a public constructor taking exactly one DomElement, or the
            // exception below is thrown.
            foreach (ConstructorInfo constructor in type.GetConstructors()) {
                ParameterInfo[] param = constructor.GetParameters();
                // The parameter type must be DomElement exactly; a constructor taking a subclass
                // or DomNode is not accepted.
                if (param.Length == 1 && param[0].ParameterType == typeof(DomElement))
                    return constructor;
            }

            throw new Exception((new LString("d52d9789-927c-4a7c-8672-ca04055ecaa2", "Constructor for type not found: ")).Translated + type);
        }
    }
}
