using UnityEngine;
using DG.Tweening;
using Cyvibex.Common;
using Cyvibex.Utils;

/// <summary>
/// The score won or spent ("+5", "-10", a short message) flies up from where it was got and fades out.
/// </summary>
public class ScoreFly : CyvibexController
{
	public const float defaultDuration = 1.2f;

	ISunText scoreText;

	/// <summary>
	/// Shows the text at the world position pos under parentTrf; it flies up for duration seconds (default when below 0)
	/// in that color (yellow by default), larger when isLarge.
	/// </summary>
	public static ScoreFly Show(Transform parentTrf, string text, Vector3 pos, float duration = -1f, Color color = default(Color), bool isLarge = false)
	{
		GameObject go = new GameObject("ScoreFlyObj");
		go.transform.SetParent(parentTrf);
		// A z of exactly 0 counts as unset and is replaced by scoreFlyPosZ, so a text can never be
		// placed at z = 0.
		go.transform.position = new Vector3(pos.x, pos.y, pos.z == 0f ? scoreFlyPosZ : pos.z);
		ScoreFly scoreFly = go.AddComponent<ScoreFly>();
		// default(Color) is transparent black, so that color cannot be asked for; it always
		// becomes yellow.
		scoreFly.Fly(text, duration < 0f ? defaultDuration : duration, color == default(Color) ? ColorUtils.cyvibexColors[CyvibexColors.Yellow] : color, isLarge);
		return scoreFly;
	}

	void Fly(string text, float duration, Color color, bool isLarge)
	{
		float fontSize = isLarge ? 60f : 45f;
		scoreText = UTextCreate.CreateUiTextGO(gameObject, "Text");
		scoreText.alignment = TextAnchor.MiddleCenter;
		scoreText.TextContainerSize = new Vector2(ScreenWidth * 0.8f, fontSize * 1.5f);
		scoreText.transf.localPosition = Vector3.zero;
		scoreText.SetShadow(defaultBlackColor, new Vector2(2f, -2f));
		scoreText.FontSize(fontSize);
		scoreText.color = color;
		scoreText.text = text;

		// Starts at half size and grows back in the first quarter, while rising padding * 6 over
		// the whole time. With 1.2 s: grown by 0.3 s.
		transform.localScale = Vector3.one * 0.5f;
		transform.DOScale(1f, duration * 0.25f).SetEase(Ease.OutBack);
		transform.DOLocalMoveY(transform.localPosition.y + padding * 6f, duration).SetEase(Ease.OutCubic);
		// The fade waits half the duration and runs for the other half (0.6 s + 0.6 s by default).
		// It scales the given alpha, so a translucent color fades from its own alpha.
		DOTween.To(() => 1f, a => {
			if (scoreText != null)
			{
				Color c = scoreText.color;
				c.a = color.a * a;
				scoreText.color = c;
			}
		}, 0f, duration * 0.5f).SetDelay(duration * 0.5f).OnComplete(() => {
			// Unity's null check: skips the cleanup if the object was already destroyed. DOKill
			// stops the scale and move tweens first.
			if (this != null)
			{
				transform.DOKill();
				Destroy(gameObject);
			}
		});
	}
}
