/*
 * Plays each clip in SoundClip once, when unscaled time since Start or Reset reaches its matching
 * PlayTime entry. Each clip has its own AudioSource added to this object. EditorUpdate runs the
 * same schedule with a step the caller supplies, and Reset rewinds the timer and stops every
 * source.
 */
using UnityEngine;

namespace MobileGameDemo
{
	public class EffectSoundScript : MonoBehaviour {

		public AudioClip[] SoundClip;
		public float[] PlayTime;
        private bool[] IsPlay = new bool[0];
		private AudioSource[] SoundSource = new AudioSource[0];

		private float mLifeTime = 0;

		private void Start()
		{
			mLifeTime = 0.0f;
			CreateAudioSource();
		}

		private void Update()
		{
            mLifeTime += Time.unscaledDeltaTime;
			// PlayTime needs at least as many entries as SoundClip.
			for(int i = 0; i < SoundClip.Length; i++)
			{
				if(!IsPlay[i] && PlayTime[i] <= mLifeTime)
				{
					SoundSource[i].Play();
					IsPlay[i] = true;
				}
			}
		}

		public void EditorUpdate(float deltaTime)
		{
            mLifeTime += deltaTime;
			for(int i = 0; i < SoundClip.Length; i++)
			{
				if(!IsPlay[i] && PlayTime[i] <= mLifeTime)
				{
					SoundSource[i].Play();
					IsPlay[i] = true;
				}
			}
		}

		public void Reset()
		{
			CreateAudioSource();
			mLifeTime = 0;
			for(int i = 0; i < SoundClip.Length; i++)
			{
				IsPlay[i] = false;
				SoundSource[i].Stop();
			}
		}

		public void CreateAudioSource()
		{
			int count = SoundClip.Length;
			// Sources are added only when the count differs. With an equal count, the existing
			// sources and their clips are kept.
			if(SoundSource.Length != count)
			{
				System.Array.Resize(ref IsPlay, count);
				System.Array.Resize(ref SoundSource, count);
				for(int i = 0; i < count; i++)
				{
					AudioSource source = gameObject.AddComponent<AudioSource>();
					source.clip = SoundClip[i];
					source.rolloffMode = AudioRolloffMode.Linear;
					SoundSource[i] = source;
					IsPlay[i] = false;
				}
			}
		}
	}
}
