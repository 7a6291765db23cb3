// Stand-in for Plugin.SimpleAudioPlayer: instead of sounding a clip it prints what plays, and
// raises PlaybackEnded once the clip's length has passed.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.SimpleAudioPlayer
{
    /// <summary>
    /// Only part of the plugin's interface: Volume, Loop, Pause, Seek, CurrentPosition and Load by
    /// file name are absent here.
    /// </summary>
    public interface ISimpleAudioPlayer
    {
        event EventHandler PlaybackEnded;
        double Duration { get; }
        bool IsPlaying { get; }
        bool Load(Stream audioStream);
        void Play();
        void Stop();
    }

    public static class CrossSimpleAudioPlayer
    {
        public static ISimpleAudioPlayer Current { get; } = new SimpleAudioPlayerImplementation();
    }

    class SimpleAudioPlayerImplementation : ISimpleAudioPlayer
    {
        /// <summary>Length in seconds given to a clip whose file tells none (e.g. a blank placeholder).</summary>
        const double DefaultDuration = 1.0;

        static readonly int[] Mpeg1Layer3Kbps = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 };
        static readonly int[] Mpeg2Layer3Kbps = { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 };

        string _clip;
        CancellationTokenSource _playing;

        public event EventHandler PlaybackEnded;

        public double Duration { get; private set; }

        public bool IsPlaying => _playing != null;

        public bool Load(Stream audioStream)
        {
            Stop();
            if (audioStream == null) return false;
            var bytes = new MemoryStream();
            audioStream.CopyTo(bytes);
            Duration = Mp3Seconds(bytes.ToArray()) ?? DefaultDuration;
            _clip = (audioStream as FileStream)?.Name ?? $"{bytes.Length}-byte clip";
            return true;
        }

        public void Play()
        {
            if (_clip == null) return;
            var playing = new CancellationTokenSource();
            Interlocked.Exchange(ref _playing, playing)?.Cancel();
            Console.WriteLine($"[Audio] play {_clip} ({Duration:0.0} s)");
            Task.Delay(TimeSpan.FromSeconds(Duration), playing.Token).ContinueWith(t =>
            {
                if (t.IsCanceled || Interlocked.CompareExchange(ref _playing, null, playing) != playing) return;
                PlaybackEnded?.Invoke(this, EventArgs.Empty);
            }, TaskScheduler.Default);
        }

        public void Stop()
        {
            var playing = Interlocked.Exchange(ref _playing, null);
            if (playing == null) return;
            playing.Cancel();
            Console.WriteLine($"[Audio] stop {_clip}");
        }

        /// <summary>Length of a constant-bitrate MP3 from its first frame header; null when none is found.</summary>
        static double? Mp3Seconds(byte[] data)
        {
            var start = 0;
            if (data.Length > 10 && data[0] == 'I' && data[1] == 'D' && data[2] == '3')
                start = 10 + (data[6] << 21 | data[7] << 14 | data[8] << 7 | data[9]);
            for (var i = start; i + 2 < data.Length; i++)
            {
                if (data[i] != 0xFF || (data[i + 1] & 0xE6) != 0xE2) continue; // frame sync, layer III
                var table = (data[i + 1] & 0x18) == 0x18 ? Mpeg1Layer3Kbps : Mpeg2Layer3Kbps;
                var index = data[i + 2] >> 4;
                if (index == 0 || index >= table.Length) continue;
                return (data.Length - i) * 8.0 / (table[index] * 1000);
            }
            return null;
        }
    }
}
