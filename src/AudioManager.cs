/*
 * Singleton that plays sound effects through dedicated AudioSources and mutes all of them through
 * the mixer's MasterVol parameter. Musical effects turn a step count into a pitch ratio by raising
 * scale to that power. The mute choice is saved in PlayerPrefs and applied again in Start.
 */
using UnityEngine;
using UnityEngine.Audio;

public class AudioManager : MonoBehaviour
{
	public AudioMixer mixer;
	
	[Header("Positive")]
	[SerializeField] private AudioSource positiveAS;
	[SerializeField] private AudioSource positiveRicherAS;

	[Header("Level Complete")]
	[SerializeField] private AudioSource levelCompleteAS;
	
	[Header("Negative")]
	[SerializeField] private AudioSource negativeAS;
	
	[Header("Crash")]
	[SerializeField] private AudioSource crashAS;
	[SerializeField] private AudioClip[] crashClips;
	
	[Header("Whoosh")]
	[SerializeField] private AudioSource whooshAS;
	[SerializeField] private AudioClip[] whooshClips;
	
	[Header("Catch")]
	[SerializeField] private AudioSource catchAS;
	[SerializeField] private AudioClip[] catchClips;

	[Header("Button")]
	[SerializeField] private AudioSource buttonAS;
	
	[Header("Charging")]
	[SerializeField] private AudioSource chargingAS;
	
	[Header("Short Charge")]
	[SerializeField] private AudioSource shortChargeAS;
	
	[Header("Shield")]
	[SerializeField] private AudioSource shieldAS;
		
	public static AudioManager Instance;

	/// <summary>
	/// The ratio of one equal-tempered semitone, about 1.0595, so 12 steps double the pitch.
	/// </summary>
	private float scale = Mathf.Pow(2, 1f / 12f);
	
	private void Start()
	{
		SetMixerFXVol(soundOn);
	}
	
	void PlayPositive(float pitch)
	{
		positiveAS.PlayClip(pitch);
	}
	
	void PlayPositiveRicher(float pitch)
	{
		positiveRicherAS.PlayClip(pitch);
	}
	
	public void PlayPositive(int level)
	{
		level--;

		// Steps wrap every 16 levels and are then shifted by 2. Level 3 plays at pitch 1, level 1
		// at about 0.891, and level 17 repeats level 1. C# % keeps the sign, so level 0 gives -3
		// steps, about 0.841.
		level %= 16;
		
		int level3rdInTune = level - 2;
				
		float pitch = Mathf.Pow(scale, level3rdInTune);
		
		PlayPositive(pitch);
	}

	public void PlayRicherPositive(int level = 0)
	{
		level--;

		level %= 16;
		
		int level3rdInTune = level - 2;
				
		float pitch = Mathf.Pow(scale, level3rdInTune);
		
		PlayPositiveRicher(pitch);
	}

	public void PlaySuccess()
	{
		Instance.PlayPositive(3);
		
		Instance.PlayButton(3);
		
		// Invoke looks the methods up by name at these delays, giving three rising notes: steps 0,
		// 1 and 3 for the positive sound and 3, 4 and 6 for the button.
		Invoke(nameof(PlaySuccess2), 0.2f);
		Invoke(nameof(PlaySuccess3), 0.4f);
	}

	private void PlaySuccess2()
	{
		Instance.PlayPositive(4);
		
		Instance.PlayButton(4);
	}
	
	private void PlaySuccess3()
	{
		Instance.PlayPositive(6);
		
		Instance.PlayButton(6);
	}

	public void PlayLevelComplete()
	{
		levelCompleteAS.PlayClip(false);
	}

	public void PlayNegative()
	{
		negativeAS.PlayClip(false);
	}
	public void PlayCrash()
	{
		crashAS.PlayClip(crashClips, true);
	}

	public void PlayWhoosh(float volume = 1, float pitch = 1)
	{
		whooshAS.volume = volume;
		whooshAS.pitch = pitch;
		// Pitch is not randomized here, so the pitch passed in is kept.
		whooshAS.PlayClip(whooshClips, false);
	}

	public void PlayCatch()
	{
		catchAS.PlayClip(catchClips, false);
	}

	public void PlayButton(int  pitchLevel = 0)
	{
		float pitch = Mathf.Pow(scale, pitchLevel);
		
		buttonAS.PlayClip(pitch);
	}

	public void PlayCharging(float charge)
	{
		if (!chargingAS.isPlaying)
		{
			chargingAS.Play();
		}

		// A charge of 0 gives pitch 0.5 and volume 0.25; a charge of 0.5 gives pitch 1.25 and
		// volume 0.75.
		chargingAS.pitch = 0.5f + 1.5f * charge;
		chargingAS.volume = 0.25f + 1.0f * charge;
	}

	public void StopCharging()
	{
		chargingAS.Stop();
	}

	public void PlayShortCharge(int level = 0)
	{
		float pitch = Mathf.Pow(scale, level);
		
		shortChargeAS.PlayClip(pitch);
	}

	public void PlayShield()
	{
		shieldAS.PlayClip(true);
	}
	
	public bool soundOn
	{
		// Stored inverted under SoundOff, so a missing key reads as 0 and sound is on by default.
		get => PlayerPrefs.GetInt("SoundOff") == 0;
		set
		{
			SetMixerFXVol(value);
			PlayerPrefs.SetInt("SoundOff", value ? 0 : 1);
			PlayerPrefs.Save();
		}
	}
	
	private void SetMixerFXVol(bool on)
	{
		if (on)
		{
			mixer.ClearFloat("MasterVol");
		}
		else
		{
			// -80 dB on the master parameter silences the mixer's output. ClearFloat hands the
			// value back to the mixer's snapshot.
			mixer.SetFloat("MasterVol", -80);
		}
	}
	
	private void Awake()
	{
		if (Instance == null)
		{
			Instance = this;
		}
		else if (Instance != this)
		{
			Destroy(gameObject);
		}
	}
}
