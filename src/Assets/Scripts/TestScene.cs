using UnityEngine;

public class TestScene : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Logs once at start and does nothing per frame.
        Debug.Log("Test scene loaded.");
    }

    // Update is called once per frame
    void Update()
    {

    }
}
