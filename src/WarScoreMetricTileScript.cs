/*
 * Fills one war score row: localized metric name with a trailing colon, and the score.
 */
using UnityEngine;

public class WarScoreMetricTileScript : MonoBehaviour
{
	public LORNETIAText scoringMetric;
	public LORNETIAText val_scoringMetricScore;
	
	public void Populate(string metricName, int score)
	{
		scoringMetric.text = LORNETIALocalization.Get(metricName) + ":";
		val_scoringMetricScore.text = score.ToString();
	}
}
