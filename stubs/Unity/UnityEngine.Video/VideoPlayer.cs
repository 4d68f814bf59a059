// Stand-in for the engine's VideoPlayer: prepares a file:// clip one frame after Prepare, plays it for
// its length (worked out from its size at 2 Mbit/s) and raises loopPointReached at the end.
using System.IO;

namespace UnityEngine.Video
{
    public class VideoPlayer : MonoBehaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public event EventHandler loopPointReached;
        public event EventHandler prepareCompleted;

        public string url;
        public RenderTexture targetTexture;
        public double time;
        public double length { get; private set; }
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        int preparedAt = -1;

        public void Prepare()
        {
            var path = url != null && url.StartsWith("file://") ? url.Substring(7) : null;
            if (path == null || !File.Exists(path)) return;
            // Length is the file size divided by 250000 bytes a second, not the clip's real
            // duration as in Unity. A 5,000,000-byte file gives 20 seconds.
            length = new FileInfo(path).Length / 250000.0;
            preparedAt = Engine.frameCount + 1;
        }

        public void Play()
        {
            if (!isPrepared) Prepare();
            isPlaying = true;
        }

        public void Pause() => isPlaying = false;

        public void Stop()
        {
            isPlaying = isPrepared = false;
            preparedAt = -1;
            time = 0;
        }

        void Update()
        {
            if (!isPrepared && preparedAt >= 0 && Engine.frameCount >= preparedAt)
            {
                isPrepared = true;
                prepareCompleted?.Invoke(this);
            }
            if (!isPlaying || !isPrepared) return;
            time += Time.deltaTime;
            if (time < length) return;
            time = length;
            isPlaying = false;
            loopPointReached?.Invoke(this);
        }
    }
}
