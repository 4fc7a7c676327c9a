/*
 * Keeps one sound object alive across scene loads and plays effect clips through it, while its own
 * AudioSource carries a music track that is started and stopped separately. Each Play method
 * passes its clip to one private helper, which checks GameHelper's SoundMute flag first.
 */
using UnityEngine;

namespace Assets.Scripts
{
    public class AudioHelper : MonoBehaviour
    {
        public static AudioHelper Singleton;

        public AudioClip DropAudioClip;
        public AudioClip WarpAudioClip;
        public AudioClip ShakeAudioClip;
        public AudioClip DestroyAudioClip;
        public AudioClip ExplodeAudioClip;
        public AudioClip GlassBreakeAudioClip;
        public AudioClip GlassCrackAudioClip;
        public AudioClip ClonePrintAudioClip;
        public AudioClip DroneMessangerAudioClip;

        /// <summary>
        /// The first instance claims Singleton and survives scene loads. A copy arriving with a
        /// later scene destroys its own GameObject, so clips assigned on that copy are never used.
        /// </summary>
        void Awake()
        {
            //keep AudioHelper when going to other scene
            if (Singleton == null)
            {
                Singleton = this;
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        public void PlayDropAudio()
        {
            PlayAudioClip(DropAudioClip);
        }

        public void PlayWarpAudio()
        {
            PlayAudioClip(WarpAudioClip);
        }

        public void PlayShakeAudio()
        {
            PlayAudioClip(ShakeAudioClip);
        }

        public void PlayDestroyAudio()
        {
            PlayAudioClip(DestroyAudioClip);
        }

        public void PlayExplodeAudio()
        {
            PlayAudioClip(ExplodeAudioClip);
        }

        public void PlayGlassBreakAudio()
        {
            PlayAudioClip(GlassBreakeAudioClip);
        }

        public void PlayGlassCrackAudio()
        {
            PlayAudioClip(GlassCrackAudioClip);
        }

        public void PlayClonePrintAudio()
        {
            PlayAudioClip(ClonePrintAudioClip);
        }

        public void PlayDroneMessengerAudio()
        {
            PlayAudioClip(DroneMessangerAudioClip);
        }

        /// <summary>
        /// Needs an AudioSource on this same GameObject. Stop followed by Play restarts the track
        /// from its beginning instead of resuming it.
        /// </summary>
        public void MuteMusic(bool mute)
        {
            var aud = GetComponent<AudioSource>();
            if (mute)
            {
                aud.Stop();
            }
            else
            {
                aud.Play();
            }
        }

        /// <summary>
        /// PlayClipAtPoint plays through a temporary source at the world origin. SoundMute is
        /// checked only here, so it silences effects but not the music handled by MuteMusic.
        /// </summary>
        private void PlayAudioClip(AudioClip audioClip)
        {
            if (!GameHelper.Singleton.SoundMute)
            {
                AudioSource.PlayClipAtPoint(audioClip, new Vector3(0, 0, 0));
            }
        }
    }
}
