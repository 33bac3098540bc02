/*
 * Plays music and sound effects through two AudioSources, looking clips up by "sound/" plus the
 * clip name. Gameplay methods queue effects with a due time through PlayEffect. SetFrame then
 * releases due entries and plays at most one per call, and no more often than every 300 ms. UI
 * sounds and music play at once. Source volume doubles as the on/off flag and is reported back to
 * Main.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class SoundView : MonoBehaviour
{
	[SerializeField]
	AudioClip[] audioClips;

	[SerializeField]
	AudioSource MusicSource;

	[SerializeField]
	AudioSource EffectSource;

	/// <summary>
	/// Filled in Awake, so a lookup before Awake finds nothing. A duplicate clip name makes Add
	/// throw.
	/// </summary>
	readonly Dictionary<string, AudioClip> _audioDic = new Dictionary<string, AudioClip>(10);

    /// <summary>
    /// One queued effect, due once the frame's local time reaches time.
    /// </summary>
    private class FramePlay
    {
        public float time;
        public string path;
    }

    private readonly List<FramePlay> playList = new List<FramePlay>(10);

    /// <summary>
    /// These throttle playback: SetFrame skips playing within 300 ms of lastSoundTime and avoids
    /// repeating lastSoundPath.
    /// </summary>
    private DateTime lastSoundTime = DateTime.UtcNow;
    private string lastSoundPath = string.Empty;

    /// <summary>
    /// Resolves through Main, so it needs Main.Instance to exist.
    /// </summary>
    public static SoundView Instance
    {
        get { return Main.Instance.Sound; }
    }

    void Awake()
	{
		foreach (var item in audioClips)
		{
			_audioDic.Add("sound/" + item.name, item);
		}
	}

	public void Load()
	{
		SetMusicOn(Main.Instance.IsMusicOn);
		SetEffectsOn(Main.Instance.IsEffectsOn);
	}

	public void SetMusicOn(bool value)
	{
        // On means a volume of 0.3, and IsMusicOn then reads the volume back before saving the
        // flag to Main.
        MusicSource.volume = value ? 0.3f : 0;
        Main.Instance.SetMusicOn(IsMusicOn());
    }

	public void SetEffectsOn(bool value)
	{
	    // Effects use full volume when on and 0 when off.
	    EffectSource.volume = value ? 1 : 0;
        Main.Instance.SetEffectsOn(IsEffectsOn());
	}

	public bool IsMusicOn()
	{
		return MusicSource.volume > 0;
	}

	public bool IsEffectsOn()
	{
		return EffectSource.volume > 0;
	}


    /// <summary>
    /// Removes every entry due by localTime, whether or not it plays. While throttled, due entries
    /// are dropped silently. Otherwise the first due path is chosen, then replaced by any later
    /// path that differs from lastSoundPath. For example, with last "shoot" and due [shoot,
    /// ballista, shoot], ballista plays at volume value.
    /// </summary>
    public void SetFrame(float localTime, float value)
    {
        bool needPlay = (DateTime.UtcNow - lastSoundTime).TotalMilliseconds >= 300;

        string currentPath = string.Empty;
        for (int i = 0; i < playList.Count; i++)
        {
            if (playList[i].time > localTime)
            {
                continue;
            }

            if (needPlay)
            {
                var path = playList[i].path;
                if (string.IsNullOrEmpty(currentPath) || path != lastSoundPath)
                {
                    currentPath = path;
                }
            }
            
            // Stepping i back keeps the loop from skipping the entry that shifted into slot i.
            playList.RemoveAt(i);
            i--;
        }

        if (string.IsNullOrEmpty(currentPath) == false)
        {
            EffectSource.PlayOneShot(GetAudio(currentPath), value);
            lastSoundTime = DateTime.UtcNow;
            lastSoundPath = currentPath;
        }
    }
    
    /// <summary>
    /// Ignores a path already queued less than 1 time unit away. With ballista queued at 5.0, a
    /// request at 5.6 is dropped and one at 6.0 is added.
    /// </summary>
    private void PlayEffect(float time, string path)
    {
        for (int i = 0; i < playList.Count; i++)
        {
            if (playList[i].path != path)
                continue;

            if (Mathf.Abs(playList[i].time - time) < 1)
                return;
        }

        playList.Add(new FramePlay {path = path, time = time});
    }
	
    /// <summary>
    /// Returns null for a path that has no loaded clip.
    /// </summary>
    AudioClip GetAudio(string path)
    {
        return _audioDic.ContainsKey(path) ? _audioDic[path] : null;
    }

    /// <summary>
    /// Building and removing a tower share one clip.
    /// </summary>
    public void SpawnTower(float time)
    {
        PlayEffect(time, "sound/grade_and_build");
    }

    public void RemoveTower(float time)
    {
        PlayEffect(time, "sound/grade_and_build");
    }

    public void Ballista(float time)
    {
        PlayEffect(time, "sound/ballista");
    }

    public void Catapult(float time)
    {
        PlayEffect(time, "sound/tower_catapult");
    }

    public void BoomTower(float time)
    {
        PlayEffect(time, "sound/tower_boom");
    }

    public void Organ(float time)
    {
        PlayEffect(time, "sound/tower_organ");
    }

    public void Bell(float time)
    {
        PlayEffect(time, "sound/bell_tower");
    }

    public void Burp(float time)
    {
        PlayEffect(time, "sound/burp");
    }

    public void EnemyDeath(float time)
    {
        PlayEffect(time, "sound/middle_enemy_death_3");
    }

    public void AllyDeath(float time)
    {
        PlayEffect(time, "sound/solder_and_hero_death");
    }

    public void MeleeAttack(float time)
    {
        PlayEffect(time, "sound/hit_2_middle");
    }

    public void MessileAttack(float time)
    {
        PlayEffect(time, "sound/shoot");
    }

    public void PoisonAttack(float time)
    {
        PlayEffect(time, "sound/poison_atack");
    }

    public void SuccubAttack(float time)
    {
        PlayEffect(time, "sound/succub_atack");
    }

    /// <summary>
    /// Fireball and SuccubAttack queue the same clip.
    /// </summary>
    public void Fireball(float time)
    {
        PlayEffect(time, "sound/succub_atack");
    }

    public void MetalAttack(float time)
    {
        PlayEffect(time, "sound/metalhead_atack");
    }

    public void Heal(float time)
    {
        PlayEffect(time, "sound/spell_heal_holy");
    }

    public void Booze(float time)
    {
        PlayEffect(time, "sound/holy_liquor");
    }

    public void Summon(float time)
    {
        PlayEffect(time, "sound/battle_call");
    }

    /// <summary>
    /// WizardBoost and EnemyBoost queue the same clip.
    /// </summary>
    public void WizardBoost(float time)
    {
        PlayEffect(time, "sound/boost_enemy");
    }

    public void EnemyBoost(float time)
    {
        PlayEffect(time, "sound/boost_enemy");
    }

    /// <summary>
    /// UI and result sounds bypass the queue and the 300 ms throttle, and play at the source's
    /// volume.
    /// </summary>
    public void ButtonClick()
    {
        EffectSource.PlayOneShot(GetAudio("sound/click"));
    }

    public void LevelWin()
    {
        EffectSource.PlayOneShot(GetAudio("sound/win"));
    }

    public void LevelLose()
    {
        EffectSource.PlayOneShot(GetAudio("sound/lose"));
    }


    /// <summary>
    /// Stopping and reassigning restarts the theme from the beginning, even when the same clip is
    /// already playing.
    /// </summary>
    public void BattleMusic()
    {
        MusicSource.Stop();
        MusicSource.clip = GetAudio("sound/battle_theme");
        MusicSource.Play();
    }

    /// <summary>
    /// Switches to the map theme the same way, always restarting it.
    /// </summary>
    public void MapMusic()
    {
        MusicSource.Stop();
        MusicSource.clip = GetAudio("sound/map_theme");
        MusicSource.Play();
    }
}
