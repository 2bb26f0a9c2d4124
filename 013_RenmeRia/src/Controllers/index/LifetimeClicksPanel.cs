namespace RenmeRia.Controllers.index
{
    using System;

    using MonoMac.WebKit;

    using IxreRia;
    using IxreRia.Devices;

	using RenmeRia.HtmlControls;

	/// <summary>
    /// Controller for the lifetime clicks panel. It controls the behavior of the checkbox.
    /// </summary>
    public class LifetimeClicksPanel : Control
    {
		Checkbox lifetimeCheckBox;

		RenmeRia.HtmlControls.Label labelAutoGenLifetimeClicks2;

		/// <summary>
        /// Initializes a new instance of the <see cref="LifetimeClicksPanel"/> class.
        /// </summary>
        /// <param name="bound">
        /// A reference to the dom element to which the actions should be bound.
        /// </param>
        public LifetimeClicksPanel(DomElement bound)
            : base(bound)
        {
        }

		/// <summary>
        /// This is the event handler for when the checkbox state is changed.
        /// </summary>
		public event EventHandler CheckChanged;

		/// <summary>
        /// Gets or sets a value indicating whether the checkbox is enabled.
        /// </summary>
		public bool IsCheckboxEnabled
		{
			get
			{
				return this.lifetimeCheckBox.IsEnabled;
			}
			set
			{
				this.lifetimeCheckBox.IsEnabled = value;
			}
		}

        /// <summary>
        /// Gets or sets a value indicating whether the lifetime clicks checkbox is checked or not.
        /// </summary>
        /// <value>
        /// If true, it's checked, false otherwise
        /// </value>
		public bool IsCheckboxChecked
		{
			get
			{
				return this.lifetimeCheckBox.IsChecked;
			}
			set
			{
				this.lifetimeCheckBox.IsChecked = value;
			}
		}

        /// <summary>
        /// Called after the control's fields have been bound; subscribes to the checkbox changes.
        /// </summary>
		protected override void HandlePostBind(DomDocument document)
        {   
            // Requires Bind to have assigned lifetimeCheckBox first; called from the end of Bind.
            this.lifetimeCheckBox.OnCheckedChanged += HandleLifetimeCheckBoxOnCheckedChanged;
        }

        /// <summary>
        /// Called when the checkbox state changed.
        /// </summary>
        /// <param name="sender">
        /// Sender element.
        /// </param>
        /// <param name="e">
        /// Event parameters.
        /// </param>
		void HandleLifetimeCheckBoxOnCheckedChanged(object sender, EventArgs e)
		{
			// Unlike the left-handed control, this panel is passed as the sender.
			if (this.CheckChanged != null)
			{
				this.CheckChanged(this, e);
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

			this.lifetimeCheckBox = AddRequiredField<Checkbox>(document, bound, "Checkbox", "lifetimeCheckBox");
			this.labelAutoGenLifetimeClicks2 = AddRequiredField<RenmeRia.HtmlControls.Label>(document, bound, "Label", "labelAutoGenLifetimeClicks2");

			HandlePostBind(document);
		}
    }
}
