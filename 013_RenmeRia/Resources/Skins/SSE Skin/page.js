// Page functions the controllers call by name; they only change the page's look.
var macro_ids = ['recorder', 'application', 'text', 'disabled'];
var keyUpValue = null;
function beforeShowEvent() {}
function set_all_center_panel_height(h) {}
function setActionsContainerVisible(visible) {}
function attachMappingsEditorBottomFixToMainTabControlOnResize() {}
function setAreaHighlight(id, on) {}
function setElementClick(id, color) {}
function macro_switchid(id) {}
function setKeyUpValue(event) { keyUpValue = event.keyCode; }
function getKeyUpValue() { return keyUpValue; }
