/*
 * Counts down seconds and shows the remaining time as a ring painted into a 256x256 runtime
 * texture on a child quad, or, in "periscope" mode, by swinging the object about its Y axis,
 * optionally with mm:ss text. SetShowMode picks the mode and may create the texture, SetStartTime
 * sets the text and the red threshold, and SetCircleTimer or SetTimerDone start the count that
 * Update advances each frame. Update turns elapsed hundredths of a second into arc growth through
 * DrawCircle and calls timDone once the full time is drawn, which raises the one-shot end event
 * and updates the parent button. DrawCircle, DrawSector, UpdateProgress and the reset code all
 * share drawBuffer and angleStart_last, so they must stay in step.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Cyvibex.Handlers;
using Cyvibex.Utils;
using DG.Tweening;

namespace Cyvibex.TaskScripts.Common
{
	public class CircleTimerScript : MonoBehaviour
	{
		[HideInInspector]
		public string sTime = "";
		private string sTimeStart = "";
		private int pre_sec = -1;
		bool isShowAsPeriscop;
		private bool isShowText;
		ISunText textMesh;
		float _RedThreshold;
		float _time;
		int minutes;
		int seconds;
		int fraction;

		Transform tCircleTimer;
		Texture2D texTimer;
		tk2dBaseSprite sprFonTimer;

		/// <summary>
		/// Transparent pixels uploaded whenever the ring is reset; drawBuffer is the working copy
		/// that the Draw methods paint into before it is uploaded.
		/// </summary>
		private Color32[] clear_cols;
		private Color32[] drawBuffer;

		int texWidth;
		int texHeight;
		float RadiusMaxTimer;
		private ButtonS_UI parentButton;
		private CyvibexController.ButtonTypes _setBtnTypeOnEnd = CyvibexController.ButtonTypes.NoIcon;
		int timSecDef;
		int currentProgress;
		bool isTimerPaused;
		bool isTimerRun;

		/// <summary>
		/// When true, the texture is built only when something first needs to draw, not in
		/// SetShowMode.
		/// </summary>
		public bool isLazyTexture;
		bool isInit;
		Color circleColor = Color.white;
		float setModeParentScale = 1f;
		float radiusMaxShift;
		float _angle;
		float stepTimer;
		int currentSec;
		int fraction_last;
		int current_fraction;
		/// <summary>
		/// Last angle in degrees that a Draw method reached; DrawCircle paints only the arc between
		/// this value and the new angle, so it must go back to 0 whenever the buffer is cleared.
		/// </summary>
		int angleStart_last;
		int _sign = 1;
		float anim_speed = 20;
		int sign = 1;
		int newSec;
		float radiusMinShift;


		private void Start()
		{
			// isShowText is still false here unless SetShowMode ran first, so Start never creates
			// the text object by itself.
			if (!isInit)
			{
				Init();
			}

		}
		private void OnDestroy()
		{
			// A Texture2D made with new is not freed with the GameObject and has to be destroyed
			// here.
			Destroy(texTimer);	
		}
		private void Init()
		{
			if(isShowText)
			{
				textMesh = UTextCreate.CreateUiTextGO(gameObject, "letterMesh",true);
				textMesh.transf.localPosition = new Vector3(0, 0, -4);
				textMesh.color = ColorUtils.HexToColor("#C30000FF");
				textMesh.TextContainerSize = GetComponent<tk2dSlicedSprite>().dimensions*0.95f;
				textMesh.SetOutline(CyvibexController.defaultBlackColor);
				textMesh.FontSize(34, 28);
			}
			// The background sprite is looked up only when a text object exists, so with no text
			// setVisibleCircle changes only the button.
			if (textMesh != null)
			{
				Transform sprFon = transform.Find("timerFon");
				if (sprFon != null)
				{
					sprFonTimer = sprFon.GetComponent<tk2dBaseSprite>();
				}
			}
			 isInit = true;
		}
		public void SetShowMode(bool _isShowAsPeriscop = false, bool _isShowText = false, float parentScale = 1f, float _radiusMaxShift = 16f, Color color = default(Color), float _radiusMinShift = 35)
		{
			isShowText = _isShowText;
			// Init runs again when text is asked for after an earlier Init created none.
			if (!isInit || (isShowText && textMesh == null))
			{
				Init();
			}
			// A colour equal to TaskUtils.colorZero, which includes the default argument, selects
			// the fixed orange ring colour.
			if(color != TaskUtils.colorZero) circleColor = color; else circleColor = ColorUtils.HexToColor32("e06934ff");
			radiusMaxShift = _radiusMaxShift;
			radiusMinShift = _radiusMinShift;
			isShowAsPeriscop = _isShowAsPeriscop;


			if (!isShowAsPeriscop)
			{
				if(isShowText) textMesh.FontSize (18);
				currentProgress = 0;
				CreateCircleTimerLazy(false,parentScale);
			}
		}

		public void SetStartTime(int timeStartSec, int RedThreshold, string timerColor = "")
		{
			// Minutes are formatted with two digits, so this overload expects fewer than 6000
			// seconds for the parse in the string overload to succeed; for example, 125 gives
			// "02:05".
			minutes = timeStartSec / 60;
			seconds = timeStartSec % 60;
			SetStartTime(string.Format("{0:00}:{1:00}", minutes, seconds), RedThreshold, timerColor);
		}
		public void SetStartTime(string timeStart,int RedThreshold,string timerColor="")
		{
			_RedThreshold = RedThreshold;
			sTimeStart = timeStart;
			sTime = sTimeStart;
			if(isShowText)
			{
				if (textMesh != null)
				{
					textMesh.text = sTime;
					textMesh.color = timerColor == "" ? Color.green : ColorUtils.HexToColor(timerColor);
				}
				else Debug.LogWarning("textMesh = null");
			}
			else
			{
				if(textMesh != null) textMesh.text = "";
			}
			// Reads minutes from characters 0-1 and seconds from 3-4, so timeStart must be
			// "mm:ss"; "02:05" gives 125 seconds.
			_time = int.Parse(sTime.Substring(0, 2)) * 60 + int.Parse(sTime.Substring(3, 2));
		}
		public float GetCurrentTime()
		{
			return _time;
		}
		/// <summary>
		/// delegate to call when the timer ends. Event need when you use coroutine in your script-callback. In other case you can use OnEndTimer or
		/// you can ignore this function.
		/// </summary>
		public delegate void TimerEnd();
		public event TimerEnd _onEndTimer;

		/// <summary>
		/// Function callback. Событие по окончанию таймера
		/// <para> correct: OnEndTimer (func)</para>
		/// <para> incorrect: OnEndTimer (func ())</para>
		/// </summary>
		/// <param name="callback"></param>
		public void OnEndTimer(TimerEnd callback)
		{
			// Handlers stay attached only until the end fires, because timDone sets the event to
			// null after invoking it.
			_onEndTimer += callback;
		}
		private void ClearBuffers()
		{
			// Does nothing until CreateCircleTimer has allocated the buffers.
			if (drawBuffer != null)
			{
				Array.Clear(clear_cols, 0, clear_cols.Length);
				Array.Clear(drawBuffer, 0, drawBuffer.Length);
			}
		}
		private void CreateCircleTimerLazy(bool createNow, float scale=-777f)
		{
			if(texTimer == null)
			{
				// -777 is the marker for "no scale given", so later lazy calls keep the scale
				// stored by SetShowMode.
				if(scale>-777f)
				{
					setModeParentScale = scale;
				}
				if(!isLazyTexture | createNow)
				{
					CreateCircleTimer(setModeParentScale);
				}
			}
		}
		private void CreateCircleTimer(float parentScale)
		{
			isShowAsPeriscop = false;
			if (texTimer != null) return;
			texTimer = new Texture2D(256, 256,TextureFormat.ARGB32, false);
			// Both arrays take the texture's size from GetPixels32 and are then zeroed, giving
			// fully transparent black.
			clear_cols = texTimer.GetPixels32(0);
			drawBuffer = texTimer.GetPixels32(0);
			
			ClearBuffers();
			
			texHeight = texTimer.height;
			texWidth = texTimer.width;
			texTimer.SetPixels32(clear_cols, 0);
			texTimer.Apply();
			Vector2 dims = Vector2.one;
			tk2dSlicedSprite ss = transform.GetComponent<tk2dSlicedSprite>();
			if (ss == null)
			{
				BoxCollider boxc = transform.GetComponent<BoxCollider>();
				BoxCollider boxcP = null;
				if(transform.parent != null) boxcP = transform.parent.GetComponent<BoxCollider>();
				dims = boxc!=null ? (Vector2)boxc.size : boxcP!=null ? (Vector2)boxcP.size : Vector2.one;
			}
			// With a sliced sprite the quad matches its scaled dimensions; otherwise it uses this
			// object's or the parent's BoxCollider size enlarged by 10%, or one unit if neither
			// exists.
			Vector2 scaleFinal =  ss!=null? ss.dimensions * ss.scale.y *parentScale : (dims *1.1f)*parentScale;
			// 128 for the 256-pixel texture; ring radii below are measured inward from this edge.
			RadiusMaxTimer = texTimer.width / 2f;
			tCircleTimer = TaskUtils.CreateSpriteQuad(texTimer,
				new Vector2(scaleFinal.x+6, scaleFinal.y+6),
				null,
				"") .transform;
			tCircleTimer.name = "CircleTimer";
			tCircleTimer.parent = transform;
			tCircleTimer.localScale = new Vector3( 1.05f,1.05f, 1);
			tCircleTimer.localPosition = new Vector3( 0, 0, -0.5f);

		}
		public void UpdateProgress(int progress, bool isSector=false)
		{
			// Repeating the stored value does nothing; since currentProgress starts at 0, a first
			// call with 0 draws nothing.
			if(currentProgress==progress) return;
			bool isClearPixels = progress < 0 || progress > 100;
			bool isDrawBackColor = progress < currentProgress;
			currentProgress = progress;
			float radiusMin = isSector? 35f : radiusMinShift;
			Color color = isSector?ColorUtils.HexToColor("#e06934ff"):circleColor;
			// For the ring, 360/200 gives 1.8 and DrawCircle doubles it, so 100 percent gives 360
			// degrees; for the sector, 360/100 gives 3.6 per percent.
			float max_ang = isSector?100f:200f;

			CreateCircleTimerLazy(true);

			if (isSector || isClearPixels)
			{
				Array.Clear(drawBuffer, 0, drawBuffer.Length);
			}
			else if(isDrawBackColor)
			{
				Array.Clear(drawBuffer, 0, drawBuffer.Length);
				if (DrawCircle(drawBuffer, 0, 360 / max_ang, RadiusMaxTimer - radiusMin, RadiusMaxTimer - radiusMaxShift , color))
				{
					texTimer.SetPixels32(drawBuffer, 0);
					texTimer.Apply();
				}
			}
			if(isSector)
			{
				if (DrawSector(drawBuffer,
							   progress,
					           360 / max_ang, RadiusMaxTimer - radiusMin, RadiusMaxTimer - radiusMaxShift
					           , color))
				{
					texTimer.SetPixels32(drawBuffer, 0);
					texTimer.Apply();
				}
			}
			else if (DrawCircle(drawBuffer,
					progress,
				   360 / max_ang, RadiusMaxTimer - radiusMin, RadiusMaxTimer - radiusMaxShift
				   , color))
			{
				texTimer.SetPixels32(drawBuffer, 0);
				texTimer.Apply();
			}
		}
		/// <summary>
		/// set circle timer
		/// </summary>
		/// <param name="progress">0..100</param>
		public void UpdateSector(int progress)
		{
			UpdateProgress(progress,true);
		}


		#region TIMER
		public CircleTimerScript SetCircleTimer(int timeSec = 0, bool isDoBtnPingPong = false, CyvibexController.ButtonTypes setBtnTypeOnEnd = CyvibexController.ButtonTypes.NoIcon)
		{
			if (!isInit) Init();

			// Requires the object to have a parent.
			parentButton = transform.parent.GetComponent<ButtonS_UI>();


			if(timeSec < 0) {
				onlyEnable ();
				if(parentButton!=null) parentButton.StopPingPong(true);

			}
			else if (timeSec == 0)
			{
				// A zero time ends at once, so registered end callbacks run right away.
				timDone();//при нулевом таймере просто выключим текст с таймером и диск
				if (parentButton != null)
				{
					if(isDoBtnPingPong) parentButton.DoPingPong();
					else parentButton.StopPingPong(true);
				}
			}
			else
			{
				timSecDef = timeSec;
				_time = timeSec;
				// Starts fraction_last at the same hundredths value Update will compute, so the
				// first frame adds only the time that has really passed.
				fraction_last = timeSec * 100;
				// Chosen so the ring closes exactly at the end: with 60 seconds the step is 3,
				// Update passes 0.03 per hundredth, and DrawCircle gives 6000 × 0.03 × 2 = 360
				// degrees.
				stepTimer = 180f / timSecDef;
				isShowText = false;
				if (textMesh != null) textMesh.color = Color.white;
				// Resets the texture and shows the circle; the two lines after it then mark the
				// timer as running again.
				timDisable();
				if (!isDoBtnPingPong) { 
					if(parentButton != null) parentButton.StopPingPong(true);
				}
							
				_setBtnTypeOnEnd = setBtnTypeOnEnd;
				isTimerRun = true;
				isTimerPaused = false;
				ClearBuffers();
			}
			return this;
		}
		public CircleTimerScript SetTimerDone(int timeSec)
		{
			if (!isInit) Init();
			if (timeSec <= 0)
			{
				timDone();//при нулевом таймере просто выключим текст с таймером и диск
			}
			else
			{
				timSecDef = timeSec;
				_time = timeSec;
				fraction_last = timeSec * 100;
				stepTimer = 180f / timSecDef;
				isShowText = false;
				if (textMesh != null) textMesh.color = Color.white;
				timResetToStart();
				isTimerRun = true;
				isTimerPaused = false;
			}
			return this;
		}
		public bool IsTimerRun
		{
			get{
				return isTimerRun;
			}
		}
		public bool timPaused
		{
			get { return isTimerPaused; }
			set {
				if (!isInit) Init();
				isTimerPaused = value;
				// Showing the circle again on resume applies only to a running ring timer that has
				// already counted some time.
				if(isTimerRun && !isTimerPaused && !isShowAsPeriscop && _time != timSecDef) setVisibleCircle(true);
			}
		}
		public void timStart()
		{
			isTimerRun = true;
			isTimerPaused = false;
		}
		public void timStop()
		{
			isTimerRun = false;
			isTimerPaused = false;
			if (isShowAsPeriscop) {
				_angle = 0;
				// Sets the world rotation, so X and Z are forced to zero as well.
				transform.eulerAngles = new Vector3 (0, _angle, 0);
			}
		}
		private void setVisibleCircle(bool value)
		{
			if (tCircleTimer == null) return;
			parentButton = transform.GetComponent<ButtonS_UI>();
			if(parentButton == null) parentButton = transform.parent.GetComponent<ButtonS_UI>();
			// While the circle is visible the button is disabled, and it is enabled again when the
			// circle is hidden.
			if (parentButton != null) 	parentButton.EnableButtonUI(!value);
			if (sprFonTimer != null)
			{
				Color clNew = sprFonTimer.color;
				float posZshow = 0.5f;
				// Visible: background at 40% alpha and the quad at z 0.5; hidden: full alpha and
				// the quad moved back to z 1.5.
				if (value) {
					posZshow = 0.5f;
					clNew.a = 0.4f;
				} else {
					posZshow = 1.5f;
					clNew.a = 1f;
				}
				sprFonTimer.color = clNew;
				if(tCircleTimer) tCircleTimer.localPosition = new Vector3(0,0,posZshow);
			}
			
		}
		public void timDisable()
		{
			if (!isInit) Init();
			timResetToStart();
			isTimerRun = false;
			isTimerPaused = false;
			if(!isShowAsPeriscop) setVisibleCircle(true);
		}
		private void timDone()
		{
			timResetToStart();  //сбросим таймер по окончанию
			if (_onEndTimer != null)
			{
				_onEndTimer();
				_onEndTimer = null;
			}
			parentButton = transform.parent.GetComponent<ButtonS_UI>();
			if (parentButton!=null && _setBtnTypeOnEnd != CyvibexController.ButtonTypes.NoIcon) {
				parentButton.ButtonType = _setBtnTypeOnEnd;
			}
			isTimerRun = false;
			if(!isShowAsPeriscop) setVisibleCircle(false);
		}
		
		private void onlyEnable()
		{
			timResetToStart();
			isTimerRun = false;
			isTimerPaused = false;
			if(!isShowAsPeriscop) setVisibleCircle(false);
		}

		private void timResetToStart()
		{
			if(isShowText)
			{
				sTime = sTimeStart;
				// With text shown, textMesh must exist and sStart must be in "mm:ss" form.
				textMesh.text = sTime;
				_time = int.Parse(sTime.Substring(0, 2)) * 60 + int.Parse(sTime.Substring(3, 2));
			}
			else
			{
				_time = timSecDef;
			}
			if (!isShowAsPeriscop)
			{
				currentSec = 0;
				current_fraction = 0;
				// Clearing happens only once the texture exists; before that there is nothing
				// drawn to clear.
				if (texTimer)
				{
					ClearBuffers();
					angleStart_last = 0;
					texTimer.SetPixels32(clear_cols, 0);
					texTimer.Apply();
				}
			}
		}
		#endregion

		private void Update()
		{
			if(isTimerRun)
			{
				// The countdown stops once _time drops below zero. In periscope mode timDone is
				// never reached from this method, so the swinging goes on until timStop.
				if (_time >= 0 && !isTimerPaused)
				{
					_time -= Time.deltaTime;
					minutes = (int)(_time / 60);
					seconds = (int)(_time % 60);
					fraction = (int)(_time*100);
					if(fraction != fraction_last)
					{
						// current_fraction holds the hundredths elapsed since the start; a
						// 2-hundredth frame moves fraction_last from 6000 to 5998 and adds 2.
						current_fraction+=fraction_last - fraction;
						fraction_last = fraction;

						if (!isShowAsPeriscop && current_fraction>=0)
						{
							CreateCircleTimerLazy(true);
							if (DrawCircle(
								drawBuffer,
								current_fraction,
								stepTimer / 100,
								RadiusMaxTimer - 30, RadiusMaxTimer - 16,
								circleColor))
							{
								texTimer.SetPixels32(drawBuffer, 0);
								texTimer.Apply();
							}
							// The end is detected only through the drawn ring, once the elapsed
							// hundredths reach the full duration.
							if (current_fraction >= timSecDef*100) timDone();
						}
					}
					if (seconds != pre_sec)
					{
						sTime = string.Format("{0:00}:{1:00}", minutes, seconds);
						if(isShowText)
						{
							textMesh.text = sTime;
						}
						pre_sec = seconds;
						currentSec += 1;
						if (isShowAsPeriscop && textMesh != null)
						{

							if (_time <= _RedThreshold)
							{
								textMesh.color = Color.red;
							}
							else
							{
								textMesh.color = Color.green;
							}

						}
						else if(textMesh != null)
						{
							if (_time <= _RedThreshold)
							{
								textMesh.color = Color.red;
							}
							else
							{
								textMesh.color = Color.white;
							}
						}
					}
				}
				if (isShowAsPeriscop) {
					// Turns at 20 degrees per second and reverses past ±40 degrees, so each sweep
					// between the limits takes about four seconds.
					_angle += anim_speed * Time.deltaTime*_sign;
					if (_angle > 40) {
						_sign = -1;
					} else if (_angle < -40) {
						_sign = 1;
					}
					transform.eulerAngles = new Vector3 (0, _angle, 0);
				}
			}
		}
		public bool DrawCircle(Texture2D tex, 
			int currentSec, 
			float stepTimer, 
			float radiusMin, 
			float radiusMax, 
			Color color)
		{
			// Unlike the buffer overload, this does not double the angle. It writes pixels one at
			// a time in half-degree steps and does not call Apply.
			int angleIN = (int)(currentSec*stepTimer);
			bool isChange = false;
			if (angleIN != angleStart_last)
			{
				Vector2 size = new Vector2(tex.width, tex.height);
				int centerX = (int)(size.x / 2f);
				int centerY = (int)(size.y / 2f);
				int x = 0,y = 0;
				float max = 90 + stepTimer;
				for (float i = max - angleStart_last; i > -angleIN+max; i -= 0.5f)
				{
					float angleCurrent = i * Mathf.Deg2Rad;
					float cos = Mathf.Cos(angleCurrent);
					float sin = Mathf.Sin(angleCurrent);
					color.a = 0.4f;
					x = (int)(centerX + (radiusMin + 0) * cos);
					y = (int)(centerY + (radiusMin + 0) * sin);
					tex.SetPixel(x,y,color);
					
					color.a = 0.85f;
					x = (int)(centerX + (radiusMin + 1) * cos);
					y = (int)(centerY + (radiusMin + 1) * sin);
					tex.SetPixel(x,y,color);
					
					color.a = 1;
					for(int j=2;j<radiusMax-radiusMin;j++)
					{
						x = (int)(centerX + (radiusMin + j) * cos);
						y = (int)(centerY + (radiusMin + j) * sin);
						tex.SetPixel(x,y,color);
					}
				}
				isChange = true;
				angleStart_last = angleIN;
			}
			return isChange;
		}
		public bool DrawCircle(Color32[] buf, 
			int currentSec, 
			float stepTimer, 
			float radiusMin, 
			float radiusMax, 
			Color32 color)
		{
			// The angle is rounded down to whole degrees, so frames that add less than one degree
			// return false and upload nothing.
			int angleIN = (int)(currentSec*stepTimer*2);
			bool isChange = false;
			if (angleIN != angleStart_last)
			{
				int centerX = texWidth / 2;
				int centerY = texHeight / 2;
				int x = 0, y = 0;
				// Angles are standard math angles, so 90 is the top of the texture; decreasing i
				// moves clockwise from there.
				float max = 90 + stepTimer;
				float start = -angleIN + max;
				float curStart = -angleStart_last + max;
				// Only the new arc from the last angle to the new one is painted, and earlier arcs
				// stay in the buffer; 0.2-degree steps keep the outer edge of the ring free of
				// gaps.
				for (float i = curStart ; i > start; i -= 0.2f)
				{
					float angleCurrent = i * Mathf.Deg2Rad;
					float cos = Mathf.Cos(angleCurrent);
					float sin = Mathf.Sin(angleCurrent);
					// 102 and 216 are 0.4 and 0.85 of 255, the same two-pixel inner edge shading
					// as the Texture2D overload.
					color.a = 102;
					x = (int)(centerX + (radiusMin + 0) * cos);
					y = (int)(centerY + (radiusMin + 0) * sin);
					// Row-major index; radii must stay below half the texture size or the index
					// leaves the buffer.
					buf[x + y * texWidth] = color;

					color.a = 216;
					x = (int)(centerX + (radiusMin + 1) * cos);
					y = (int)(centerY + (radiusMin + 1) * sin);
					buf[x + y * texWidth] = color;

					color.a = 255;
					for (int j = 2; j < radiusMax - radiusMin; j++)
					{
						x = (int)(centerX + (radiusMin + j) * cos);
						y = (int)(centerY + (radiusMin + j) * sin);
						buf[x + y * texWidth] = color;
					}
				}
				isChange = true;
				angleStart_last = angleIN;
			}
			return isChange;
		}
		public bool DrawSector(Color32[] buf, 
			int currentSec, 
			float stepTimer, 
			float radiusMin, 
			float radiusMax, 
			Color32 color)
		{
			int angleIN = -(int)(currentSec * stepTimer);// -to left side
			bool isChange = false;


			int centerX = texWidth / 2;
			int centerY = texHeight / 2;
			int x = 0, y = 0;
			// Uses newSec and sign from the previous call, so the flip below affects only the next
			// call. With both at their initial values and progress 50, the step of 3.6 gives -100,
			// so the arc runs from -80 down to -180 degrees.
			int shiftSec = (int)((newSec - currentSec)*stepTimer/1.8f)*sign;
			if (currentSec >= 100 && sign > 0)
			{
				newSec = 100;
				sign *= -1;
			}
			else if (currentSec >= 100 && sign < 0)
			{
				newSec = 0;
				sign *= -1;
			}
			
			// UpdateProgress clears the buffer before each sector call, so only this call's arc is
			// visible.
			for (float i = angleIN -shiftSec  ; i > angleIN ; i -= 0.2f)
			{
				float angleCurrent = i * Mathf.Deg2Rad;
				float cos = Mathf.Cos(angleCurrent);
				float sin = Mathf.Sin(angleCurrent);
				color.a = 102;
				x = (int)(centerX + (radiusMin + 0) * cos);
				y = (int)(centerY + (radiusMin + 0) * sin);
				buf[x + y * texWidth] = color;

				color.a = 216;
				x = (int)(centerX + (radiusMin + 1) * cos);
				y = (int)(centerY + (radiusMin + 1) * sin);
				buf[x + y * texWidth] = color;

				color.a = 255;
				for (int j = 2; j < radiusMax - radiusMin; j++)
				{
					x = (int)(centerX + (radiusMin + j) * cos);
					y = (int)(centerY + (radiusMin + j) * sin);
					buf[x + y * texWidth] = color;
				}
			}
			isChange = true;
			// A negative value is left here, and the next DrawCircle starts from it unless a reset
			// sets it to 0.
			angleStart_last = angleIN;
			return isChange;
		}
	}
}
