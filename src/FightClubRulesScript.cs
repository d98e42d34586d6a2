/*
 * Builds two tinted copies of solidMaterial: one colored grayColor for the gray silhouette, and
 * one colored greenColor shared by every green silhouette image.
 */
using DG.Tweening;
using DG.Tweening.Plugins.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening.Core;

public class FightClubRulesScript : UIScreen
{
	public Image graySilhouette;
	public Color grayColor;
	public Image[] greenSilhouettes;
	public Color greenColor;
	public Material solidMaterial;



	/// <summary>
	/// Each Setup call creates two new Material instances.
	/// </summary>
	public override void Setup()
	{
		// create for gray silhouette
		var grayColorMat = new Material(solidMaterial);
		grayColorMat.color = grayColor;
		graySilhouette.material = grayColorMat;

		// create new miterial for green
		var greenColorMat = new Material(solidMaterial);
		greenColorMat.color = greenColor;

		// assign to all green
		foreach (var image in greenSilhouettes)
		{
			image.material = greenColorMat;
		}
	}

}
