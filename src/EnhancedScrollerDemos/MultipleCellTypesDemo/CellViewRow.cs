/*
 * Row cell that fills name, avatar and high score widgets from a RowData item.
 */
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;

namespace EnhancedScrollerDemos.MultipleCellTypesDemo
{
	public class CellViewRow : CellView
	{
		public Text userNameText;
		public Image userAvatarImage;
		public Text userHighScoreText;

		private RowData _rowData;

		public override void SetData(Data data)
		{
			base.SetData(data);

			_rowData = data as RowData;

			userNameText.text = _rowData.userName;
			userAvatarImage.sprite = Resources.Load<Sprite>(_rowData.userAvatarSpritePath);
			// The n0 format adds group separators with no decimals, so 1234567 shows as 1,234,567
			// under an English culture.
			userHighScoreText.text = string.Format("{0:n0}", _rowData.userHighScore);
		}
	}
}
