// Stand-in for the AVPro Video plugin (RenderHeads.Media.AVProVideo): a player that keeps its
// path, play state, position and volume, and reads the video's size with ffprobe. It shows no picture.
using System;
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    public class MediaPlayer : MonoBehaviour
    {
        public enum FileLocation
        {
            AbsolutePathOrURL,
        }

        public string m_VideoPath;
        public bool m_AutoOpen;
        bool playing;
        float volume = 1;
        double positionMs;
        DateTime playedAt;
        (int width, int height)? size;

        /// <summary>AVPro hands out control and info interfaces; here the player is both.</summary>
        public MediaPlayer Control => this;
        public MediaPlayer Info => this;

        public bool OpenVideoFromFile(FileLocation location, string path, bool autoPlay)
        {
            m_VideoPath = path;
            size = null;
            Stop();
            Seek(0);
            if (autoPlay) Play();
            return true;
        }

        /// <summary>0 when the video can't be read.</summary>
        public int GetVideoWidth() => VideoSize().width;
        public int GetVideoHeight() => VideoSize().height;
        (int width, int height) VideoSize() => size ??= FFprobe.Size(m_VideoPath);

        public void Play()
        {
            if (!playing) playedAt = DateTime.UtcNow;
            playing = true;
        }

        public void Pause()
        {
            positionMs = GetCurrentTimeMs();
            playing = false;
        }

        public void Stop() => Pause();

        public void Seek(float timeMs)
        {
            positionMs = timeMs;
            playedAt = DateTime.UtcNow;
        }

        public void SetVolume(float volume) => this.volume = volume;
        public bool IsPlaying() => playing;
        public float GetCurrentTimeMs() => (float)(positionMs + (playing ? (DateTime.UtcNow - playedAt).TotalMilliseconds : 0));
        public float GetVolume() => volume;
    }

    public class DisplayUGUI : MonoBehaviour
    {
        public MediaPlayer _mediaPlayer;
    }
}
