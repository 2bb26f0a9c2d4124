/*
 * Drives a tabbed view by pairing each tab button with the panel of the same Name, then using that
 * pairing to show tabs, mark the selected button and raise OnTabPanelActivate with the chosen
 * panel. The selected button is styled by switching its "class" attribute between "button-tab" and
 * "button-tab-selected". Bind must run first: it fills the news, buttons and panels fields and
 * then calls HandlePostBind, which builds the map and subscribes to EventController's ChangeTabs
 * and DeviceWillChange. _ActiveButton is the selection state shared by ShowTabs, the click handler
 * and both EventController handlers, and UnregisterEvents detaches from the singleton.
 */
namespace RenmeRia.Controllers.index {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Diagnostics;
    using MonoMac.Foundation;
    using MonoMac.WebKit;
    using RenmeRia;
    using RenmeRia.HtmlControls;
    
    
    /// <summary>
    /// Meets IEventsUser through UnregisterEvents, which undoes the two EventController
    /// subscriptions made in HandlePostBind.
    /// </summary>
    public class MainTabControl : CustomPanel, IEventsUser {
        
        private Button news;
        
        private MainTabControlButtons buttons;
        
        private MainTabControlPanels panels;
        
        private bool newsVisible = true;
        
        private Thread showButtonThread = null;
        
        /// <summary>
        /// Button that currently carries "button-tab-selected"; stays null until ShowTabs, a click
        /// or ChangeTabs selects one, and goes back to null when a device change begins.
        /// </summary>
        private Button _ActiveButton = null;

        /// <summary>
        /// Filled once in HandlePostBind with one entry per tab button; the click handler finds a
        /// panel by the exact Button instance it receives.
        /// </summary>
        private Dictionary<Button, CustomPanel> buttonsToPanels = new Dictionary<Button, CustomPanel>();

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="0", Justification="Generated code")]
public MainTabControl(DomElement bound) : 
                base(bound) {
        }
        
        /// <summary>
        /// Raised with the panel being activated wrapped in ControlEventHandlerArgs; subscribers
        /// read the panel from that argument.
        /// </summary>
        public event EventHandler<ControlEventHandlerArgs> OnTabPanelActivate;
        
        public void SetNewsButtonVisible(bool newsButtonVisible, bool delay) {
        }
        
        private void HandleOnNewsClick(object sender, EventArgs e) {
            // Runs the macOS "open" command with a fixed web address as its argument, so the page
            // opens outside the app.
            var startInfo = new ProcessStartInfo("open", "http://gearmaker.example/about#press-releases");
            Process.Start(startInfo);
        }
        
        /// <summary>
        /// Exact, case-sensitive linear search; an empty array gives false, and a null array throws
        /// once the foreach starts.
        /// </summary>
        public bool Contains(string name, string[] tabsToShow) {
            foreach (string item in tabsToShow) {
                if ((name == item)) {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Example: with tabs named mappings, properties and statistics and tabsToShow
        /// {"statistics","mappings"}, two buttons are shown and one hidden, every panel is hidden,
        /// and then the first matching entry met while enumerating becomes the one visible,
        /// selected panel.
        /// </summary>
        public void ShowTabs(string[] tabsToShow) {
            CustomPanel visiblePanel = null;
            Button visibleButton = null;
            foreach (KeyValuePair<Button, CustomPanel> buttonPanel in this.buttonsToPanels) {
                string buttonName = buttonPanel.Value.Name;
                if (this.Contains(buttonName, tabsToShow)) {
                    if ((visiblePanel == null)) {
                        visiblePanel = buttonPanel.Value;
                        visibleButton = buttonPanel.Key;
                    }
                    buttonPanel.Key.IsVisible = true;
                    // Matching panels are hidden too, so after the loop only the first match is
                    // made visible.
                    buttonPanel.Value.IsVisible = false;
                } else {
                    buttonPanel.Key.IsVisible = false;
                    buttonPanel.Value.IsVisible = false;
                }
            }
            // If no name matches, every button and panel stays hidden, no event fires and
            // _ActiveButton keeps its earlier value.
            if ((visiblePanel != null)) {
                visiblePanel.IsVisible = true;
                FireActiveTabChanged(visiblePanel);
                visibleButton.SetAttribute("class", "button-tab-selected");
                this._ActiveButton = visibleButton;
            }
        }
        
        private void FireActiveTabChanged(CustomPanel panel) {
            if ((this.OnTabPanelActivate != null)) {
                this.OnTabPanelActivate(this, new ControlEventHandlerArgs(panel));
            }
        }

        /// <summary>
        /// The args must carry a Button that is a key in the map, or a localized exception is
        /// thrown. This method does not change panel visibility; it raises OnTabPanelActivate and
        /// moves the selected style. The old button is reset before the new one is marked, so
        /// clicking the active tab still leaves it selected.
        /// </summary>
        public void HanlePanelButtonClicked(object sender, ControlEventHandlerArgs buttonClickArgs) {
            Button senderButton = buttonClickArgs.Ctl as Button;
            if ((senderButton == null)) {
                throw new Exception(new Localization.LString("fa1bc260-7bb5-4ee0-b40d-26b125ed4702", "Invalid control type for panel activation").Translated);
            }
            if ((this.buttonsToPanels.ContainsKey(senderButton) == false)) {
                throw new Exception(new Localization.LString("2cc7026b-3fa3-4ea6-baa8-e2d17dfd988c", "Button control not bound to panel").Translated);
            }
            CustomPanel selectedPanel = this.buttonsToPanels[senderButton];
            FireActiveTabChanged(selectedPanel);
            if ((_ActiveButton != null)) {
                _ActiveButton.SetAttribute("class", "button-tab");
            }
            senderButton.SetAttribute("class", "button-tab-selected");
            _ActiveButton = senderButton;
        }
        
        /// <summary>
        /// Returns the first visible panel met while enumerating the map, or null when none is
        /// visible or the map is still empty.
        /// </summary>
        public CustomPanel GetActivePanel() {
            foreach (CustomPanel panel in buttonsToPanels.Values) {
                if (panel.IsVisible) {
                    return panel;
                }
            }
            return null;
        }
        
        /// <summary>
        /// The button and panel lists must have equal counts, and every button must find a panel
        /// with the same Name, or a localized exception stops binding. Because the counts are
        /// equal, each panel also ends up paired, unless two buttons share one panel name.
        /// </summary>
        protected override void HandlePostBind(DomDocument document) {
            List<CustomPanel> panelList = this.panels.GetChildControlsList<CustomPanel>("CustomPanel");
            List<Button> buttonList = this.buttons.GetChildControlsList<Button>("Button");
            if ((panelList.Count != buttonList.Count)) {
                throw new Exception(new Localization.LString("79e41765-5e94-4500-8f66-562a1c6e2614", "Buttons count mismatch to panels").Translated);
            }
            foreach (Button button in buttonList) {
                button.IsInline = true;
                CustomPanel fPanel = null;
                foreach (CustomPanel panel in panelList) {
                    if ((panel.Name == button.Name)) {
                        fPanel = panel;
                        break;
                    }
                }
                // patch :/
                button.Click -= new EventHandler<ControlEventHandlerArgs>(this.HanlePanelButtonClicked);
                // Because the handler is removed first, a repeated bind leaves one subscription on
                // the button, not two. This happens before the panel check below, so a button that
                // triggers that exception still has its handler attached.
                button.Click += new EventHandler<ControlEventHandlerArgs>(this.HanlePanelButtonClicked);
                if ((fPanel == null)) {
                    throw new Exception(new Localization.LString("317c245e-bc8f-42f9-9399-2a3eb31bfcf2", "Panel not found for button in tab control").Translated);
                }
                // Add throws if the same button instance appears twice.
                this.buttonsToPanels.Add(button, fPanel);
            }
            this.news.Click += new EventHandler<ControlEventHandlerArgs>(this.HandleOnNewsClick);
            // The news button starts hidden once binding ends.
            this.news.IsVisible = false;
            // These subscriptions keep this control reachable from the singleton until
            // UnregisterEvents removes them.
            EventController.Instance.ChangeTabs += HandleEventControllerInstanceChangeTabs;
            EventController.Instance.DeviceWillChange += HandleEventControllerInstanceDeviceWillChange;
        }

        /// <summary>
        /// Clears only the selection styling; panel visibility and the map are untouched.
        /// </summary>
        private void HandleEventControllerInstanceDeviceWillChange(object sender, DeviceChangedEventArgs e) {
            if ((_ActiveButton != null)) {
                _ActiveButton.SetAttribute("class", "button-tab");
            }
            _ActiveButton = null;
        }
        
        /// <summary>
        /// Only visible buttons take part. For the one whose panel Name equals e.TabName, the panel
        /// is shown and the click path restyles the buttons and raises the event. Every other
        /// visible tab's panel is hidden. If the name belongs to a hidden tab or to no tab, all
        /// visible tabs' panels end up hidden and nothing is selected.
        /// </summary>
        private void HandleEventControllerInstanceChangeTabs(object sender, ChangeTabsEventArgs e) {
            foreach (KeyValuePair<Button, CustomPanel> buttonPanel in this.buttonsToPanels) {
                var tabName = buttonPanel.Value.Name;
                if (buttonPanel.Key.IsVisible && tabName == e.TabName) {
                    buttonPanel.Value.IsVisible = true;
                    // The control passes itself as sender; the click handler reads only the args.
                    this.HanlePanelButtonClicked(this, new ControlEventHandlerArgs(buttonPanel.Key));
                    this.FireActiveTabChanged(buttonPanel.Value);
                } else if (buttonPanel.Key.IsVisible) {
                    buttonPanel.Value.IsVisible = false;
                }
            }
        }

        public void UnregisterEvents() {
            EventController.Instance.ChangeTabs -= HandleEventControllerInstanceChangeTabs;
            EventController.Instance.DeviceWillChange -= HandleEventControllerInstanceDeviceWillChange;
        }

        /// <summary>
        /// The three fields must be set before HandlePostBind reads them, so that call comes last.
        /// </summary>
        protected override void Bind(DomDocument document) {
            base.Bind(document);
            this.news = this.AddRequiredField<Button>(document, this.bound, "Button", "news");
            this.buttons = this.AddRequiredField<MainTabControlButtons>(document, this.bound, "MainTabControlButtons", "buttons");
            this.panels = this.AddRequiredField<MainTabControlPanels>(document, this.bound, "MainTabControlPanels", "panels");
            this.HandlePostBind(document);
        }
    }
}
