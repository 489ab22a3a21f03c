using System;
using System.Collections;
using UnityEngine;
using Cyvibex.Utils;

public class ANAMusicPlayer : MonoBehaviour
{
    /// <summary>
    /// -1 means nothing is loaded. PlayBackgroundMusic loads only in that state, and Release sets
    /// it back.
    /// </summary>
    private int musicID = -1;
    private Action OnStop;
    private string audioPath = "";
    private int timePos = 0;
    private bool isLoop;

    /// <summary>
    /// 1. Задать новый путь к файлу фоновой музыки и включить/выключить повторение файла
    /// </summary>
    public void SetMusicForPlay(string path, bool _isLoop)
    {
        // A null or empty path clears audioPath and leaves isLoop as it was.
        if (String.IsNullOrEmpty(path))
        {
            audioPath = "";
        }
        else
        {
            audioPath = path;
            this.isLoop = _isLoop;
        }
    }

    /// <summary>
    /// 1.1 Подписаться на остановку музыки
    /// </summary>
    public void SubscribeOnStopEvent(Action callback)
    {
        // Replaces any earlier callback, so only one listener is kept.
        OnStop = callback;
    }

    /// <summary>
    /// 2. Запуск воспроизведения фоновой музыки.
    /// </summary>
    public void PlayBackgroundMusic(float time)
    {
        if (musicID == -1)
        {
            // Seconds are stored as whole milliseconds and the rest is truncated: 2.5 becomes
            // 2500.
            timePos = (int) (time*1000);            

            if (audioPath.StartsWith("/"))
            {
                // Strips one leading slash only: "/a/b.ogg" becomes "a/b.ogg".
                audioPath = audioPath.Substring(1);                
            }
            // Playback and seeking start in MusicANALoaded, not here.
            musicID = ANAMusic.load(audioPath, true, true, MusicANALoaded);
        }
    }

    /// <summary>
    /// 2.1 Callback на загрузку аудио. Запуск воспроизведения и перемотки файла в старую позицию.
    /// </summary>
    void MusicANALoaded(int musicID)
    {
        ANAMusic.play(musicID);
        ANAMusic.setLooping(musicID, isLoop);

        // A start time of 0 skips the seek, so the file plays from its beginning.
        if (timePos > 0)
        {
            ANAMusic.seekTo(musicID, timePos);
        }
    }

    /// <summary>
    /// 3. Остановка воспроизведения фоновой музыки с сохранением времени остановки.
    /// </summary>
    /// <param name="callback"> Callback на действия после остановки и сохранения времени. </param>
    public void StopBackgroundMusic(Action<float> callback)
    {
        StartCoroutine(RestoreMusic(callback));
    }


    /// <summary>
    /// 3.1. Ожидание и остановка проигрывания фоновой музыки
    /// </summary>
    IEnumerator RestoreMusic(Action<float> callback)
    {
        // The position is read only after this one-second wait.
        yield return new WaitForSeconds(1);
        
        if (musicID > -1)
        {            
            // Условие, проверяющее, что фоновая музыка на данный момент воспроизводится. Если так, сохраняет время остановки фоновой музыки и останавливает ее.
            if (ANAMusic.isPlaying(musicID))
            {
                int positionMs = ANAMusic.getCurrentPosition(musicID);

                // A position of 0 does not call the callback. Otherwise it gets seconds: 12345 ms
                // becomes 12.345.
                if (callback != null && positionMs > 0)
                    callback(positionMs / 1000f);

                yield return new WaitForSeconds(0.1f);
                ANAMusic.pause(musicID);

                Release();
            }

            // Иначе если был установлен Listener места остановки
            else if (OnStop != null)
            {
                OnStop();
            }
        }

        // After the playing branch, Release has already reset musicID, so this runs only when the
        // music was not playing.
        if (musicID > -1)
            Release();

        // В конце присваивает musicID значение -1 (обратно)
        musicID = -1;
    }

    
    /// <summary>
    /// 4. Остановка воспроизведения фоновой музыки и сохранение текущей позиции времени воспроизведения.
    /// Отдельный метод на случай необходимости получить время воспроизведения не через Coroutine и Callback
    /// Восстановить воспроизведение с сохраненной позиции - musicID = ANAMusic.load(...);
    /// </summary>
    public float GetCurrentTimePosAndRelease()
    {
        int positionMs = 0;

        if (musicID > -1)
        {
            positionMs = ANAMusic.getCurrentPosition(musicID);

            Release();
        }
        // Returns 0 when nothing was loaded.
        return positionMs / 1000f;
    }


    /// <summary>
    /// 5. Остановка фоновой музыки и освобождение памяти
    /// </summary>
    public void Release()
    {
        ANAMusic.release(musicID);
        musicID = -1;
    }


    /// <summary>
    /// Старая остановка фоновой музыки
    /// </summary>
    void Stop()
    {
        if (musicID > -1)
        {
            ANAMusic.pause(musicID);
            ANAMusic.seekTo(musicID,0);
        }
    }

    void VolumeMute()
    {
        
    }
}
