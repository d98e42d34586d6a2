/// <summary>
/// The content of a tooltip made from a prefab (UIToolTipController.Show with a prefab or prefab
/// name): the tooltip fills it from the screen info it was shown with.
/// </summary>
public interface UIToolTipScreen
{
	void Populate(UIScreen.ScreenInfo info);
}
