/*
 * Runs a sorting task: the items of every group are shuffled into one row, and the user drags each
 * one onto the cell of the group it belongs to. Start checks the task and hands SetAreas to
 * LoadTaskAreas, which builds the group cells and item cells. Update then handles press, drag and
 * release, DropItem judges each release, and CheckAllCorrect reports progress. itemGroups,
 * itemTexts and placed are parallel arrays indexed like items, and SaveResult writes the placed
 * texts for each group.
 */
using UnityEngine;

using Cyvibex.Models.Tasks;
using Cyvibex.Models.Results;
using Cyvibex.TaskScripts.Common;

namespace Cyvibex.TaskScripts
{
/// <summary>
/// Classify, the default view: the groups laid out as the task's layout gives them, the items of all groups in a row beneath.
/// An item dragged onto its own group stays there; dropped on another group (or nowhere) it goes back to its place.
/// </summary>
public class TaskClassifyScript : TaskScript
{
    TaskClassify task;

    GameObject[] groupCells;
    GameObject[] items;
    /// <summary>
    /// Parallel to items: each item's group index and text, and whether it has been placed in its
    /// group.
    /// </summary>
    int[] itemGroups;
    string[] itemTexts;
    bool[] placed;

    GameObject dragged;
    /// <summary>
    /// The offset from the pointer to the item at the press, so the item does not jump under the
    /// pointer while dragged.
    /// </summary>
    Vector3 dragOffset;

    void Start()
    {
        task = InitCurrentTask() as TaskClassify;

        if (task == null)
            return;

        // Without groups there is nothing to lay out, so the task quits.
        if (task.itemGroups == null || task.itemGroups.Length == 0)
        {
            Debug.LogWarning("No Item Groups !");
            Quit();
            return;
        }

        LoadTaskAreas(new TaskAreas(SetAreas));
    }

    private void SetAreas(Task.Area[] areasData, BoxCollider bkgCollider)
    {
        if (oWorkArea == null)
        {
            Debug.LogWarning("Error while create Area from backend!");
            Quit();
            return;
        }

        Vector2 size = oWorkArea.GetComponent<BoxCollider>().size;
        Vector2 pad = new Vector2(CyvibexController.padding, CyvibexController.padding);
        GameObject groupsArea = TaskUtils.CreateArea(null, "groupsArea", oWorkArea, size.y * 0.15f, new Vector2(size.x, size.y * 0.7f), Color.clear);
        GameObject itemsArea = TaskUtils.CreateArea(null, "itemsArea", oWorkArea, -size.y * 0.35f, new Vector2(size.x, size.y * 0.3f), Color.clear);

        int rows = task.rows, cols = task.cols;
        // A layout too small for the groups falls back to one row: 2 by 2 with 5 groups becomes 1
        // by 5.
        if (rows * cols < task.itemGroups.Length)
        {
            rows = 1;
            cols = task.itemGroups.Length;
        }
        groupCells = TaskUtils.CreateAreasGrid(rows, cols, groupsArea, pad, pad, false, TaskChooseAnswers.ItemType.Rect, default(Color), null, null, true);
        for (int i = 0; i < task.itemGroups.Length; i++)
        {
            // A title goes into the layout cell from GroupCell, which may differ from the cell
            // with the group's own index.
            groupCells[GroupCell(i)].transform.Find("Text").GetComponent<ISunText>().text = task.itemGroups[i].title;
        }

        int count = 0;
        foreach (var group in task.itemGroups)
            count += group.items != null ? group.items.Length : 0;

        itemGroups = new int[count];
        itemTexts = new string[count];
        placed = new bool[count];
        int k = 0;
        for (int i = 0; i < task.itemGroups.Length; i++)
        {
            // Groups without items add nothing, matching how count was summed above.
            if (task.itemGroups[i].items == null)
                continue;
            foreach (var item in task.itemGroups[i].items)
            {
                itemGroups[k] = i;
                itemTexts[k] = item.text;
                k++;
            }
        }
        // the items come mixed
        for (int i = count - 1; i > 0; i--)
        {
            // Random.Range with ints excludes its upper bound, so j runs from 0 to i; both arrays
            // swap together, so each text keeps its group.
            int j = Random.Range(0, i + 1);
            int g = itemGroups[i]; itemGroups[i] = itemGroups[j]; itemGroups[j] = g;
            string t = itemTexts[i]; itemTexts[i] = itemTexts[j]; itemTexts[j] = t;
        }

        items = TaskUtils.CreateAreasGrid(1, count, itemsArea, pad, pad, false, TaskChooseAnswers.ItemType.Rect, default(Color), null, null, true);
        for (int i = 0; i < count; i++)
        {
            items[i].name = "item_" + i;
            items[i].transform.Find("Text").GetComponent<ISunText>().text = itemTexts[i];
        }

        SetTask();
    }

    // the grid cell of the group: its position in the layout
    int GroupCell(int group)
    {
        int pos = task.itemGroups[group].position;
        // A position outside the grid falls back to the group index.
        return pos >= 0 && pos < groupCells.Length ? pos : group;
    }

    void Update()
    {
        if (!InitBaseTaskUpdate())
            return;

        if (InputS.GetMouseButtonDown(0))
        {
            foreach (RaycastHit hit in Physics.RaycastAll(MainCamera.ScreenPointToRay(posMouse)))
            {
                int k = System.Array.IndexOf(items, hit.collider.gameObject);
                // Placed items are skipped, so a placed item cannot be dragged again.
                if (k >= 0 && !placed[k])
                {
                    dragged = items[k];
                    dragOffset = dragged.transform.position - new Vector3(posDrag.x, posDrag.y, dragged.transform.position.z);
                    StopHintHelper();
                    break;
                }
            }
        }
        else if (dragged != null && InputS.GetMouseButton(0))
        {
            dragged.transform.position = new Vector3(posDrag.x, posDrag.y, dragged.transform.position.z) + dragOffset;
        }
        else if (dragged != null && InputS.GetMouseButtonUp(0))
        {
            DropItem(System.Array.IndexOf(items, dragged));
            dragged = null;
        }
    }

    void DropItem(int k)
    {
        int cell = -1;
        foreach (RaycastHit hit in Physics.RaycastAll(MainCamera.ScreenPointToRay(posMouse)))
        {
            cell = System.Array.IndexOf(groupCells, hit.collider.gameObject);
            if (cell >= 0)
                break;
        }

        if (cell >= 0 && cell == GroupCell(itemGroups[k]))
        {
            placed[k] = true;
            // SetParent keeps the world position here, so the item stays where it was dropped.
            items[k].transform.SetParent(groupCells[cell].transform);
            CheckAllCorrect();
        }
        else
        {
            // a wrong group does not take it: back to its place
            items[k].transform.localPosition = items[k].GetComponent<ItemAnim>().startPosition;
        }
    }

    bool CheckAllCorrect(bool isLoad = false)
    {
        int count = 0;
        foreach (bool p in placed)
        {
            if (p)
                count++;
        }
        // With no items at all, 0 equals 0, so the task counts as done.
        bool ok = count == placed.Length;

        SelectedAnswCount = count;
        NotifyOnNewAnswerGiven(ok, isLoad);
        return ok;
    }

    public override void SaveResult()
    {
        // Nothing is saved in preview mode, before loading, or before SetAreas has built placed.
        if (PreviewMode || !_loaded || task == null || placed == null)
            return;

        TaskClassifyResult result = new TaskClassifyResult(task.taskId);
        result.answers = new string[task.itemGroups.Length];
        for (int i = 0; i < result.answers.Length; i++)
        {
            result.answers[i] = "";
        }
        for (int k = 0; k < placed.Length; k++)
        {
            // Texts follow the shuffled item order, each ending in |: group 0 with cat and dog
            // placed gives cat|dog|; a group with nothing placed keeps an empty string.
            if (placed[k])
                result.answers[itemGroups[k]] += itemTexts[k] + "|";
        }

        if (isCorrectAllAnswers)
            currStatus = TaskResult.Status.Done;
        else
            currStatus = TaskResult.Status.FullyViewed;

        SaveCurrentResult(result);
    }
}

}
