using UnityEngine;
using UnityEngine.UI;

public class TextWrapper : MonoBehaviour
{
    public string text;
    // Start is called before the first frame update
    void Start()
    {
        text = null;
        // Needs a TextAsset named "test" under a Resources folder; otherwise reading .text throws.
        text= Resources.Load<TextAsset>("test").text;

        //  if already has a text component
        //  check to prevent nullreferenceexception
        Text component = GetComponent<Text>();
        if (component != null)
        {
            component.text = HindiCorrector.Correct(text);
        }


    }
}
