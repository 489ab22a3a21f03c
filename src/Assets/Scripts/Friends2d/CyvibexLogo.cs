using UnityEngine;
using Cyvibex.Common;

namespace Friends2d
{
  // The Cyvibex logo of the main menu's "About" screen: a tap opens the site given by the settings.
  public class CyvibexLogo : MonoBehaviour
  {
    private void OnMouseUpAsButton()
    {
      var url = Features.GetString("urlSite", string.Empty);
      if (!string.IsNullOrEmpty(url))
        Application.OpenURL(url);
    }
  }
}
