/*
 * Draws a result star from an outer border sprite, two inner sprites tinted yellow and gray, a
 * tk2d mask anchored at the bottom, and a tilted score label. The mask sits in depth between the
 * two inner sprites. Create builds the hierarchy, then sets the fill and the score. Fill clamps to
 * 0..1 and tweens the mask height, while the private _Fill sets the height at once and is what the
 * tween drives. OnDestroy kills a fill tween that is still playing.
 */
using UnityEngine;
using DG.Tweening;
using Cyvibex.Utils;
using Cyvibex.TaskScripts.Common;
using static Cyvibex.TaskScripts.Common.TaskUtils;

namespace Cyvibex.Handlers
{
	public class ResultStar : CyvibexController
	{
		private static readonly float borderWidth = 1.5f * padding; 
		private static readonly Vector2 size = new Vector2 (270f, 270f);

		SunSprite goldStar;
		SunSprite grayStar;
		SunSprite borderStar;
		tk2dUIMask mask;
		ISunText points;

		public static ResultStar Create(Transform pTrfm, float fillValue = 0.5f, int score = 0)
		{
			ResultStar star = (new GameObject("ResultStar")).AddComponent<ResultStar>();
			star.transform.SetParent(pTrfm);
			star._Create(star.transform);
			// Sets the fill instantly through _Fill; the public Fill setter would tween instead.
			star._Fill = fillValue;	
			star.Score = score;
			return star;
		}

		private SunSprite _Create(Transform pTrfm)
		{
			borderStar = SunSprite.CreateSpriteFromTexture ("BorderStar", pTrfm, size, "Textures/CyvibexStar_Outer", 
				false, false, 0f, 0f, Anchor.MiddleCenter, false);
			goldStar = SunSprite.CreateSpriteFromTexture ("GoldStar", borderStar.transform, size, "Textures/CyvibexStar_Inner", 
				false, false, 0f, 0f, Anchor.MiddleCenter, false);
			grayStar = SunSprite.CreateSpriteFromTexture ("GrayStar", borderStar.transform, size, "Textures/CyvibexStar_Inner", 
				false, false, 0f, 0f, Anchor.MiddleCenter, false);

			borderStar.Color = ColorUtils.cyvibexColors [CyvibexColors.ResultStarBorder];
			goldStar.Color = ColorUtils.cyvibexColors [CyvibexColors.Yellow];
			grayStar.Color = ColorUtils.cyvibexColors [CyvibexColors.WarmGray]; 
			goldStar.transform.localPosition = new Vector3 (0f, 0f, -0.1f);
			grayStar.transform.localPosition = new Vector3 (0f, 0f, -0.3f);

			mask = TaskUtils.CreateTK2DMask("Mask", borderStar.transform, size, new Vector3 (0f, -size.y/2f, -0.2f), 
				0.2f, tk2dBaseSprite.Anchor.LowerCenter,false, new Color(),
				Anchor.UpperCenter
			);
			points = UTextCreate.CreateUiTextGO(borderStar.gameObject, "Points", true);
			points.alignment = TextAnchor.MiddleCenter;
			points.FontSize(90);
			points.color = ColorUtils.cyvibexColors[CyvibexColors.TextDark];
			points.transf.localPosition = new Vector3(0, -5f, -0.5f);
			points.transf.localEulerAngles = new Vector3(0f, 0f, 6f);
			return borderStar;
		}

		private float _Fill
		{
			get{ return (mask.size.y - borderWidth) / (Size.y - 2f*borderWidth);}
			set
			{ 
				// Maps 0..1 onto the band inside the border: the height runs from borderWidth at 0
				// to Size.y minus borderWidth at 1. At scale 1, a value of 0.5 gives 270 * 0.5 =
				// 135, whatever the border width.
				mask.size = new Vector2 (Size.x, borderWidth + (Size.y - 2*borderWidth) * value);
				mask.Build(); 
			}
		}
			
		public float Fill
		{
			get{ return (mask.size.y - borderWidth) / (Size.y - 2f*borderWidth);}
			set
			{ 
				value = Mathf.Clamp01(value);
				if (mask != null )
				{
					float delta = borderWidth + (Size.y - 2*borderWidth) * value - mask.size.y;
					// The tween lasts delta/150 seconds, so growing the mask by 135 units takes
					// 0.9 s.
					fillTw = DOTween.To(() => this._Fill, f => this._Fill = f, value, delta/150f);
				}
			}
		}	

		public int Score
		{
			set
			{
				if (points != null)
				{
					points.text = value.ToString();
				}
                points.gameObj.SetActive(value > 0);
            }
		}

		public Vector2 Size
		{
			// Create parents the border star to the ResultStar object, so Size follows that
			// object's x scale; setting (540, 540) makes the uniform scale 540 / 270 = 2.
			get{ return size * borderStar.transform.parent.localScale.x;}
			set
			{ 
				borderStar.transform.parent.localScale = Vector3.one * value.x / size.x;
			}
		}

		Tween fillTw = null;
		void OnDestroy()
		{
			if( (fillTw != null) && fillTw.IsPlaying() ) fillTw.Kill(); 
		}
	}
}
