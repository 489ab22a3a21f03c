/*
 * Sizes and colours a tk2d sliced-sprite blank in scaled units and reports overlap with a collider
 * named check. The check collider's parent sprite is tinted pale yellow while they overlap and
 * reset to white on exit, with isStay following the overlap.
 */
using UnityEngine;

namespace Cyvibex.TaskScripts.FillBlanksWithImages
{
	
	public class HideTextScript : CyvibexController 
	{
	    [HideInInspector]
	    public string textFromLeft;

	    [HideInInspector]
	    public string textFromRight;

	    [HideInInspector]
	    public string currentText;

	    [HideInInspector]
	    public string correctText;

	    [HideInInspector]
	    public string replacementText;

	    [HideInInspector]
	    public string revealedPartOfHiddenText;

	    public string maskText;

	    [HideInInspector]
	    public int selfIdx = -1;

	    [HideInInspector]
	    public int iconIdx = -1;

	    [HideInInspector]
	    public int firstCharPosIdx = -1;

	    [HideInInspector]
	    public int score = 0;

	    [HideInInspector]
	    public bool isStay = false;

	    [HideInInspector]
	    public bool isDone = false;

	    [HideInInspector]
	    public bool isDotsReady = false;

	    private Transform parentTrans;

	    private tk2dSlicedSprite sprite;

	    /// <summary>
	    /// With scale (2, 2), setting (100, 40) stores dimensions (50, 20) and reading gives (100,
	    /// 40) back; before Awake finds the sprite, reads return zero and writes are dropped.
	    /// </summary>
	    public Vector2 Size
	    {
	        get
	        {
	            if (sprite != null)
	            {
	                return (sprite.dimensions * sprite.scale);
	            }
	            return Vector2.zero;
	        }

	        set
	        {
	            if (sprite != null)
	            {
	                sprite.dimensions = value / (Vector2)sprite.scale;
	            }
	        }
	    }

	    public Color Color
	    {
	        set
	        {
	            if (sprite != null)
            	{
            	    sprite.color = value;
            	}
	        }
	    }

	    private void Awake()
	    {
	    	if (sprite == null)
            {
                sprite = GetComponent<tk2dSlicedSprite>();
            }
	    }

	    private void OnTriggerExit(Collider other)
	    {
	        if (other.name == "check") 
	        {            
	            // The sprite that gets tinted belongs to the check collider's parent, not to the
	            // collider itself.
	            parentTrans = other.transform.parent.transform;
	            parentTrans.GetComponent<tk2dBaseSprite>().color = Color.white;
	            isStay = false;
	        }
	    }

	    private void OnTriggerStay(Collider other)
	    {
	        if (other.name == "check") 
	        {
	            parentTrans = other.transform.parent.transform;
	            // The tint is reapplied on every frame of the overlap.
	            parentTrans.GetComponent<tk2dBaseSprite>().color = new Color(1f, 0.92f, 0.5f);
	            isStay = true;
	        }
	    }
	}
}
