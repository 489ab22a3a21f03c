using UnityEngine;
using DG.Tweening;

namespace Friends2d
{
  // A copy of a friend flying over the main menu: it crosses the screen from where it is put to the other side, floating
  // up and down, and is gone.
  public class DemoAnimator : MCtrl
  {
    public float duration = 15f;

    public void Play()
    {
      var trf = transform;
      trf.DOLocalMoveX(-trf.localPosition.x, duration).SetEase(Ease.Linear).OnComplete(() => Destroy(gameObject));
      trf.DOLocalMoveY(trf.localPosition.y + padding * 3f, 1f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
    }

    private void OnDestroy()
    {
      transform.DOKill();
    }
  }
}
