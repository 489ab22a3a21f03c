/*
 * Toggles a global pause: holding Right Shift while pressing P flips Time.timeScale between 0 and
 * 1, checked each frame by an endless coroutine that keeps running while time is frozen.
 */
using System.Collections;
using UnityEngine;

public class PauseControlGlobal : MonoBehaviour
{
    void Start()
    {
        StartCoroutine(PauseCoroutine());
    }

    IEnumerator PauseCoroutine()
    {
        while (true)
        {
            if (Input.GetKeyDown(KeyCode.P) && Input.GetKey(KeyCode.RightShift))
            {
                if (Time.timeScale == 0)
                {
                    Time.timeScale = 1;
                }
                else
                {
                    Time.timeScale = 0;
                }
            }
            yield return null;
        }
    }
}
