using UnityEngine;

namespace EnhancedScrollerDemos.SuperSimpleDemo
{
	/// <summary>
	/// A simple piece of data so the scroller can be populated by a data structure
	/// </summary>
	public class Data 
	{
		/// <summary>
		/// Text the cell view copies into its label.
		/// </summary>
		public string someText;
	}

}
