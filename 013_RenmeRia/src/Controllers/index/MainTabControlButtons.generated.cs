/*
 * Binds the tab-strip buttons from the wrapped DOM element and offers OnTabButtonPressed, raised
 * through FireButtonPressed with the pressed control. Bind runs base binding first, then seven
 * required buttons and one optional button, then HandlePostBind. MainTabControl collects these
 * children as Button and pairs each with the panel of the same Name.
 */
namespace RenmeRia.Controllers.index {
    using System;
    using MonoMac.Foundation;
    using MonoMac.WebKit;
    using RenmeRia;
    using RenmeRia.HtmlControls;
    
    
    public class MainTabControlButtons : CustomPanel {
        
        private Button mappings;
        
        private Button d3HSettings;
        
        private Button d3MSettings;
        
        private Button wowGESettings;
        
        private Button wowGEWSettings;
        
        private Button properties;
        
        private Button statistics;

        private Button freeControllerSettings;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="0", Justification="Generated code")]
public MainTabControlButtons(DomElement bound) : 
                base(bound) {
        }
        
        public event EventHandler<ControlEventHandlerArgs> OnTabButtonPressed;
        
        /// <summary>
        /// Does nothing when there are no subscribers; otherwise wraps the control in
        /// ControlEventHandlerArgs, with this strip as sender.
        /// </summary>
        private void FireButtonPressed(Control button) {
            if ((this.OnTabButtonPressed != null)) {
                this.OnTabButtonPressed(this, new ControlEventHandlerArgs(button));
            }
        }
        
        protected override void Bind(DomDocument document) {
            base.Bind(document);
            this.mappings = this.AddRequiredField<Button>(document, this.bound, "Button", "mappings");
            this.d3HSettings = this.AddRequiredField<Button>(document, this.bound, "Button", "d3HSettings");
            this.d3MSettings = this.AddRequiredField<Button>(document, this.bound, "Button", "d3MSettings");
            this.wowGESettings = this.AddRequiredField<Button>(document, this.bound, "Button", "wowGESettings");
            this.wowGEWSettings = this.AddRequiredField<Button>(document, this.bound, "Button", "wowGEWSettings");
            this.properties = this.AddRequiredField<Button>(document, this.bound, "Button", "properties");
            this.statistics = this.AddRequiredField<Button>(document, this.bound, "Button", "statistics");
            // The only button bound through the optional variant. Its panel in
            // MainTabControlPanels is optional as well, and MainTabControl requires the button and
            // panel counts to match, so both must be present or both absent.
            this.freeControllerSettings = this.TryAddOptionalField<Button>(document, this.bound, "Button", "freeControllerSettings");
            this.HandlePostBind(document);
        }
        
        /// <summary>
        /// Carries a single Button; Btn returns what the constructor received, with no null check.
        /// </summary>
        public class TabButtonPressedEventArgs : EventArgs {
            
            private Button button;
            
            public TabButtonPressedEventArgs(Button button) {
                this.button = button;
            }
            
            public Button Btn {
                get {
                    return this.button;
                }
            }
        }
    }
}
