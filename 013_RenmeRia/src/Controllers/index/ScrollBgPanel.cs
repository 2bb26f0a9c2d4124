namespace RenmeRia.Controllers.index
{
    using MonoMac.WebKit;

    using IxreRia;

    using RenmeRia.HtmlControls;

	/// <summary>
    /// Scroll panel controller
    /// </summary>
    public class ScrollBgPanel : Control
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScrollBgPanel"/> class.
        /// </summary>
        /// <param name="bound">
        /// A reference to the dom element to which the actions should be bound.
        /// </param>
        public ScrollBgPanel(DomElement bound)
            : base(bound)
        {
        }

		protected override void Bind(DomDocument document)
        {
            base.Bind(document);
			// No child fields; the panel only exposes a width setter.
			HandlePostBind(document);
        }

		/// <summary>
        /// Synchronize scrollbar with the scrollbar background.
        /// </summary>
		public int Width
		{
			set
			{
				// Sets the inline style width, for example 73 becomes "73px".
				HtmlUtils.SetStringAttributeValueJSByID(
					this.Bound, 
					this.Id, 
					"style.width", 
					string.Format("{0}px", value.ToString()));
			}
		}
    }
}
