/*
 * Stacks sprite objects in a column under this cell, and lays out the whole list again from the
 * cell's top edge each time one is added.
 */
using System.Collections.Generic;
using UnityEngine;

public class CellHelper : MonoBehaviour
{
    List<GameObject> sprObjsList = new List<GameObject>();
    
Vector2 cellSize;
public Vector2 CellSize
{
    set{
              cellSize = value;  
    }
}

public void AddNewSpr(GameObject sprObj)
{
    sprObj.transform.SetParent(this.transform);
    sprObj.transform.localScale = Vector3.one;
    sprObjsList.Add(sprObj);
    SetLocPos();
}

    private void SetLocPos()
    {
        for(int i = 0;i < sprObjsList.Count; i ++)
        {
            Vector2 emmitterSize = sprObjsList[i].GetComponent<Renderer>().bounds.size;
            // The first object's top touches the cell's top edge, and each later object sits right
            // under the one before it. With cell height 100 and object heights 20 and 30, the
            // first gets y = 50 - 10 = 40 and the second gets 40 - 10 - 15 = 15.
            float sprPosY = cellSize.y/2 - emmitterSize.y/2;
            if(i>0)
            {
                Vector2 prevEmitterSize = sprObjsList[i-1].GetComponent<Renderer>().bounds.size;
                sprPosY = sprObjsList[i-1].transform.localPosition.y - prevEmitterSize.y/2 - emmitterSize.y/2;
            }
            sprObjsList[i].transform.localPosition = new Vector3(0, sprPosY, -1);
        }
    }
}
