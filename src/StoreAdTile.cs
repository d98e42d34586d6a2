/*
 * Store tile that sends its Button's clicks to the overridable TileClicked and can dim itself
 * while disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class StoreAdTile : StoreTile
{
    protected CanvasGroup canvasGroup;
    protected UnityEngine.UI.Button button;

    public virtual void TileClicked()
    {

    }

    public override void Setup(OnProcess process, int idx)
    {
        base.Setup(process, idx);

        // Button and CanvasGroup are looked up once here, so calling EnableButton before Setup
        // changes nothing.
        button = gameObject.GetComponent(typeof(UnityEngine.UI.Button)) as UnityEngine.UI.Button;
        if (button != null)
        {
            button.onClick.AddListener(new UnityEngine.Events.UnityAction(
                delegate ()
                {
                    this.TileClicked();
                }));
        }
        canvasGroup = gameObject.GetComponent(typeof(CanvasGroup)) as CanvasGroup;
    }

    public virtual void OnEnable()
    {

    }

    public virtual void OnDisable()
    {

    }

    public void EnableButton(bool b)
    {
        if (button != null)
            button.interactable = b;
        // Disabled tiles are drawn at half opacity and enabled ones fully opaque.
        if (canvasGroup != null)
            canvasGroup.alpha = (b == false ? 0.5f : 1f);
    }
}
