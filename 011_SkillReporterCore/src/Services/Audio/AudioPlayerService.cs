/*
 * Plays an audio file embedded in the executing assembly through the shared cross-platform player.
 * It stops any current playback first and disposes the stream when playback ends.
 */
using System;
using System.IO;
using System.Reflection;

using Plugin.SimpleAudioPlayer;

using SkillReporter.Core.Services.Analytics;

namespace SkillReporter.Core.Services.Audio
{
    public class AudioPlayerService : IAudioPlayerService
    {
        private Stream _audioStream;
        private ISimpleAudioPlayer CrossAudioPlayer => CrossSimpleAudioPlayer.Current;

        /// <summary>
        /// False when no player instance exists.
        /// </summary>
        public bool IsPlaying => CrossAudioPlayer?.IsPlaying == true;

        public void Play(string filePath)
        {
            try
            {
                // Any exception during stopping, loading or playing is reported to crash analytics
                // and not rethrown.
                Stop();
                _audioStream = GetStreamFromFile(filePath);
                CrossAudioPlayer.Load(_audioStream);
                CrossAudioPlayer.PlaybackEnded += OnCrossAudioPlayerPlaybackEnded;
                CrossAudioPlayer.Play();
            }
            catch (Exception exception)
            {
                CrashAnalyticsService.Instance.TrackError(exception);
            }
        }

        public void Stop()
        {
            if (IsPlaying)
            {
                CrossAudioPlayer.Stop();
            }
        }

        private Stream GetStreamFromFile(string filename)
        {
            var assembly = Assembly.GetExecutingAssembly();
            // The resource name is the assembly name joined to the path with a dot:
            // SkillReporter.Core and Sounds.beep.mp3 give SkillReporter.Core.Sounds.beep.mp3. An
            // unknown name yields a null stream.
            var resource_name = $"{assembly.GetName().Name}.{filename}";
            return assembly.GetManifestResourceStream(resource_name);
        }

        private void OnCrossAudioPlayerPlaybackEnded(object sender, EventArgs e)
        {
            // Detaches itself before disposing the stream that Play loaded.
            CrossAudioPlayer.PlaybackEnded -= OnCrossAudioPlayerPlaybackEnded;
            _audioStream?.Dispose();
        }
    }
}
