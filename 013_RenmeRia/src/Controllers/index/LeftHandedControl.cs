namespace RenmeRia.Controllers.index
{
    using System;

    using MonoMac.WebKit;

    using RenmeRia.HtmlControls;

    /// <summary>
    /// Toggle-able checkbox-control for left-handed mode.
    /// </summary>
    public class LeftHandedControl : CustomPanel
    {
        Checkbox isLeftHanded;

        RenmeRia.HtmlControls.Label labelAutoGenLefthandedmode2;

        /// <summary>
        /// Initializes a new instance of the <see cref="LeftHandedControl"/> class.
        /// </summary>
        /// <param name="bound">
        /// A reference to the dom element to which the actions should be bound.
        /// </param>
        public LeftHandedControl(DomElement bound)
            : base(bound)
        {
        }

        /// <summary>
        /// The event for when the LHM checkbox has been clicked.
        /// </summary>
        public event EventHandler OnCheckedChanged;

        /// <summary>
        /// Called after the control's fields have been bound.
        /// </summary>
        /// <param name="document">
        /// A reference to the DOM document to with the control is bound.
        /// </param>
        protected override void HandlePostBind(DomDocument document)
        {
            // Relies on Bind having assigned isLeftHanded before post-bind runs.
            isLeftHanded.OnCheckedChanged += HandleIsLeftHandedOnCheckedChanged;
        }

        /// <summary>
        /// Handles toggle event of the left-handed mode checkbox.
        /// </summary>
        /// <param name="sender">
        /// The sender element.
        /// </param>
        /// <param name="e">
        /// The event parameters.
        /// </param>
        void HandleIsLeftHandedOnCheckedChanged(object sender, EventArgs e)
        {
            // The checkbox's own sender is forwarded, so listeners see the checkbox rather than
            // this panel.
            if (OnCheckedChanged != null)
            {
                OnCheckedChanged(sender, e);
            }
        }

        /// <summary>
        /// Setter for toggle LHM checkbox.
        /// </summary>
        /// <param name="checkedCheckbox">
        /// Whether the checkbox should be checked.
        /// </param>
        public void setCheckbox(bool checkedCheckbox)
        {
            // Setting the checkbox from code may raise OnCheckedChanged, since nothing here
            // suppresses it.
            isLeftHanded.IsChecked = checkedCheckbox;
        }

		protected override void Bind(DomDocument document)
		{
			base.Bind(document);

            // Field order matters only in that both must be set before HandlePostBind subscribes.
            isLeftHanded = AddRequiredField<Checkbox>(document, bound, "Checkbox", "isLeftHanded");
			labelAutoGenLefthandedmode2 = AddRequiredField<RenmeRia.HtmlControls.Label>(document, bound, "Label", "labelAutoGenLefthandedmode2");

			HandlePostBind(document);
		}
    }
}
