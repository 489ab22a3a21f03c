/*
 * Shows a looping circular progress sector from a prefab. CreateInstance loads the prefab, sets up
 * its CircleTimerScript and places it in front of the messages or under a parent. FixedUpdate then
 * draws progress values 0, 2, … 100, and 102 wraps back to 0.
 */
using Cyvibex;
using Cyvibex.TaskScripts.Common;
using UnityEngine;

public class SimpleTimer : MonoBehaviour
{
	CircleTimerScript circleTimerScript = null;
	GameObject instance = null;
	int progress = 0;

	void Init()
	{
		circleTimerScript = GetComponent<CircleTimerScript>();
	 circleTimerScript.SetShowMode(false, false, 1, 16);
	}

	public static GameObject CreateInstance(Transform parentTrf = null)
	{
		GameObject go = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Common/prefSimpleTimer")) as GameObject;
		SimpleTimer st = go.GetComponent<SimpleTimer>();
		st.Init();
		if (parentTrf == null)
		{
			go.transform.localPosition = new Vector3(0, 0, CyvibexController.messagePosZ - CyvibexController.padding);
		}
		else
		{
			go.transform.SetParent(parentTrf);
			go.transform.localPosition = new Vector3(0, 0, -CyvibexController.padding);
		}

		return go;
	}

	void FixedUpdate()
	{
		circleTimerScript.UpdateSector(progress);
		progress+=2;

		if(progress > 100)
		{
		 progress = 0;
		}
	}
}
