using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AppUiTests
{
	public AppUiTests() { Engine.Reset(); }

	static readonly string[] s_heroes = { "HamKnight", "Genie", "PyroMage", "Shaman" };

	static GameObject Go(string name, Object parent = null)
	{
		GameObject go = new GameObject(name);
		if (parent != null) go.transform.SetParent(parent is GameObject ? ((GameObject)parent).transform : ((Component)parent).transform);
		return go;
	}
	static T Add<T>(string name, Object parent = null) where T : Component { return Go(name, parent).AddComponent<T>(); }
	static AudioClip Clip(string name, float length) { return new AudioClip(length) { name = name }; }
	static Animator Anim(GameObject go, params string[] states) { Animator a = go.AddComponent<Animator>(); a.states.AddRange(states); return a; }
	static List<AudioSource> Sounds(AudioClip clip) { return Object.FindObjectsOfType<AudioSource>().Where(s => s.clip == clip && s.isPlaying).ToList(); }

	static T Item<T>(GameObject inventory, string name, int amount) where T : InventoryItem
	{
		GameObject go = Go(name, inventory);
		go.AddComponent<GameEventResponder>();
		T item = go.AddComponent<T>();
		item.m_currentAmount = amount;
		return item;
	}

	// The app's lasting managers as the first scene holds them: camera, cloud, inventory (heroes, Gold, Chest), PlayerInfo with its party
	static void Managers(int gold, int chests)
	{
		Add<Camera>("Main Camera").gameObject.tag = "MainCamera";
		Add<GameSparksManager>("GameSparksManager").m_currencyItemNames = new string[0];
		GameObject inventory = Go("InventoryManager"), player = Go("PlayerInfo");
		HeroParty party = player.AddComponent<HeroParty>();
		for (int i = 0; i < s_heroes.Length; i++)
		{
			Hero hero = Engine.Prefab(s_heroes[i]).AddComponent<Hero>();
			hero.m_name = s_heroes[i];
			party.SetHero(i, hero);
			HeroItem item = Item<HeroItem>(inventory, s_heroes[i], 1);
			item.m_heroPrefab = hero;
			item.m_characterLevel = item.m_activeAbilityLevel = item.m_passiveAbilityLevel = 1;
			item.m_equipmentSlot0 = item.m_equipmentSlot1 = "None";
		}
		Item<InventoryItem>(inventory, "Gold", gold);
		Item<CollectableItem>(inventory, "Chest", chests);
		inventory.AddComponent<InventoryManager>().m_itemCategories = new List<string>();
		player.AddComponent<PlayerInfo>();
	}

	// U3: sounds play one-shot by clip and by name from buttons and delegates, loop once per object, pause and resume,
	// fade and die; the sliders show and set the volumes kept in PlayerInfo
	[Fact]
	public void AudioPlaysLoopsPausesAndFollowsTheSettings()
	{
		AudioClip click = Clip("Click", 0.5f), drip = Clip("AudioBooksButtonPressDripTobehEdit", 0.5f), hum = Clip("Hum", 1f), song = Clip("Song", 60f);
		Managers(0, 0);
		AudioManager audio = Add<AudioManager>("AudioManager");
		audio.m_sharedAudioClips = new[] { click, drip, null };
		AudioSource music = Go("MainMenuMusic").AddComponent<AudioSource>();
		music.clip = song; music.loop = true;
		music.gameObject.AddComponent<MainMenuMusic>();
		Button button = Add<Button>("OkButton"), other = Add<Button>("BackButton");
		ButtonClickSound clickSound = button.gameObject.AddComponent<ButtonClickSound>();
		clickSound.m_clickSound = click; clickSound.m_volume = 0.5f;
		other.gameObject.AddComponent<GenericUISound>();
		AudioPlayer loop = Add<AudioPlayer>("Burning");
		loop.m_audioClip = hum; loop.m_loopAudio = true; loop.m_playAudioOnStart = true;
		ChangeAudioSettings sfxSlider = Add<Slider>("SfxSlider").gameObject.AddComponent<ChangeAudioSettings>();
		ChangeAudioSettings musicSlider = Add<Slider>("MusicSlider").gameObject.AddComponent<ChangeAudioSettings>();
		musicSlider.m_sliderType = ChangeAudioSettings.SliderType.Music;
		GameSettingsMenu settings = Add<AppController>("App").gameObject.AddComponent<GameSettingsMenu>();
		Engine.Frame();

		Assert.True(music.isPlaying);
		Assert.Equal(0.8f, music.volume, 3);
		Assert.Equal(0.8f, sfxSlider.GetComponent<Slider>().value, 3);
		Assert.Single(Sounds(hum));
		loop.StartAudioLoop();
		Assert.Single(Sounds(hum));

		button.onClick.Invoke();
		other.onClick.Invoke();
		AudioManager.PlaySound("Click", 2f);
		AudioManager.PlaySound("NoSuchClip");
		Assert.Equal(new[] { 0.4f, 1f }, Sounds(click).Select(s => s.volume).OrderBy(v => v));
		Assert.Single(Sounds(drip));
		Engine.Run(0.6f);
		Assert.Empty(Sounds(click).Concat(Sounds(drip)));
		Assert.DoesNotContain(Object.FindObjectsOfType<AudioSource>(), s => s.name == "One shot audio");

		settings.PauseGame();
		Engine.Run(2f);
		Assert.Empty(Sounds(hum));
		settings.UnpauseGame();
		Engine.Frame();
		Assert.Single(Sounds(hum));

		sfxSlider.SetSFXVolume(0.5f);
		musicSlider.SetMusicVolume(0.25f);
		Assert.Equal(0.5f, PlayerInfo.Get().sfxVolume);
		Assert.Equal(0.25f, PlayerInfo.Get().musicVolume);
		Assert.Equal(0.25f, music.volume);
		AudioManager.PlaySoundDelayed(click, 0.5f);
		AudioManager.PlaySoundWithPitchShift(drip, 1f, 2f);
		Engine.Frame();
		Assert.Empty(Sounds(click));
		Assert.Equal(0.5f, Sounds(drip).Single().volume);
		Engine.Run(0.5f);
		Assert.Equal(0.5f, Sounds(click).Single().volume);

		audio.QuietMusic(0f);
		loop.StopAudioLoop();
		Engine.Run(0.7f);
		Assert.True(music == null);
		Assert.Empty(Sounds(hum));
		Assert.DoesNotContain(Object.FindObjectsOfType<AudioSource>(), s => s.clip == drip || s.clip == hum);
		Assert.Empty(Engine.Exceptions);
	}
}
