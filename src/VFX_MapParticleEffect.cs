/*
 * Drives sprite color effects. ColorLerp ping-pongs every child sprite between startColor and
 * endColor, ColorScroll slides the texture of each child's material sideways, and TwinkleSwitch
 * runs a coroutine that flips this object's own sprite between the two colors. Start reads the
 * sprite's alpha to pick the first twinkle direction: above 0.6 starts on, below 0.4 starts off,
 * and in between neither flag is set.
 */
using UnityEngine;
using System.Collections;

public class VFX_MapParticleEffect : MonoBehaviour {

	public bool ColorLerp;
	public bool ColorScroll;
	public bool TwinkleSwitch;
    bool TwinkleSwitchOn;
    bool TwinkleSwitchOff;
    bool twinkleRunning;
	
	private SpriteRenderer[] rend;
	private SpriteRenderer spriteRend;
	private float start_a;
	public Color startColor = new Vector4(1f, 1f, 1f, 1f);
	public Color endColor = new Vector4(1f, 1f, 1f, 1f);
	public float lerpSpeed = 2f;
	public float scrollSpeed = 0.5f;
	public float waitTime = 1f;

    void Start()
    {
		rend = GetComponentsInChildren<SpriteRenderer>(true);
		spriteRend = GetComponent<SpriteRenderer>();
		start_a = spriteRend.color.a;

        if( start_a > 0.6f )
        {
            TwinkleSwitchOn = true;
            TwinkleSwitchOff = false;
        }

        if (start_a < 0.4f)
        {
            TwinkleSwitchOff = true;
            TwinkleSwitchOn = false;
        }
	}
	
	void Update () {
		
		if(ColorLerp)
		{
			ColorChange();
		}
		
		if(ColorScroll)
		{
			ColorScrollAnim();
		}

        if(TwinkleSwitch)
        {  
            // The flag allows one coroutine at a time. The coroutine clears it when it ends, so
            // the next frame starts another cycle.
            if (!twinkleRunning)
            {
                twinkleRunning = true;
                StartCoroutine(TwinkleCoroutine());
            }
        }
    }

	/// <summary>
	/// Stopping the coroutine leaves the flag set, so it is cleared here to let the twinkle restart
	/// on re-enable.
	/// </summary>
	void OnDisable()
	{
		StopAllCoroutines();
		twinkleRunning = false;
	}

	void ColorChange()
	{
		// With lerpSpeed 2 and Time.time 1.5, PingPong gives 1.5, so the blend is 0.75.
		float lerp = Mathf.PingPong(Time.time, lerpSpeed) / lerpSpeed;
		for (int i = 0; i < rend.Length; i++) {
			rend[i].color = Color.Lerp(startColor, endColor, lerp);
		}		
	}
	
	void ColorScrollAnim()
	{
		for (int i = 0; i < rend.Length; i++) {
			// Reading material gives each renderer its own material instance.
			float offset = Time.time * scrollSpeed;
			rend[i].material.mainTextureOffset = new Vector2(offset, 0);
		}		
	}

	void TwinkleOn()
	{	
		// Color.Lerp clamps t to 0..1, so any lerpSpeed of 1 or more sets endColor outright.
		spriteRend.color = Color.Lerp(startColor, endColor, lerpSpeed);
	}

	void TwinkleOff()
	{
		spriteRend.color = Color.Lerp(endColor, startColor, lerpSpeed);
	}

	/// <summary>
	/// Starting from on, the first block flips the flags to off, so the second block also runs in
	/// the same pass, giving a full on/off cycle.
	/// </summary>
	IEnumerator TwinkleCoroutine()
	{
        if (TwinkleSwitchOn)
		{
			TwinkleOff();
			yield return new WaitForSeconds(waitTime);
			TwinkleSwitchOff = true;
            TwinkleSwitchOn = false;
		}

		if (TwinkleSwitchOff)
		{
			TwinkleOn();
			yield return new WaitForSeconds(waitTime);
            TwinkleSwitchOn = true;
            TwinkleSwitchOff = false;
		}

		twinkleRunning = false;

	}

}
