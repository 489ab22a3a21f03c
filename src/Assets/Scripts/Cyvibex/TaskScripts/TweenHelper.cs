using UnityEngine;
using DG.Tweening;

namespace Cyvibex.TaskScripts
{
  /// <summary>
  /// Keeps the tween that runs on this object (a blinking crossword letter) so it can be killed later; killed with the object.
  /// </summary>
  public class TweenHelper : MonoBehaviour
  {
    public Tweener tweener;

    /// <summary>
    /// Kills the tween together with the object so it stops animating.
    /// </summary>
    void OnDestroy() {
      if (tweener != null)
        tweener.Kill();
      tweener = null;
    }
  }
}
