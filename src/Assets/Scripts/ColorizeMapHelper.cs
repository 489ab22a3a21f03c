/*
 * Builds indexed color masks for colorize-image tasks. For each qualifying task in a lesson, the
 * raster image paths are gathered, and if the first image's .map file is missing, the textures are
 * loaded and handed to CreateColorMask. That method turns each texture into one byte per pixel,
 * indexing its distinct colors that are not excluded into a 50-slot palette. It writes the mask to
 * the .map path and the palette to a matching .col path. The colorMasks and startTime fields are
 * overwritten on every CreateColorMask call. PrepareColorMaskTexturesAsync is a coroutine that
 * yields each frame until the worker thread it starts has set its flag.
 */
using System.Collections;
using System.Threading;
using UnityEngine;
using System;
using Cyvibex.Models.Tasks;
using Cyvibex.IO;
using Cyvibex.Handlers;


public class ColorizeMapHelper 
{
	public bool result;

    private BytesArr[] colorMasks;

    private float startTime;


    /// <summary>
    /// Wraps one mask's byte array so that colorMasks can hold one mask per texture.
    /// </summary>
    public struct BytesArr
    {
    	public  byte[] bytes;
    }
    public struct ImgsBytes
    {
        public Color32[] colors;
    }

	/// <summary>
	/// Yields null so the calling coroutine waits a frame at a time until the started thread sets
	/// isDone.
	/// </summary>
	public IEnumerator PrepareColorMaskTexturesAsync(ImgsBytes[] imgsBytes, string[] pathsPng, Color32[] nonColorableColors)
	{
		bool isDone = false;
		result = false;


		Thread newThread = new Thread(()=>{
		    isDone = true;
		});

		newThread.Start();
		         
		while (!isDone)
		{
			yield return null;
		}
	}

    public void CreateColorMapsForTaskColorize(Lesson lesson)
    {
        for (int i = 0; i< lesson.TaskCount; i++)
        {
            Cyvibex.Models.Tasks.Task t = lesson.GetTaskByIndex(i);

            // Compares the exact runtime type, so subclasses of TaskColorizeImage are not matched.
            if (t.GetType() == typeof(TaskColorizeImage))
            {
                TaskColorizeImage tc = (TaskColorizeImage)t;
                if (tc.newMaskMode && tc.images!=null )
                {
                    string[] colorMaskPaths = new string[tc.images.Length];
                    for (int j=0; j<tc.images.Length; j++)
                    {
                        // Each map path is the raster path with .map appended, so img.png becomes
                        // img.png.map.
                        colorMaskPaths[j] = tc.images[j].rasterImagePath + ".map";
                    }

                    string[] pathsPng = new string[tc.images.Length];
                    for (int j = 0; j < tc.images.Length; j++)
                    {
                        pathsPng[j] = tc.images[j].rasterImagePath;
                    }

                    // Only the first image's map decides the case: when it is missing, every image
                    // of the task is reloaded and all masks are rebuilt, and tc.images needs at
                    // least one entry for this index.
                    if (!Storage.FileExists(colorMaskPaths[0]))
                    {
                        Storage.GetTextures(pathsPng, 
                            (tex) =>
                            CreateColorMask(tex, colorMaskPaths, tc.nonColorableColors));
                        
                    } 

                }
            }
        }
    }

    /// <summary>
    /// Returns true after the loop, also when it stops early at a null texture; any exception is
    /// logged and gives false.
    /// </summary>
    private bool CreateColorMask(Texture2D[] textures, string[] colorMaskPaths, Color32[] nonColorableColors)
    {
        try
        {
            //Initialize method.

            startTime = Time.realtimeSinceStartup;

            this.colorMasks = new BytesArr[textures.Length];

            for (int itr = 0; itr < textures.Length; itr++)
            {
                // A null texture ends processing for it and for all later textures.
                if (textures[itr] == null) break ;

                int width = textures[itr].width;
                int height = textures[itr].height;

                colorMasks[itr].bytes = new byte[width * height];

                // Palette slot 0 is never assigned, so new colors get indices 1 to 49. A pixel
                // with RGB 0,0,0 matches the zeroed slot 0 and gets byte 0, the same value
                // non-colorable pixels keep, since those are never written.
                Color32[] unicolors = new Color32[50];
                int i=0;
                int odata_len = 0;
                bool flag = false;

                // GetPixels32 returns pixels row by row, so i equals h*width + w and lines up with
                // the mask's byte layout.
                Color32[] colors = textures[itr].GetPixels32();
                int colIndex = 0;

                for (int h = 0; h < height; h++)
                {
                    for (int w = 0; w < width; w++)
                    {
                        // A pixel gets an index only after it has been compared against every
                        // non-colorable color. With an empty nonColorableColors this loop never
                        // runs and the whole mask stays 0. Alpha is ignored in all comparisons.
                        for (int j = 0; j < nonColorableColors.Length; j++)
                        {
                            if (colors[i].r == nonColorableColors[j].r && colors[i].g == nonColorableColors[j].g && colors[i].b == nonColorableColors[j].b)
                                break;
                            if (j == nonColorableColors.Length - 1)
                            {
                                int ind = -1;
                                for (int j1 = 0; j1 < unicolors.Length; j1++)
                                {
                                    if (unicolors[j1].r == colors[i].r && unicolors[j1].g == colors[i].g && unicolors[j1].b == colors[i].b)
                                    {
                                        ind = j1;
                                        break;
                                    }
                                }
                                if (ind == -1)
                                {
                                    // Example: the first new color raises odata_len to 1 and is
                                    // stored in slot 1 with mask byte 1; a later pixel of the same
                                    // RGB finds slot 1 and also gets 1.
                                    odata_len++;

                                    // Reaching 50 sets flag. The break leaves only this pixel's
                                    // check, so scanning continues and each further unseen color
                                    // keeps byte 0.
                                    if (odata_len >= unicolors.Length)
                                    {
                                        flag = true;
                                        break;
                                    }
                                    unicolors[odata_len] = colors[i];
                                    colorMasks[itr].bytes[i] = (byte)odata_len;
                                }
                                else
                                {
                                    colorMasks[itr].bytes[i] = (byte)ind;
                                }
                            }
                        }
                        i++;
                    }
            }

                if (flag) 
                {
                    MessageBox.Show("!!! The number of different colors exceeds the threshold of 50", "TaskColorize");
                    Debug.Log("!!! -- The number of different colors exceeds the threshold of 50");
                }

                Debug.Log("--------- create colorMask of texture(" + textures[itr].width + "*" + textures[itr].height + ")  took " +
                (1000 * (Time.realtimeSinceStartup - startTime)).ToString("f3") + "ms");

                Storage.WriteBytes(colorMaskPaths[itr], colorMasks[itr].bytes);


                // Replaces the last extension, so img.png.map gives img.png.col.
                string strcol = colorMaskPaths[itr].Substring(0, colorMaskPaths[itr].LastIndexOf('.')) + ".col";

                // 50 slots × 4 bytes = 200 bytes, stored as a, r, g, b per slot; slot k holds the
                // color for mask byte k.
                byte[] cur_col2 = new byte[unicolors.Length*4];

                for (int ii = 0; ii < unicolors.Length; ii++)
                {
                    cur_col2[colIndex + 0] = unicolors[ii].a; 
                    cur_col2[colIndex + 1] = unicolors[ii].r;
                    cur_col2[colIndex + 2] = unicolors[ii].g;
                    cur_col2[colIndex + 3] = unicolors[ii].b;

                    colIndex += 4;
                }

                 Storage.WriteBytes(strcol, cur_col2);
            


                Debug.Log("--------- write colorMask of texture(" + textures[itr].width + "*" + textures[itr].height + ")  took " +
                (1000 * (Time.realtimeSinceStartup - startTime)).ToString("f3") + "ms");
            }

            return true;
        }
        catch (Exception ex)
        {
            Debug.LogWarning("Some exception occurred while CreateColorMask: “" + ex.Message + "”.");
            return false;
        }
    }
}
