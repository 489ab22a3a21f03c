/*
 * Tracks whether this 2D trigger overlaps a collider whose name contains "imagePlaceholder":
 * isStay is set on every overlapping frame and cleared on exit.
 */
using UnityEngine;

namespace Cyvibex.TaskScripts.ChooseAnswerDrop 
{	
	public class DropScript : CyvibexController 
	{
	    [HideInInspector]
	    public bool isStay = false;

	    private void OnTriggerExit2D(Collider2D other)
	    {
	        if (other.name.Contains("imagePlaceholder"))
	        {
	            isStay = false;
	        }
	    }

	    private void OnTriggerStay2D(Collider2D other)
	    {
	        if (other.name.Contains("imagePlaceholder"))
	        {
	            isStay = true;
	        }
	    }
	}

}
