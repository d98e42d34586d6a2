/*
 * Footer cell that adds nothing to the base cell view's data handling.
 */
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;

namespace EnhancedScrollerDemos.MultipleCellTypesDemo
{
	public class CellViewFooter : CellView
	{
    
	}
}
