// Stand-ins for Unity's Timeline player (UnityEngine.Playables.PlayableDirector) and Cinemachine's
// camera (Unity.Cinemachine.CinemachineCamera). A director plays for its duration and stops; the
// live camera is the one with the highest Priority. Nothing is animated or rendered.
using System;
using UnityEngine;

namespace UnityEngine.Playables
{
    public enum PlayState { Paused, Playing }

    public class PlayableDirector : Behaviour
    {
        /// <summary>The length of the timeline, in seconds.</summary>
        public double duration;
        public double time;
        public PlayState state { get; private set; }
        public event Action<PlayableDirector> stopped;

        public void Play()
        {
            time = 0;
            state = PlayState.Playing;
        }

        /// <summary>Raises stopped when it was playing.</summary>
        public void Stop()
        {
            if (state != PlayState.Playing) return;
            state = PlayState.Paused;
            time = 0;
            stopped?.Invoke(this);
        }

        void Update()
        {
            if (state != PlayState.Playing) return;
            time += Time.deltaTime;
            if (time + Engine.Tolerance >= duration) Stop();
        }
    }
}

namespace Unity.Cinemachine
{
    public class CinemachineCamera : Behaviour
    {
        public int Priority;
    }
}
