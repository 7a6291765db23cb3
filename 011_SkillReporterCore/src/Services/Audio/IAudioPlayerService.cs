/*
 * Plays an audio file by path, stops it, and reports whether audio is playing.
 */
namespace SkillReporter.Core.Services.Audio
{
    public interface IAudioPlayerService
    {
        bool IsPlaying { get; }

        void Play(string filePath);
        
        void Stop();
    }
}
