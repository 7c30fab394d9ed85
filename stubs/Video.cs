// Stand-in for UnityEngine.Video (VideoClip, VideoPlayer): no decoding. A player is prepared on a frame after
// Prepare, its time advances while it plays, and loopPointReached fires at the clip's end.
namespace UnityEngine.Video
{
    public enum VideoRenderMode { RenderTexture }
    public enum VideoAudioOutputMode { None }

    public class VideoClip : Object
    {
        public double length { get; set; }
    }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        VideoClip current;
        int prepareFrame = -1;

        public event EventHandler loopPointReached;

        public VideoClip clip
        {
            get => current;
            set { current = value; isPrepared = isPlaying = false; prepareFrame = -1; time = 0; }
        }

        public RenderTexture targetTexture { get; set; }
        public bool isLooping { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool skipOnDrop { get; set; } = true;
        public VideoRenderMode renderMode { get; set; }
        public VideoAudioOutputMode audioOutputMode { get; set; }
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public double time { get; set; }

        public void Prepare()
        {
            if (clip != null && !isPrepared && prepareFrame < 0) prepareFrame = Time.frameCount;
        }

        public void Play() { Prepare(); isPlaying = clip != null; }
        public void Pause() => isPlaying = false;

        internal override void Tick(float unscaledDeltaTime)
        {
            // Preparation always ends on the first frame after Prepare, with no prepareCompleted
            // event, whereas Unity's takes as long as loading the clip does and raises that event.
            if (prepareFrame >= 0 && Time.frameCount > prepareFrame) { isPrepared = true; prepareFrame = -1; return; }
            if (!isPlaying || !isPrepared) return;
            time += unscaledDeltaTime;
            if (time < clip.length) return;
            loopPointReached?.Invoke(this);
            if (isLooping) time %= clip.length;
            else { isPlaying = false; time = 0; }
        }
    }
}
