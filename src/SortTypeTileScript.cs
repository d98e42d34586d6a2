/*
 * Serves as a sort-option button that reports its ButtonIndex and an optional audio hook to its
 * owner, and swaps between a default and a selected background.
 */
using UnityEngine;


public class SortTypeTileScript : MonoBehaviour
{
  public delegate void OnClickDelegate(int _index);
  public OnClickDelegate OnClickCallback;
  public delegate void OnClickAudio();
  public OnClickAudio OnClickAudioCallback;


  public LORNETIAText SortName;
  public GameObject DefaultBG;
  public GameObject SelectedBG;
  /// <summary>
  /// Stays -1 until the owner assigns an index; OnClick passes on whatever value it holds.
  /// </summary>
  public int ButtonIndex = -1;
  void Start()
  {
  }

  public void SetSelected(bool selected)
  {
    DefaultBG.SetActive(!selected);
    SelectedBG.SetActive(selected);
  }

  public void OnClick()
  {
    if (OnClickCallback != null)
      OnClickCallback(ButtonIndex);
  }

  public void OnPlayAudio()
  {
    if (OnClickAudioCallback != null)
      OnClickAudioCallback();
  }
}
