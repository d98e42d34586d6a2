/*
 * Plays a two-step effect sequence: the coroutine restarts fx1 at each step and shows fx2 and then
 * fx3, waiting delayTime1 and then delayTime2. Update stops it once loopTimes reaches zero.
 */
using UnityEngine;
using System.Collections;

public class FX_DelayControl : MonoBehaviour {

  public GameObject fx1;
  public GameObject fx2;
  public GameObject fx3;
  public float delayTime1;
  public float delayTime2;
  public int loopTimes=3;
  void Start() {
    fx1.SetActive(false);
    fx2.SetActive(false);
    fx3.SetActive(false);

    StartCoroutine("test1");
  }


  void Update() {
    if (loopTimes <= 0) {
      // Stopping by name works because Start launched the coroutine by name.
      StopCoroutine("test1");
    }
  }


  IEnumerator test1() {
    // With loopTimes 3, three full cycles bring it to 0. Since 0 >= 0, the body runs its first
    // step once more before Update stops the coroutine.
    while (loopTimes >= 0) {
      fx1.SetActive(false);
      // Deactivating and then reactivating fx1 makes its effects replay at every step.
      fx1.SetActive(true);

      fx2.SetActive(true);
      fx3.SetActive(false);
      yield return new WaitForSeconds(delayTime1);

      fx1.SetActive(false);
      fx1.SetActive(true);
      fx2.SetActive(false);
      fx3.SetActive(true);
      yield return new WaitForSeconds(delayTime2);
      loopTimes--;
    }
  }
}
