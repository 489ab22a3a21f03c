/*
 * Fetches an audio clip when the attached AudioSource has none and plays it once it is available.
 * GetData sends a UnityWebRequest with a streaming DownloadHandlerAudioClip and polls every frame
 * until a clip can be taken or the request ends, then hands it to Play. Play logs the clip's
 * length, channels, frequency, load state and samples before starting playback. Clicking the
 * object's collider toggles between stopping and Play. PlayStreamAudio is a WWW-based path that
 * waits in several capped stages before assigning and checking the clip.
 */
using UnityEngine;
using System.Collections;
using ICSharpCode.SharpZipLib.BZip2;
using UnityEngine.Networking;
using Cyvibex.Utils;

public class AudioTest : MonoBehaviour
{
    private AudioSource asorce;
    private AudioSource asorceW;
    private string path;

    void Start()
    {
        // Requires an AudioSource on this object; without one the clip check below throws.
        asorce = GetComponent<AudioSource>();
        if (asorce.clip == null)
        {
            path = "http://stage.api.example/lessons/audios/99/aaa-51.ogg";
            Dbg.Log("Path         " + path, Color.magenta);

            StartCoroutine(GetData(path));
        }
    }

    void Update()
    {
        if (asorce != null)
        {
            float t = asorce.time;
        }
    }

    void Play()
    {
        AudioClip audioClip = asorce.clip;

        if (audioClip != null)
        {
            // clip.length is a float in seconds, so this duration keeps its milliseconds.
            System.TimeSpan ts = System.TimeSpan.FromSeconds(asorce.clip.length);
            Dbg.Log("---- duration : "     + ts.Minutes + "m. "
                                         + ts.Seconds + "s. "
                                         + ts.Milliseconds,
                                         Color.magenta);

            // samples / frequency is integer division, so the fraction is dropped: 100000 samples
            // at 44100 Hz gives 2 seconds and 0 ms.
            System.TimeSpan ts2 = System.TimeSpan.FromSeconds(audioClip.samples / audioClip.frequency);
            Dbg.Log("--- duration from samples: " + ts2.Minutes + "m. "
                                                  + ts2.Seconds + "s. "
                                                  + ts2.Milliseconds, Color.cyan);

            Dbg.Log("channels         " + asorce.clip.channels, Color.cyan);

            Dbg.Log("frequency        " + audioClip.frequency, Color.cyan);

            Dbg.Log("duration         " + audioClip.length, Color.cyan);

            Dbg.Log("loadState        " + audioClip.loadState, Color.cyan);

            Dbg.Log("loadType         " + audioClip.loadType, Color.cyan);

            Dbg.Log("preloadAudioData " + audioClip.preloadAudioData, Color.cyan);

            Dbg.Log("samples          " + audioClip.samples, Color.cyan);
        }

        GameObject go = GameObject.Find("Text");

        asorce.Play();
    }

    // ==========================================
    void OnMouseUpAsButton()
    {
        // Needs a collider on the object for the mouse event to fire.
        if (asorce.isPlaying)
        {
            asorce.Stop();
        }
        else
        {
            Play();
        }
    }

    // =================================
    IEnumerator PlayStreamAudio(string path)
    {
        bool isExists = false;
        string uri = path;

        WWW www = new WWW(uri);

        // One frame counter runs through every stage below, so each cap (12000, 18000, 9000,
        // 21600) counts frames since the start of the method, not since its own stage; the logs
        // fire every 60 frames.
        int i = 0;
        if ((www != null) && string.IsNullOrEmpty(www.error))
        {
            Dbg.Log("0 www progress=" + www.progress, Color.green);

            while ((www != null) && !www.isDone
                  && string.IsNullOrEmpty(www.error)
                  )
            {
                if (i % 60 == 0)
                {
                    Dbg.Log("1 i=" + i
                    + " www progress=" + www.progress
                    + " done=" + www.isDone
                    + " err=" + www.error, Color.green);
                }
                if (!string.IsNullOrEmpty(www.error)) break;
                // With isExists false, waiting stops once progress passes 0.12, so the streamed
                // clip is created from partial data.
                if (www.progress > (isExists ? 0.99f : 0.12f)) break;
                if (i++ > 12000) break;
                yield return null;
            }
            if ((www != null) && string.IsNullOrEmpty(www.error))
            {
                // Below 5 percent progress nothing is built and the method falls through to the
                // error log.
                if (!(www.progress < 0.05f))
                {
                    // Requests a non-3D, streamed MPEG clip.
                    AudioClip clip = www.GetAudioClip(false, true, AudioType.MPEG);

                    if (clip == null) { Debug.LogWarning("Failed to load  audioClip = null!"); yield break; }

                    while ((www != null) && !www.isDone
                           && string.IsNullOrEmpty(www.error)
                          )
                    {
                        // Stops waiting as soon as the clip reports Loaded, even if the download
                        // is still running.
                        bool isReady = clip.loadState == AudioDataLoadState.Loaded;
                        if (i % 60 == 0)
                        {
                            Dbg.Log("2 www progress=" + www.progress
                            + " clipReady=" + isReady
                            , Color.green);
                        }
                        if (isReady) break;
                        if (i++ > 18000) break;
                        yield return null;
                    }
                    if (string.IsNullOrEmpty(www.error))
                    {
                        asorce.clip = clip;
                        // 44100 Hz is logged as normal; any other rate is logged as a warning.
                        if (asorce.clip.frequency != 44100)
                            Dbg.LogWarning("!!!! PlayNewMusic frequency = " + asorce.clip.frequency.ToString() + "  audioPath = " + path, Color.yellow);
                        else
                            Dbg.Log("!!!! PlayNewMusic frequency = " + asorce.clip.frequency.ToString() + "  audioPath = " + path, Color.cyan);

                        bool failed = false;
                        // Waits for the clip itself to load, leaving early and marking failure if
                        // its state becomes Failed.
                        while ((asorce.clip.loadState != AudioDataLoadState.Loaded)
                               && i++ < 9000
                               && string.IsNullOrEmpty(www.error)
                              )
                        {
                            yield return null;
                            if (i % 60 == 0)
                            {
                                Dbg.Log("3 www progress=" + www.progress, Color.green);
                            }
                            if (asorce.clip.loadState == AudioDataLoadState.Failed)
                            {
                                failed = true;
                                break;
                            }
                        }
                        if (string.IsNullOrEmpty(www.error))
                        {
                            // Then waits for the whole download, up to the shared frame cap.
                            while ((www != null) && !www.isDone
                                   && string.IsNullOrEmpty(www.error)
                                  )
                            {
                                if (i % 60 == 0)
                                {
                                    Dbg.Log("4"
                                    + " www progress=" + www.progress
                                    + " time=" + asorce.time
                                    + " isPl=" + asorce.isPlaying
                                    , Color.green);
                                }
                                if (i++ > 21600) break;
                                yield return null;
                            }
                            if (string.IsNullOrEmpty(www.error))
                            {
                                if (!failed && www.isDone
                                    && string.IsNullOrEmpty(www.error)
                                   )
                                {
                                    if (!isExists)
                                    {
                                        byte[] bytes = www.bytes;
                                    }
                                    Dbg.Log("5 www progress=" + www.progress
                                    + "  bytes sz=" + www.bytes.Length
                                    , Color.green);
                                }
                                // Leaving here skips the error log; it is reached only when no
                                // error was seen in any stage.
                                yield break;
                            }
                        }
                    }
                }
            }
        }
        // Reached when the first request reports an error, progress stays under 0.05, or an error
        // appears in a later stage.
        Dbg.Log("DownloadError!!!", Color.yellow);
    }

    public IEnumerator GetData(string URL)
    {

        // The extension test is case-sensitive and uses the last three characters; any other
        // ending is treated as MPEG, and a URL shorter than three characters throws.
        bool oggAudio = (URL.Substring(URL.Length - 3) == "ogg");
        DownloadHandlerAudioClip handler =
                                new DownloadHandlerAudioClip(URL, oggAudio ? AudioType.OGGVORBIS : AudioType.MPEG);
        // Streaming lets GetContent return a clip before the download finishes.
        handler.streamAudio = true;

        UnityWebRequest request = new UnityWebRequest(URL, "GET", handler, null);
        request.SendWebRequest();


        AudioClip audioClip = null;
        while (audioClip == null)
        {
            try
            {
                // GetContent can throw while data is not yet usable; the exception is logged and
                // the loop tries again next frame.
                audioClip = DownloadHandlerAudioClip.GetContent(request);
            }
            catch (System.Exception e)
            {
                Debug.LogWarning("Exception: " + e.Message);
            }
            Debug.Log("Загружено байтов: " + request.downloadedBytes);

            // Gives up only when no clip was obtained and the request has finished, logging the
            // request error.
            if (audioClip == null && request.isDone)
            {
                Debug.LogWarning("Failed to load audioClip: " + request.error);
                yield break;
            }

            yield return null;
        }

        // Play() logs clip details and starts playback.
        asorce.clip = audioClip;
        Play();

        yield return null;
    }
}
