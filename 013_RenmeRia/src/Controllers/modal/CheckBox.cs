namespace RenmeRia.Controllers.modal
{
    using MonoMac.WebKit;

    using RenmeRia.HtmlControls;

    /// <summary>
    /// Checkbox controller class for the "dont show again" checkbox in modals.
    /// </summary>
    public class CheckBox : CustomPanel
    {
        /// <summary>
        /// The checkbox control for 'dontShowAgain'.
        /// </summary>
        Checkbox checkbox;

        /// <summary>
        /// The label of the checkbox.
        /// </summary>
        RenmeRia.HtmlControls.Label labelAutoGenDontshowitagain2;

        /// <summary>
        /// Initializes a new instance of the <see cref="CheckBox"/> class.
        /// </summary>
        /// <param name="bound">
        /// A reference to the dom element to which the actions should be bound.
        /// </param>
        public CheckBox(DomElement bound)
            : base(bound)
        {
        }

        /// <summary>
        /// Gets a reference to this control.
        /// </summary>
        public Checkbox Checkbox
        {
            get
            {
                return this.checkbox;
            }
        }

        /// <summary>
        /// Called when the control is bound to the DOM.
        /// </summary>
        /// <param name="document">
        /// A reference to the DOM document to with the control is bound.
        /// </param>
        protected override void Bind(DomDocument document)
        {
            base.Bind(document);

            // The page must contain elements with these ids inside the bound element, or the
            // required lookup fails.
            checkbox = AddRequiredField<Checkbox>(document, bound, "Checkbox", "checkbox");
            labelAutoGenDontshowitagain2 = AddRequiredField<RenmeRia.HtmlControls.Label>(
                document, bound, "Label", "labelAutoGenDontshowitagain2");

            // Post-bind runs after the fields are set so any subscription it makes sees the bound
            // controls.
            HandlePostBind(document);
        }
    }
}
