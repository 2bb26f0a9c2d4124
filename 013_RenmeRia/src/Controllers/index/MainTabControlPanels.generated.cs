/*
 * Binds the content panels of the tab control from the wrapped DOM element. Bind runs base binding
 * first, then the seven required panels and one optional panel, then HandlePostBind.
 * MainTabControl gathers these children as CustomPanel and pairs each with the button of the same
 * Name, so every panel here needs a matching button in MainTabControlButtons.
 */
namespace RenmeRia.Controllers.index {
    using MonoMac.Foundation;
    using MonoMac.WebKit;
    using RenmeRia;
    using RenmeRia.HtmlControls;
    
    
    public class MainTabControlPanels : CustomPanel {
        
        private D3HSettings d3HSettings;
        
        private D3MSettings d3MSettings;
        
        private WoWGESettings wowGESettings;
        
        private WoWGEWSettings wowGEWSettings;
        
        private Properties properties;
        
        private Statistics statistics;
        
        private Mappings mappings;

        private FreeControllerSettings freeControllerSettings;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="0", Justification="Generated code")]
public MainTabControlPanels(DomElement bound) : 
                base(bound) {
        }
        
        /// <summary>
        /// Runs base binding before the fields and HandlePostBind last, the same order the other
        /// generated controls use.
        /// </summary>
        protected override void Bind(DomDocument document) {
            base.Bind(document);
            this.d3HSettings = this.AddRequiredField<D3HSettings>(document, this.bound, "D3HSettings", "d3HSettings");
            this.d3MSettings = this.AddRequiredField<D3MSettings>(document, this.bound, "D3MSettings", "d3MSettings");
            this.wowGESettings = this.AddRequiredField<WoWGESettings>(document, this.bound, "WoWGESettings", "wowGESettings");
            this.wowGEWSettings = this.AddRequiredField<WoWGEWSettings>(document, this.bound, "WoWGEWSettings", "wowGEWSettings");
            this.properties = this.AddRequiredField<Properties>(document, this.bound, "Properties", "properties");
            this.statistics = this.AddRequiredField<Statistics>(document, this.bound, "Statistics", "statistics");
            this.mappings = this.AddRequiredField<Mappings>(document, this.bound, "Mappings", "mappings");
            // Optional like its button in MainTabControlButtons. Binding only one of the pair
            // breaks the count check in MainTabControl.HandlePostBind.
            this.freeControllerSettings = this.TryAddOptionalField<FreeControllerSettings>(document, this.bound, "FreeControllerSettings", "freeControllerSettings");
            this.HandlePostBind(document);
        }
    }
}
