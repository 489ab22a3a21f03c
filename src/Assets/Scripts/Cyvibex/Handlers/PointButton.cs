/*
 * Turns a press and release on this object into a one-shot "released" flag, with a scale bounce
 * and click sounds. A press counts only when the button is enabled, not paused and no loading
 * indicator is active on mainScript; it grows the transform to 1.2 times its rest scale. A release
 * after a press shrinks it back, and isUp is set only once that 0.1 s tween ends. ResetDown
 * restores the scale of a pressed button without raising the flag.
 */
using UnityEngine;
using DG.Tweening;

namespace Cyvibex.Handlers
{
	public class PointButton : CyvibexController
	{
		private int id = -1;
		private bool isUp = false;
		private bool isPaused = false;
		private bool _enabled = true;
		private Transform _tr;
		private Color defColor;
		private bool isWasDown = false;
		[SerializeField]
		bool enableInDeveloperMode = false;

		public bool pingpongStatusLast = false;
		Vector2 scaleDef;

		Transform trFront;

		void Awake()
		{
			_tr = gameObject.transform;
			// -1000 marks the rest scale as not yet captured; the first press or release takes it
			// from localScale, so a scale set after Awake is the one the button returns to.
			scaleDef = new Vector2(-1000, -1000);
			
		}

		public int Id
		{ 
			get{ return id;}
			set{ id = value;}
		}

		public bool IsUp
		{
			get{ return isUp;}
			set{ isUp = value;}
		}

		public bool IsUpCheckOnce
		{
			get
			{
				// Reading clears the flag, so each completed release is reported to one reader
				// only.
				var val = isUp;
				isUp = false;
				return val;
			}
		}

		public bool IsEnabled
		{
			get {  return _enabled;}
			set {  _enabled = value;}
		}

		public void ResetDown()
		{
			if (isWasDown)
			{
				isWasDown = false;
				if (_tr != null)
				{
					_tr.DOComplete();
					_tr.DOScale(scaleDef, 0.1f);
				}
			}
		}

		[HideInInspector]
		public bool isLongPress;

		protected override void OnMouseDownS()
		{
			if (!IsEnabled || isPaused || (mainScript != null && mainScript.IsLoadingIndicatorActive())) return;
			_tr.DOComplete();
			if (scaleDef.y == -1000) scaleDef = _tr.localScale;
			_tr.DOScale(scaleDef * 1.2f, 0.1f);
			isWasDown = true;	
			if (soundControl) soundControl.PlayNewAudioOnce(soundControl.buttonClickDown);
			isLongPress = false;
		}

		protected override void OnMouseUpS()
		{
			if (!IsEnabled || !isWasDown)
			{
				return;
			}
			_tr.DOComplete();
			if (scaleDef.y == -1000) scaleDef = _tr.localScale;
			_tr.DOScale(scaleDef, 0.1f).OnComplete(() =>
			{
				isUp = true;
			});
			Debug.Log("DoSCALE def = " + scaleDef.ToString());
			if (!isPaused && soundControl) soundControl.PlayNewAudioOnce(soundControl.buttonClickUp);
		}
	}
}
