/*
 * Scratch scene whose Start creates a child object at z -50 and has SpineTask build a Spine
 * skeleton into it from a local resource path. The other members try out draining an Image fill or
 * a material _Cutoff value over time, showing a screenshot sprite that fades out, and reading and
 * writing text files.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using DG.Tweening;
using Spine.Unity;
using Cyvibex;
using Cyvibex.Common;
using Cyvibex.TaskScripts;
using Cyvibex.TaskScripts.Common;
using UnityEngine;
using UnityEngine.UI;

public class TestMikeScene : MonoBehaviour
{
    public GameObject TextEffect;
    public GameObject TextPos;

    private int iCountProgress = 0;
    private bool timerEnable = false;
    public Ease easeEffect = Ease.InOutBack;

    private float targetTime = 0.005f;

    public float timeToComplete= 2f;

    float i = 1.0f;

    void Awake() {
        Debug.Log("Test scene loaded.");
    }

    // Start is called before the first frame update
    void Start()
    {
         GameObject newSpine = new GameObject("TestSpine");
        newSpine.transform.SetParent(this.transform);
        newSpine.transform.localPosition = new Vector3(0,0,-50);
        SpineTask.CreateSkeletonObjFromLocal("Prefabs/Spine/textBoxTest/skeleton", newSpine,1,0,"", null);
        
    }


    /// <summary>
    /// Collects each distinct character in order of first appearance. ReadString returns null for a
    /// missing file, and Length then throws.
    /// </summary>
    public void CompareLettersAndRemove()
    {
        string originalString = ReadString("D:/Unity_Projects_D/Fonts/LettersForBitmap.txt");
        List<char> listLetters = new List<char>();
        for(int i=0; i<originalString.Length; i++)
        {
            if(!listLetters.Contains(originalString[i]))
                listLetters.Add(originalString[i]);
        }

    }

    // Update is called once per frame
    void Update()
    {

    }
    void InitTimer()
    {
        // rate is the fraction of the timer covered per second, so timeToComplete 2 gives 0.5.
        rate = 1.0f / timeToComplete;
    }
    void LogProgress()
    {
        if(timerEnable)
        {
	    	// Every 0.005 s of added-up frame time, the counter grows by 5 and the fill is set
	    	// from its natural log. A counter of 5 gives ln 5 ≈ 1.6, which truncates to 1, so
	    	// fillAmount becomes 0.99.
	    	targetTime -= Time.deltaTime;

	    	if(targetTime <= 0.0f)
	    	{
	    		targetTime = 0.005f;
	    		iCountProgress = iCountProgress+5;

	    		float value = Mathf.Log(iCountProgress)*1f;
                SetProgress((int)(value));
	    		if(value>=100)
	    		{
	    			iCountProgress = 1;

	    			return;
	    		}

	    	}
        }
    	return;
    }
     public void SetProgress(int iPercent) 
     {
        // The fill runs opposite to the percentage, so 25 gives 0.75, and dividing by 100f keeps
        // the division in floating point.
        this.gameObject.GetComponent<Image>().fillAmount = 1f-(iPercent/ 100f);
     }

float rate; // how fast timer will progress

void test4 () {
    // A left click whose ray hits any collider resets i to 0 and turns the timer on. Releasing the
    // right button turns it off and restores a full fill.
    if (Input.GetMouseButtonDown(0))
    {
        
        RaycastHit hit;
        if (Physics.Raycast(Camera.main.ScreenPointToRay(InputS.mousePosition), out hit, CyvibexController.RayDistance) && hit.collider != null)
        {
            // Raycast fired from the mouse hit the collider of this game object.
            i = 0f;
            timerEnable = true;
        }
    }
if (Input.GetMouseButtonUp(1))
    {
    
	timerEnable = false;
	iCountProgress = 0;
	rate = 1.0f / timeToComplete;
	this.gameObject.GetComponent<Image>().fillAmount = 1f;
    }
// Increment 'i' using the inverse of timeToComplete as the increment (so 0.5f will take 2 seconds to complete.. etc)
if (i < 1.0f && timerEnable) {
        // rate starts at 0, so i does not move until InitTimer or a right-button release sets it.
        // Once running, rate drops by 0.001 each frame while it is above 0.002, and the fill stops
        // shrinking once i reaches 0.95.
        i += Time.deltaTime * rate;
        if (i > 0.01f && rate >0.002f)
        rate -= 0.001f;
	if(i<0.95f)
    	this.gameObject.GetComponent<Image>().fillAmount -= Time.deltaTime * rate;
} 

}

    IEnumerator RadialProgress(float time)
    {
        float rate = 1.0f / time;
        float i = 0.0f;
        // Advances one step per frame, so the last step may push _Cutoff a little past 1. The
        // local rate and i hide the fields of the same name.
        while (i < 1.0f) {
            i += Time.deltaTime * rate;
            // Do actual progress here
            gameObject.GetComponent<Renderer>().material.SetFloat("_Cutoff", i);
            yield return null;
        }
    }

 void test3 () {
    if (Input.GetMouseButtonDown(0))
    {
        
        RaycastHit hit;
        if (Physics.Raycast(Camera.main.ScreenPointToRay(InputS.mousePosition), out hit, CyvibexController.RayDistance) && hit.collider != null)
        {
            // Raycast fired from the mouse hit the collider of this game object.
            i = 0f;
        }
    }
// Releasing the right button sets _Cutoff to 0 but leaves i alone, so a sweep already under way
// overwrites it on the next frame.
if (Input.GetMouseButtonUp(1))
    {
    
	gameObject.GetComponent<Renderer>().material.SetFloat("_Cutoff", 0);
    }
// Increment 'i' using the inverse of timeToComplete as the increment (so 0.5f will take 2 seconds to complete.. etc)
if (i < 1.0f) {
        i += Time.deltaTime * rate;
        gameObject.GetComponent<Renderer>().material.SetFloat("_Cutoff", i);
} 

}

void test1()
{

    // Copies the current screen into an RGB texture and shows it as a 200 by 300 sprite quad. Its
    // material then fades to transparent over 1 second, and the quad is destroyed when the fade
    // completes.
    Texture2D texScreenshot = new Texture2D(Screen.width,
			Screen.height, TextureFormat.RGB24, false);
    texScreenshot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height),
			0, 0);
		texScreenshot.Apply();
            GameObject scrSprite=TaskUtils.CreateSpriteQuad (texScreenshot, new Vector2(200,300), null, "");
            scrSprite.GetComponent<Renderer>().material.DOFade(0, 1).OnComplete(()=>{
                Destroy(scrSprite);
            });
}



    // load a string from a file
    public static string ReadString(string absolutePath)
    {
        if(File.Exists(absolutePath))
        {
            StreamReader reader = new StreamReader(absolutePath);
            string text = reader.ReadToEnd();
            reader.Close();
            return text;
        }
        return null;
    }

    // save a string to a file
    public static void WriteString(string absolutePath, string s)
    {
        // The directory is created first so the writer can open files in new folders, and an
        // existing file is overwritten.
        Directory.CreateDirectory(Path.GetDirectoryName(absolutePath));
        StreamWriter writer = new StreamWriter(absolutePath);
        writer.Write(s);
        writer.Close();
    }

}
