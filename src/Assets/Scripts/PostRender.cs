/*
 * Captures a 200 by 200 region from the bottom-left of the screen as a JPG, writes it to
 * SavedRT.jpg under persistentDataPath, then reads that file back and shows it as the texture of
 * the object named Plane1. TakeScreenShot is a coroutine and has to be started with
 * StartCoroutine. SaveToFilePng writes any render texture out as a PNG and puts back whichever
 * render texture was active before.
 */
using System.Collections;
using UnityEngine;

public class PostRender : MonoBehaviour {
    void Start()
    {
    }

    public IEnumerator TakeScreenShot()
    {
        yield return new WaitForSeconds(0.5f);

        // Waiting for the end of the frame lets rendering finish before the pixels are read.
        yield return new WaitForEndOfFrame();

        Texture2D texture = new Texture2D(200, 200, TextureFormat.RGB24, false);

        // READ THE SCREEN BUFFER TO THE TEXTURE
        RenderTexture.active = null;
        texture.ReadPixels(new Rect(0, 0, 200, 200), 0, 0);
        RenderTexture.active = null;

        var quadd = GameObject.Find("Plane1");

        // JPG
        byte[] jpgbytes = texture.EncodeToJPG();
        Destroy(texture);
        System.IO.File.WriteAllBytes(Application.persistentDataPath + "/SavedRT.jpg", jpgbytes);
        // The 4 by 4 size is a placeholder; LoadImage resizes the texture to match the decoded
        // JPG.
        Texture2D tex2 = new Texture2D(4 , 4,    TextureFormat.ARGB32 , false);
        tex2.LoadImage(ReadBytes(Application.persistentDataPath + "/SavedRT.jpg"));
        quadd.GetComponent<MeshRenderer>().material.mainTexture = tex2;
   
    }

    void OnPostRender()
    {
    }


    void SaveToFilePng(RenderTexture renderTexture, string name)
    {
        RenderTexture currentActiveRT = RenderTexture.active;
        RenderTexture.active = renderTexture;

        Texture2D tex = new Texture2D(renderTexture.width, renderTexture.height);
        tex.ReadPixels(new Rect(0, 0, tex.width, tex.height), 0, 0);
        byte[] bytes = tex.EncodeToPNG();
        System.IO.File.WriteAllBytes(name, bytes);
        Destroy(tex);

        RenderTexture.active = currentActiveRT;
    }

    byte[] ReadBytes(string path)
    {
        if (System.IO.File.Exists(path))
        {
            System.IO.FileStream fs = System.IO.File.OpenRead(path);
            byte[] bays = new byte[fs.Length];
            fs.Read(bays, 0, bays.Length);
            fs.Close();
            return bays;
        }
        // Returns null when the file is missing instead of throwing.
        return null;
    }


}
