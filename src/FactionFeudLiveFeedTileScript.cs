/*
 * Queues battle results and plays them one after another on a looping ticker. AddToLiveFeed
 * appends each result to a list and starts the LiveFeedCo coroutine if it is not already running.
 * The coroutine then cycles through the list without end, showing portraits, names and war score,
 * followed by a victory or defeat sequence.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FactionFeudLiveFeedTileScript : MonoBehaviour 
{
	public Image AllyPortraitImg;
	public Image OppPortraitImg;

	public Text val_AllyName;
	public Text val_OppName;
	public Text val_WarScorePlus;

	[Header("Ticker Box Roots")]
	public GameObject TickerVictoryRoot;
	public GameObject TickerDefeatRoot;
	public GameObject TickerScoreRoot;

	[Header("Tweens")]
	public UITweenController ResetTween;
	public UITweenController ShowTween;
	public UITweenController HideTween;
	public UITweenController AllyDefeatedTween;
	public UITweenController OppDefeatedTween;
	public UITweenController TickerShowTween;
    public UITweenController TickerHideTween;

	private List<LiveFeedData> LiveFeedDataList = new List<LiveFeedData>();

	/// <summary>
	/// Starts at -1 so that the first pass of LiveFeedCo advances to index 0.
	/// </summary>
	int curLiveFeedIndex = -1;

	Coroutine liveFeedCo;

	void Start ()
	{
		ResetTween.Play ();
	}
		
	void Update () 
	{
		
	}

	public void AddToLiveFeed(string allyName, string oppName, string allyPortraitPath, string oppPortraitPath, bool isAllyWinner, int warScorePlus)
	{
		LiveFeedData liveFeedData = new LiveFeedData ();
		liveFeedData.allyName = allyName;
		liveFeedData.oppName = oppName;
		liveFeedData.allyPortraitPath = allyPortraitPath;
		liveFeedData.oppPortraitPath = oppPortraitPath;
		liveFeedData.isAllyWinner = isAllyWinner;
		liveFeedData.warScorePlus = warScorePlus;

		LiveFeedDataList.Add (liveFeedData);

		// Only one playback coroutine is started here. Entries added later are picked up on its
		// later cycles.
		if (liveFeedCo == null)
		{
			liveFeedCo = StartCoroutine (LiveFeedCo ());
		}
	}

	IEnumerator LiveFeedCo()
	{
		while (true) 
		{
			// Wraps around, so with 3 entries index 2 goes back to 0 and the entries replay in
			// order.
			if (curLiveFeedIndex + 1 < LiveFeedDataList.Count) 
			{
				curLiveFeedIndex++;
			} 
			else 
			{
				curLiveFeedIndex = 0;
			}

			if (LiveFeedDataList.Count > 0) 
			{
				ResetTween.Play ();
				yield return new WaitForSeconds (0.1f);

				LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage (LiveFeedDataList[curLiveFeedIndex].allyPortraitPath, AllyPortraitImg, null);
				LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage (LiveFeedDataList[curLiveFeedIndex].oppPortraitPath, OppPortraitImg, null);

				val_AllyName.text = LiveFeedDataList [curLiveFeedIndex].allyName;
				val_OppName.text = LiveFeedDataList [curLiveFeedIndex].oppName;
				val_WarScorePlus.text = LiveFeedDataList [curLiveFeedIndex].warScorePlus.ToString ();

				AllyPortraitImg.color = Color.white;
				OppPortraitImg.color = Color.white;

				ShowTween.Play ();

				yield return new WaitForSeconds (2f);

				// All three ticker roots are hidden first, so only the ones switched on below are
				// visible.
				TickerVictoryRoot.SetActive(false);
				TickerDefeatRoot.SetActive(false);
				TickerScoreRoot.SetActive(false);

				// Both branches take the same time: a win waits 1+2+2+2 s and a loss waits 1+6 s.
				// Together with the fixed 0.1, 2, 1 and 0.4 s waits, each entry takes 10.5 s.
				if (LiveFeedDataList [curLiveFeedIndex].isAllyWinner) 
				{
					OppDefeatedTween.Play();

					TickerVictoryRoot.SetActive(true);
					yield return new WaitForSeconds (1f);

                    TickerShowTween.Play();
					yield return new WaitForSeconds (2f);

					TickerHideTween.Play();
					yield return new WaitForSeconds (2f);

					TickerVictoryRoot.SetActive(false);
					TickerScoreRoot.SetActive(true);
					TickerShowTween.Play();
					yield return new WaitForSeconds (2f);

					TickerHideTween.Play();
				} 
				else 
				{
					AllyDefeatedTween.Play();

					TickerDefeatRoot.SetActive(true);
					yield return new WaitForSeconds (1f);

					TickerShowTween.Play();
					yield return new WaitForSeconds (6f);

					TickerHideTween.Play();
				}

				yield return new WaitForSeconds (1f);

				HideTween.Play();

				yield return new WaitForSeconds (.4f);
			} 
			else 
			{
				// This is reached only when the list is empty, and the coroutine then ends.
				yield break;
			}
		}
	}
}

/// <summary>
/// Holds the data for one result. AddToLiveFeed fills its fields, and LiveFeedCo reads them.
/// </summary>
public class LiveFeedData : MonoBehaviour
{
	public string allyName;
	public string oppName;
	public string allyPortraitPath;
	public string oppPortraitPath;
	public bool isAllyWinner;
	public int warScorePlus;
}
