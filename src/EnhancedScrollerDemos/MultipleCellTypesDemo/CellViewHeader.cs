/*
 * Header cell showing a HeaderData item's category text.
 */
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;

namespace EnhancedScrollerDemos.MultipleCellTypesDemo
{
	public class CellViewHeader : CellView
	{
		public Text categoryText;

		private HeaderData _headerData;

		public override void SetData(Data data)
		{
			base.SetData(data);

			// Expects a HeaderData; any other Data type yields null here.
			_headerData = data as HeaderData;

			categoryText.text = _headerData.category;
		}
	}
}
