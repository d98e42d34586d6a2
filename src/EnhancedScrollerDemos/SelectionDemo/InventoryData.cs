namespace EnhancedScrollerDemos.SelectionDemo
{
	/// <summary>
	/// A demonstration of how to show selection in the scroller.
	/// The InventoryData is the data model for the scroller
	/// and holds whether the data is selected or not.
	/// </summary>
    public class InventoryData
    {
		/// <summary>
		/// Basic data points for the item
		/// </summary>
		public string itemName;
        public int itemCost;
        public int itemDamage;
        public int itemDefense;
        public int itemWeight;
	    public string itemDescription;
	    public string spritePath;

		/// <summary>
		/// Allows an external object to subscribe to selection events
		/// </summary>
		public SelectedChangedDelegate selectedChanged;

		private bool _selected; 

		/// <summary>
		/// Marks the data as selected.
		/// When the value changes, the selectedChanged delegate is called.
		/// </summary>
		public bool Selected
		{
			get
			{
				return _selected;
			}
			set
			{
				// Setting the same value again raises nothing, so listeners fire only on a real
				// change.
				if (_selected != value)
				{
					_selected = value;
					// Having no subscriber is allowed; the call is skipped when the delegate is
					// null.
					if (selectedChanged != null)
						selectedChanged(_selected);
				}
			}
		}
    }
}
