/*
 * Wires a button to put a two-line string into a Text and logs the Text's preferred size.
 */
using UnityEngine;
using UnityEngine.UI;


public class testUI : MonoBehaviour
{
    public Button testButton;
    public Text testText;

    void Start()
    {
        testButton.onClick.AddListener(onButtonClick);
        Debug.Log("size.y = " + testText.preferredWidth);

    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void createButton()
    {

    }

    public void onButtonClick()
    {
        // The \r\n break makes the text two lines tall.
        string str = "ddjhg\r\nerwerw";
        testText.text = str;
        Debug.Log("text width = " + testText.preferredWidth
            + "   text height = " + testText.preferredHeight);

    }
}
