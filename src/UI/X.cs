namespace UI
{
	/// <summary>
	/// Resources folders of the game's data files.
	/// </summary>
	public static class X
	{
		/// <summary>
		/// Resources folder of the XML tables; a table's own path follows it.
		/// </summary>
		public const string XML = "XML/";
	}
}
