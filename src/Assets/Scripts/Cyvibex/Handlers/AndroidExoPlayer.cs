/*
 * A MonoBehaviour exposing background-music calls: play an audio file from a start time with
 * optional artwork, stop with a float callback, and release the native player, plus a per-track
 * record type.
 */
using System;
using UnityEngine;

namespace Cyvibex.Handlers
{
    public class AndroidExoPlayer : MonoBehaviour
    {
        /// <summary>
        /// Each entry holds one track's file, artwork, title and artist.
        /// </summary>
        PlaybackStruct[] playbackStructs;

        public void PlayBackgroundMusic(string audioFile, float stime, string artworkPath = "")
        {

        }

        public void StopBackgroundMusic(System.Action<float> callback)
        {

        }

        public void ReleaseNativePlayer()
        {

        }

        private class PlaybackStruct
        {
            public string audioFile ;
            public string artworkPath;
            public string title;
            public string artist;
            
        }
    }
}
