// Stands in for DOTween (DG.Tweening.Core): DOTweenComponent, the behaviour on the hidden "[DOTween]" object whose Update
// advances all tweens by Time.deltaTime each frame.
using UnityEngine;

namespace DG.Tweening.Core
{
	public partial class DOTweenComponent : MonoBehaviour
	{
		private void Update()
		{
			DOTween.Update(Time.deltaTime);
		}

		private void OnDestroy()
		{
			DOTween.OnComponentDestroyed(this);
		}
	}
}
