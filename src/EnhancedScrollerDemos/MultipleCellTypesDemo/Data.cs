/*
 * Empty base data type with header, row and footer subtypes, which the matching cell views cast to
 * when data is set.
 */
using UnityEngine;

namespace EnhancedScrollerDemos.MultipleCellTypesDemo
{
	public class Data 
	{
	
	}

	public class HeaderData : Data
	{
		public string category;
	}

	public class RowData : Data
	{
		public string userName;
		public string userAvatarSpritePath;
		public ulong userHighScore;
	}

	public class FooterData : Data
	{
    
	}
}
