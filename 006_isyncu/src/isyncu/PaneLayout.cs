namespace isyncu
{
	/// <summary>
	/// Pane layout definitions
	/// </summary>
	public enum PaneLayout {
		/// <summary>
		/// Explicit values keep any stored numbers stable if members are reordered.
		/// </summary>
		edit=0,	add_local=1, add_remote=2
	};
}
