/*
 * Keeps one persistent audio player for the whole game, with music on a dedicated AudioSource and
 * sound effects on a rotating pool of seven sources. getInstance returns the existing instance or
 * spawns one from the "sound manager" resource prefab. Awake drops duplicates, reads the music and
 * sfx toggles from PlayerPrefs, creates the sources and builds name-to-clip dictionaries from the
 * Inspector arrays. Update steps the music fades started by fadeOutMusic and advances the frame
 * timers that throttle repeated sounds and voice lines.
 */
using UnityEngine;
using System.Collections.Generic;

public class SoundManager : MonoBehaviour
{
	[System.Serializable]
	public class SOUND{public AudioClip clip; public string name;}

	public SOUND[] musicNames;
	public SOUND[] soundNames;

	public Dictionary<string,AudioClip> musics 	= new Dictionary<string, AudioClip>();
	public Dictionary<string,AudioClip> sounds 	= new Dictionary<string, AudioClip>();

	const int MAX_SOUNDS = 7;
	/// <summary>
	/// Round-robin pool: indexSound picks the next slot, so an eighth overlapping sound reuses the
	/// oldest slot and cuts it off.
	/// </summary>
	protected AudioSource[] audioSources 	= new AudioSource[MAX_SOUNDS];
	protected AudioClip lastSoundPlayed;
	/// <summary>
	/// Frames since the last sound that actually played; playSound refuses to repeat the same clip
	/// within 8 frames.
	/// </summary>
	protected int lastSoundTimer;

	protected int indexSound;

	protected AudioSource musicAudioSource;

	float musicCurrentVolume 				= 1.0f;
	float musicTargetVolume					= 1.0f;
	/// <summary>
	/// Volume step applied each frame while fading; fadeOutMusic overwrites it.
	/// </summary>
	float musicVolumeChangeValue 			= 0.15f;
	bool musicFadingOut 	= false;
	public bool musicIsPlaying	= false;

	public static SoundManager instance;

	public int musicEnabled = 1;	//ALLOW Music
	public int sfxEnabled = 1;		//ALLOW Sound Effect

	public static SoundManager getInstance()
	{
		if(instance==null)
		{
			// Needs a prefab named "sound manager" under a Resources folder that carries a
			// SoundManager component.
			Object pref = Resources.Load("sound manager");
			GameObject go = Instantiate(pref)as GameObject;
			instance = go.GetComponent<SoundManager>();
		}
		return instance;
	}

	void Awake()
	{
		if(instance)//make sure there is no duplicate
		{
			Destroy(gameObject);
			return;
		}

		// A missing key defaults to enabled, and a stored 0 disables the channel.
		if(!PlayerPrefs.HasKey("music enabled"))
		{
			musicEnabled = 1;
		}
		else
		{
			musicEnabled = PlayerPrefs.GetInt("music enabled");
		}

		if(!PlayerPrefs.HasKey("sfx enabled"))
		{
			sfxEnabled = 1;
		}
		else
		{
			sfxEnabled = PlayerPrefs.GetInt("sfx enabled");
		}

		instance = this;

		for(int i =0 ;i < MAX_SOUNDS ;i ++)
		{
			audioSources[i] = gameObject.AddComponent<AudioSource>();
		}

		musicAudioSource = gameObject.AddComponent<AudioSource>();

		//Load musics
		for(int i =0; i < musicNames.Length ; i ++)
		{
			// Dictionary.Add throws on a repeated key, so every music name must be unique, and the
			// same holds for sound names below.
			musics.Add(musicNames[i].name,musicNames[i].clip);
		}

		//Load Sounds
		for(int i =0; i < soundNames.Length ; i ++)
		{
			if(soundNames[i].clip != null)//because 1 sound is null
				sounds.Add(soundNames[i].name,soundNames[i].clip);
		}

		// Not Destory gameobject:
		DontDestroyOnLoad(gameObject);
	}

	int voiceTimer;
	void Update()
	{
		lastSoundTimer ++;
		if(musicFadingOut)
		{
			// The same routine handles fades up and down: it moves the volume by one step toward
			// the target and clamps on arrival. Example: going from 0.8 toward 0 with a step of
			// 0.15 gives 0.65, 0.5, 0.35, 0.2, 0.05, then clamps to 0 on the sixth frame.
			if(musicCurrentVolume <= musicTargetVolume)
			{
				musicCurrentVolume += musicVolumeChangeValue;
				if(musicCurrentVolume >= musicTargetVolume)
				{
					musicCurrentVolume = musicTargetVolume;
					musicFadingOut = false;
				}
			}
			else if(musicCurrentVolume > musicTargetVolume)
			{
				musicCurrentVolume -= musicVolumeChangeValue;
				if(musicCurrentVolume <= musicTargetVolume)
				{
					musicCurrentVolume = musicTargetVolume;
					musicFadingOut = false;
				}
			}

			// At zero, stopMusic only sets the volume to 0 and clears the flags; it does not call
			// Stop on the source.
			if(musicCurrentVolume <= 0)
			{
				stopMusic();
			}

			musicAudioSource.volume = musicCurrentVolume;
		}

		voiceTimer -- ;
		if(voiceTimer < 0)
		{
			voiceTimer = 0;
		}
	}

	/// <summary>
	/// Drops the request while an earlier voice's duration, counted down in frames by Update, has
	/// not run out; otherwise it goes through playSound, which can still skip it.
	/// </summary>
	public void playVoice(string clipName,float v,int duration)
	{
		if(voiceTimer > 0)
		{
			return;
		}
		voiceTimer = duration;
		playSound(clipName,v);//play when not playing
	}

	public void playSound(string clipName,float v = 0.8f,bool loop = false){
		if(sfxEnabled == 0){
			return;
		}
		// The indexer throws KeyNotFoundException for an unknown name.
		AudioClip clip 	= sounds[clipName];
		if(clip == lastSoundPlayed){
			if(lastSoundTimer < 8){
				return;
			}
		}
		audioSources[indexSound].volume = v;
		audioSources[indexSound].clip = clip;
		audioSources[indexSound].loop = loop;
		audioSources[indexSound].Play();
		lastSoundPlayed = clip;
		lastSoundTimer  = 0;

		indexSound ++;
		// Keeps the slot index in the range 0 to 6.
		indexSound %= MAX_SOUNDS;
	}

	/// <summary>
	/// Stops and clears every pooled source holding this clip, which is how looping sounds get
	/// ended.
	/// </summary>
	public void stopSound(AudioClip clip)
	{
		for(int i =0 ;i < MAX_SOUNDS ;i ++)
		{
			if (audioSources[i].clip == clip)
			{
				audioSources[i].Stop();
				audioSources[i].clip = null;
			}
		}
	}

	public bool playMusic(string musicName,float v = 0.8f,float startTime = 0){
		if(musicEnabled == 0){
			return false;
		}
		// The volume is applied before the same-clip check, so calling again with the track
		// already playing only changes its volume.
		AudioClip clip = musics[musicName];
		musicCurrentVolume = v;
		musicAudioSource.volume 	= musicCurrentVolume;
		if(musicIsPlaying && clip == musicAudioSource.clip)
		{
			return false;
		}
		musicAudioSource.clip 		= clip;

		musicAudioSource.loop 		= true;
		if(startTime > 0)
		{
			musicAudioSource.time = startTime;
		}
		musicAudioSource.Play();
		musicIsPlaying = true;
		musicFadingOut = false;
		return true;
	}

	public void stopMusic(){
		if(musicEnabled == 0){
			return;
		}
		musicCurrentVolume 	= 0;	
		musicFadingOut = false;
		musicIsPlaying = false;
		musicAudioSource.volume 	= musicCurrentVolume;
	}

	public bool fadeOutMusic(float target = 0, float changeValue = 0.15f)
	{
		if(musicEnabled == 0){
			return false;
		}
		if(!musicIsPlaying)
		{
			return false;
		}
		// A fade already in progress keeps its target and step; later calls just return true.
		if(!musicFadingOut)
		{
			musicFadingOut = true;
			musicTargetVolume = target;
			musicVolumeChangeValue = changeValue;
		}
		return true;
	}

	public void addReverbFilter()
	{
		// Camera.main requires a camera tagged MainCamera and is null otherwise.
		Camera.main.gameObject.AddComponent<AudioReverbFilter>();
		Camera.main.gameObject.GetComponent<AudioReverbFilter>().decayTime = 4;
		Camera.main.gameObject.GetComponent<AudioReverbFilter>().reverbLevel = 180;
	}

	public void removeReverbFilter()
	{
		Destroy(Camera.main.gameObject.GetComponent<AudioReverbFilter>());

	}
}
