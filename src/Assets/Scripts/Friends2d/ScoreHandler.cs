/*
 * Keeps the score in a static counter, copies it into MCtrl.resultScores and shows it in a text
 * created on Awake. The static methods also work before any Awake and then skip the display; a
 * second Awake replaces the shared text.
 */
using UnityEngine;


namespace Friends2d
{
  public class ScoreHandler
    : MCtrl
  {
     public static int points = 0;
     
     
     private static ISunText textMesh;
     
     
     
     private void Awake()
     {
         textMesh      = UTextCreate.CreateUiTextGO(gameObject, "ScoreText", true);
         textMesh.Init(new Vector2(3f, 1f), 1f, Color.white, "", TextAnchor.MiddleRight, new Vector2(1f, 0.5f));
         textMesh.transf.localPosition = new Vector3(-0.9f, 0.1f, 2f);
     }

     public static void Init(int point)
     {
        // A negative value is ignored and the score stays as it was.
        if( point >= 0 )
        {
            points = point;
            MCtrl.resultScores = points;
            if( textMesh != null )
                textMesh.text = point.ToString();
        }
     }


     public static void AddPoints(int count)
     {
        points += count;
        // Clamped at zero: AddPoints(-5) at 3 points gives 0.
        if( points < 0 )
            points = 0;
        MCtrl.resultScores = points;
        if( textMesh != null )
            textMesh.text = points.ToString();
     }

  }
}
