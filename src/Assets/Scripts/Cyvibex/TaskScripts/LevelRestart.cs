/*
 * Reloads the currently loaded scene when a left-button press this frame raycasts onto a collider
 * named "Restart" within the shared ray distance.
 */
using UnityEngine;
namespace Cyvibex.TaskScripts
{
    public class LevelRestart : MonoBehaviour
    {
        void Update()
        {
            Vector3 mousePosition = InputS.mousePosition;
            RaycastHit hit;
            if (Input.GetMouseButtonDown(0))
            {
                if (Physics.Raycast(Camera.main.ScreenPointToRay(mousePosition), out hit, CyvibexController.RayDistance))
                {
                    if (hit.collider.name == "Restart")
                    {
                        Application.LoadLevel(Application.loadedLevel);
                    }
                }
            }
        }
    }
}
