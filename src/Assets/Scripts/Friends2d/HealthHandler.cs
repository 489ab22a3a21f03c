/*
 * Keeps a player health value in static state, shows it as text and as a horizontally clipped
 * heart sprite, and starts the game-over path once it drops below zero. Awake fills the static
 * sprite and text references that Init and AddPoints use.
 */
using UnityEngine;


namespace Friends2d
{
  public class HealthHandler
    : MCtrl
  {
     private static tk2dClippedSprite heartUpSpr;
     
     public static int points = 100;
     
     
     private static ISunText textMesh;
     
     
     
     private void Awake()
     {
         heartUpSpr = GetComponent<tk2dClippedSprite>();
         textMesh      = UTextCreate.CreateUiTextGO(gameObject, "ScoreText", true);
         textMesh.Init(new Vector2(3f, 1f), 1f, Color.white, "", TextAnchor.MiddleRight, new Vector2(1f, 0.5f));
         textMesh.transf.localPosition = new Vector3(-0.9f, 0.1f, 2f);
     }

     public static void Init(int point)
     {
        if( point >= 0 && textMesh != null )
        {
            points = point;
            textMesh.text = point.ToString();
        }
        // The clip is reset to full width whatever point value is passed.
        if( heartUpSpr != null ) heartUpSpr.ClipRect = new Rect(0f, 0f, 1f, 1f); // 100%
     }


     public static void AddPoints(int count)
     {
        if (count < 0)
            MCtrl.PlayOneShot(audioClips.clip_Ouch);
        // Gains are divided by dificultyCoef, while losses apply unchanged; for example, a count
        // of 10 with a coefficient of 2 adds 5.
        var countForSave = count > 0 ? count / dificultyCoef : count;

        points += (int)countForSave;
        resultHealthPoints += (int)countForSave;
        
        if( points >= 0 )
        {
            if( textMesh != null )
                textMesh.text = points.ToString();
            // 100 points is full width, so 40 points clips the heart to 0.4 of its width, and
            // values above 100 stay at 1.
            var percent = points * 0.01f;
            if (percent > 1f) percent = 1f;
            if (percent < 0f) percent = 0f;
            heartUpSpr.ClipRect = new Rect(0f, 0f, percent, 1f);
        }
        else
        {   // Game Over !!!
            // Below zero, the player's position is stored and the health result is reset to 100
            // before control passes to followCamera.
            MCtrl.resultPlayerXpos = playerChSet.transform.localPosition.x;
            MCtrl.resultPlayerYpos = playerChSet.transform.localPosition.y;
            MCtrl.resultHealthPoints = 100;
            followCamera.SetPlayerPos(100, ScoreHandler.points, false);
        }
     }

  }
}
