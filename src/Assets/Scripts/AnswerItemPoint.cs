/*
 * Wraps one star sprite. It maps a fill state (blank, gray, gold) to a texture and a display mode
 * (hidden, half, full) to the sprite's mask mode, and plays DOTween animations on the sprite. Both
 * setters ignore a value equal to the current one and do nothing while sprite is null, so sprite
 * must be assigned before the first state or mode is set. Entering Gold plays a bounce, and
 * AnimBlank gives a long pulsing highlight. Each animation first completes any tween already
 * running on the sprite's transform.
 */
using UnityEngine;
using DG.Tweening;
using Cyvibex.Utils;

public class AnswerItemPoint
{
    public enum State
    {
        Unknown,
        Gold,
        Gray,
        Blank
    }

    public string spriteTextureBlank = "Textures/Stars/star_contour";
    public string spriteTextureGray = "Textures/Stars/star_gray_border";
    public string spriteTextureGold = "Textures/Stars/star_yellow_border";

	public SpriteWithMask sprite;
    public bool selected;
    /// <summary>
    /// Starts at Unknown, so the first assignment of Blank passes the equality check and applies
    /// the blank texture.
    /// </summary>
    private State _state;

    /// <summary>
    /// While true, the DisplayMode setter ignores every change, so any mode wanted for an invisible
    /// point must be set before this flag.
    /// </summary>
    public bool isInvisible;

    /// <summary>
    /// Appends "2" to each path, replacing the field initializer values; for example, the blank
    /// texture becomes "Textures/Stars/star_contour2".
    /// </summary>
    public AnswerItemPoint()
    {
        string path = "2";
        spriteTextureBlank = "Textures/Stars/star_contour" + path;
        spriteTextureGray = "Textures/Stars/star_gray_border" + path;
        spriteTextureGold = "Textures/Stars/star_yellow_border" + path;
    }

    public State ItemState
    {
		get
		{
			return _state;
		}
		set
		{
			if (_state != value && sprite != null)
			{
                _state = value;
                switch (_state)
				{
					case State.Blank:
						sprite.SetTexture(spriteTextureBlank);
						selected = false;
						break;
					case State.Gold:
						sprite.SetTexture(spriteTextureGold);
                            // Runs before the caller updates DisplayMode, so AnimGold's sound
                            // check sees the mode the point had before this change.
                            AnimGold();
						selected = true;
						break;
					case State.Gray:
						sprite.SetTexture(spriteTextureGray);
						selected = true;
						break;
					default:
						sprite.SetTexture(spriteTextureBlank);
						selected = false;
						break;
				}
			}
		}
    }

    public enum Mode
    {
        Unknown,
        Hidden,
        Half,
        Full
    }
    private Mode _mode;
    public Mode DisplayMode
    {
        set
        {
            if(_mode != value && sprite != null && !isInvisible)
            {
                _mode = value;
                switch(_mode)
                {
                    case Mode.Full:
                        sprite.SetDisplayMode(SpriteWithMask.DisplayMode.Full);
                        break;
                    case Mode.Half:
                        sprite.SetDisplayMode(SpriteWithMask.DisplayMode.Half);
                        break;
                    case Mode.Hidden:
                    default:
                        sprite.SetDisplayMode(SpriteWithMask.DisplayMode.Hidden);
                        break;
                }
            }
        }
        get
        {
            return _mode;
        }
    }
    public void AnimGold()
    {
        if (sprite != null)
        {
            // The bubble sound plays only when no other sound is playing and the star is at least
            // half visible, so several stars turning gold in a row do not stack sounds.
            if (!CyvibexController.soundControl.IsPlaying())
            {
                if (_mode == Mode.Full || _mode == Mode.Half)
                {
                    CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.bubbleApear);
                }
            }
            // Completing with callbacks snaps earlier tweens to their end values, so the new scale
            // and move start from a settled transform rather than competing with a running tween.
            if (DOTween.IsTweening(sprite.transform))
            {
                DOTween.Complete(sprite.transform, true);
            }
            sprite.Color = Color.white;
            // Scales to 3 over 0.3 s, then back to 1 over 0.3 s; meanwhile the star drops by its
            // own height at z -6 and returns to y 0 at z -5, about 0.6 s in total.
            sprite.transform.DOScale(3f, 0.3f).OnComplete(() => { sprite.transform.DOScale(1f, 0.3f); });
            sprite.transform.DOLocalMove(new Vector3(sprite.transform.localPosition.x,
                -sprite.Size.y, -6), 0.3f).OnComplete(() => { sprite.transform.DOLocalMove(new Vector3(sprite.transform.localPosition.x,
                 0, -5), 0.3f); });
        }
    }

    public void AnimBlank()
    {
        if (sprite != null)
        {
            // Ten yoyo loops of 0.3 s pulse for 3 s; because the count is even, scale and position
            // end back at their starting values.
            int loops = 10;

            if (DOTween.IsTweening(sprite.transform))
            {
                DOTween.Complete(sprite.transform, true);
            }
            // Dims the star to gray for the pulse; the scale tween's completion restores white.
            sprite.Color = new Color(0.4f, 0.4f, 0.4f);

            sprite.transform.DOScale(1.5f, 0.3f).SetLoops(loops, LoopType.Yoyo).OnComplete(() => { sprite.Color = Color.white; });
            sprite.transform.DOLocalMove(new Vector3(sprite.transform.localPosition.x,
                0.2f * -sprite.Size.y, -6), 0.3f).SetLoops(loops, LoopType.Yoyo);
        }
    }
}
