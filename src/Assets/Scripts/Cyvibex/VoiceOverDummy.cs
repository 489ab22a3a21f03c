/*
 * Gives the voice-over one set of play, pause, stop, time and duration calls that work in two
 * modes. In audio mode, every member passes through to voiceOverAudio and its audio source. In
 * timeline mode, the members read and change an internal clock that a coroutine advances each
 * frame up to a given duration. RunTimeLine chooses the mode and starts that clock; the pause,
 * unpause, play and stop calls then only set flags that the coroutine checks every frame.
 */
using Cyvibex.Controllers;
using System.Collections;
using UnityEngine;

namespace Cyvibex
{
    class VoiceOverDummy : CyvibexController
    {
        /// <summary>
        /// -1 means no timeline duration has been set, which IsEnable reports as not enabled in
        /// timeline mode.
        /// </summary>
        private float _duration = -1f;
        internal bool _stop = true;
        internal bool isTLMode = false;
        internal float _time;
        internal bool _pause = false;
        internal bool _playing = false;

        /// <summary>
        /// After each frame's yield, the clock advances by deltaTime unless paused. The loop ends
        /// on stop or once _time passes _duration; for example, a duration of 2 at 60 fps ends
        /// after about 121 frames. On exit all flags are reset and the handle is cleared. _playing
        /// does not stop the clock; only _pause does.
        /// </summary>
        IEnumerator RunTimeLineIe(float startTime = 0f)
        {
            _time = startTime;
            _playing = true;
            _pause = false;
            _stop = false;
            while (!_stop)
            {
                yield return null;
                if (!_pause)
                {
                    _time += Time.deltaTime;
                }
                if (_time > _duration)
                {
                    break;
                }
            }
            _time = 0f;
            _pause = false;
            _playing = false;
            _stop = true;
            RunTimeLineCo = null;
        }

        Coroutine RunTimeLineCo;
        /// <summary>
        /// Stops any running clock first so that only one coroutine updates _time. Each call starts
        /// the clock again from 0.
        /// </summary>
        public void RunTimeLine(bool isTimelineMode, float duration)
        {
            isTLMode = isTimelineMode;
            _duration = duration;
            if (RunTimeLineCo != null)
            {
                StopCoroutine(RunTimeLineCo);
                RunTimeLineCo = null;
            }
            RunTimeLineCo = StartCoroutine(RunTimeLineIe());
        }

        public float time
        {
            get
            {
                if (!isTLMode)
                {
                    return voiceOverAudio.audioSource.time;
                }
                else
                {
                    return _time;
                }
            }
            // In timeline mode, the running clock continues counting from the new value.
            set
            {
                if (isTLMode)
                {
                    _time = value;
                }
                else
                {
                    voiceOverAudio.audioSource.time = value;
                }
            }
        }
        public float duration
        {
            get
            {
                if (!isTLMode)
                {
                    return voiceOverAudio.audioSource.duration;
                }
                else
                {
                    return _duration;
                }
            }
        }
        public bool IsEnable
        {
            get
            {
                if (!isTLMode)
                    return voiceOverAudio != null && voiceOverAudio.audioSource != null;
                else
                    return _duration != -1f;
            }
        }
        public bool IsPlaying
        {
            get
            {
                if (!isTLMode)
                    return voiceOverAudio.IsPlaying();
                else
                    return _playing;
            }
        }
        public bool IsPausing
        {
            get
            {
                if (!isTLMode)
                    return voiceOverAudio.IsPausing();
                else
                    return _pause;
            }
        }
        public void PlayAudio()
        {
            if (isTLMode)
            {
                _playing = true;
                _pause = false;
            }
            else
                voiceOverAudio.PlayAudio(false);
        }
        public void Stop()
        {
            if (isTLMode)
            {
                _playing = false;
                _pause = false;
                _stop = true;
            }
            else
                voiceOverAudio.audioSource.Stop();

        }
        /// <summary>
        /// In timeline mode, this is true before any run, after Stop, and once the duration has
        /// elapsed.
        /// </summary>
        public bool IsStop
        {
            get
            {
                if (!isTLMode)
                    return !voiceOverAudio.IsPlaying() && voiceOverAudio.IsPausing();
                else
                {
                    return _stop;
                }
            }
        }
        public void PauseAudio()
        {
            if (isTLMode)
            {
                _pause = true;
                _playing = false;
            }
            else
                voiceOverAudio.PauseAudio(0, null);
        }
        /// <summary>
        /// _playing is set again only if the clock was actually paused.
        /// </summary>
        public void UnPauseAudio()
        {
            if (isTLMode)
            {
                if (_pause)
                {
                    _playing = true;
                }
                _pause = false;
            }
            else
                voiceOverAudio.UnPauseAudio();
        }

    }
}
