/*
 * Keeps exactly one entry of movieFX active, picked at random. Start makes the first pick, then
 * RandomPlay picks again every 1.5 s after a 1 s delay.
 */
using UnityEngine;

public class FX_BannerControl : MonoBehaviour {

  public GameObject[] movieFX;

  void Start() {
    int i = 0;
    for (i = 0; i < movieFX.Length; i++) {
      movieFX[i].SetActive(false);
    }
    // The integer Random.Range excludes its maximum, so the index is always 0 to Length-1.
    movieFX[UnityEngine.Random.Range(0, movieFX.Length)].SetActive(true);

    InvokeRepeating("RandomPlay", 1f, 1.5f);

    // 无尽的 随机播放另一种效果。
  }

  public void RandomPlay() {
    int i = 0;

    int num = UnityEngine.Random.Range(0, movieFX.Length);
    for (i = 0; i < movieFX.Length; i++) {
      if (i == num) {
        movieFX[i].SetActive(true);
      } else {
        movieFX[i].SetActive(false);
      }
    }
  }
}
