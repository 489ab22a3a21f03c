/*
 * Word piece that keeps a list of the trigger colliders it currently overlaps, ignoring any whose
 * name matches its own. It can animate a turn about the X axis, or be marked done at once, which
 * renames it to "lt_".
 */
using UnityEngine;
using System.Collections.Generic;

namespace Cyvibex.TaskScripts.Common
{
    public class WordScript : MonoBehaviour
    {
        [HideInInspector]public int iMarkGroup = -1;
        [HideInInspector]public int inxWord;
        [HideInInspector]public bool bStartRotate = false;
        [HideInInspector]public bool Dragged;
        [HideInInspector]public bool isMarkDef = false;
        [HideInInspector]public List<GameObject> listCollisionObjs;

        float fTimeRot = 0f;
        float maxAngle = 270f;
        float minAngle;

        void Awake()
        {
            listCollisionObjs = new List<GameObject>();
        }

        public void ClearListColl()
        {
            listCollisionObjs.Clear();
        }
        // Update is called once per frame
        void Update()
        {
            if (bStartRotate)
            {
                fTimeRot += Time.deltaTime * 1.5f;
                // LerpAngle clamps t at 1, so at 1.5 per second the turn from minAngle (0 unless
                // set) to 270 ends after about 0.67 s.
                transform.eulerAngles = new Vector3(Mathf.LerpAngle(minAngle, maxAngle, fTimeRot), 0, 0);
            }
        }

        void OnTriggerEnter(Collider other)
        {
            // The check compares names, so after MarkDone this item ignores every other object
            // also named "lt_".
            if (other.gameObject.name != gameObject.name)
                listCollisionObjs.Add(other.gameObject);
        }

        void OnTriggerExit(Collider other)
        {
            if (other.gameObject.name != gameObject.name)
                listCollisionObjs.Remove(other.gameObject);
        }

        public void MarkDone()
        {
            // Turns the item in one step by the same 270 degrees the animation reaches.
            transform.Rotate(maxAngle, 0, 0);
            gameObject.name = "lt_";
            isMarkDef = true;
        }
    }
}
