using UnityEngine;

namespace Friends2d
{
  // Calls back when its object is tapped (a panel of the game's camera); gives the object a collider when it has none.
  public class ClickHelper : MonoBehaviour
  {
    private System.Action onClick;

    private void Awake()
    {
      if (GetComponent<Collider>() != null) return;
      var bc  = gameObject.AddComponent<BoxCollider>();
      var rnd = GetComponent<Renderer>();
      if (rnd != null)
      {
        bc.size   = rnd.bounds.size;
        bc.center = transform.InverseTransformPoint(rnd.bounds.center);
      }
    }

    public void SubscribeOnClick(System.Action callback)
    {
      onClick = callback;
    }

    private void OnMouseUpAsButton()
    {
      if (onClick != null) onClick();
    }
  }
}
