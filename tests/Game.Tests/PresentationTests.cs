/*
 * Runs bot matches in the same per-step order the client uses and checks the views built on the
 * match state: hero views and plates, the HUD's mode displays, kill feed and screen highlight,
 * projectile views and the closing fences. StartMatch resets the engine, adds the managers and
 * sets up the match through MatchTests.Setup. It then registers one Player per hero state and
 * builds the presentation and view managers. Frames advances the resolver, the game state manager
 * and the engine together by the same dt. Each test starts its own match, and the tests depend on
 * that reset.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The in-match views over a bot match: character views, hero plates, projectiles, the mode display and the kill feed.</summary>
[Collection("Engine")]
public class PresentationTests
{
	/// <summary>
	/// Set by StartMatch from MatchTests.Setup. Frames and the damage calls use it, so StartMatch
	/// must run first in each test.
	/// </summary>
	Resolver resolver;

	/// <summary>
	/// A match as MatchTests sets it up (its bots idle), hero 0 the local player, with the client's loading
	/// sequence, the view managers the start builds and a view per hero as PlayerViewManager makes them.
	/// </summary>
	void StartMatch(string mode, string map)
	{
		EnginePlayer.Reset();
		Scenes.Register();
		EnginePlayer.Start("Empty");
		// The pools, loading, cameras and audio are added before MatchTests.Setup. The player
		// manager, presentation and view managers come after it, once hero states exist for the
		// loop below to read.
		Scenes.Add<PoolsManager>("PoolsManager");
		Scenes.Add<GameLoadingManager>("GameLoadingManager");
		Scenes.Add<Camera>("GameCamera").AddComponent<GameCamera>();
		Scenes.Add<Camera>("UICamera").AddComponent<UICamera>();
		Scenes.Add<AudioMgr>("AudioMgr");
		resolver = MatchTests.Setup(mode, map);
		Scenes.Add<PlayerManager>("PlayerManager");
		foreach (HeroState hs in GameStateManager.inst.GameState.heroStates)
		{
			var player = new GameObject("Player" + hs.matchId).AddComponent<Player>();
			player.id = hs.matchId;
			player.team = hs.team;
			player.IsStandalonePlayer = hs.matchId == 0;
			// Clearing isAiControlled on every hero stops the bots from queuing actions, so only
			// what a test does changes the match.
			hs.isAiControlled = false;
			PlayerManager.inst.Register(player);
		}
		Scenes.BuildPresentation();
		Scenes.Add<MapViewManager>("MapViewManager");
		Scenes.Add<PlayerViewManager>("PlayerViewManager");
		// Three 0.1 s frames run the start-up objects before any test inspects them. Unless the
		// phase is already Active, these frames use CountdownTick.
		Frames(0.1f, 3);
	}

	/// <summary>Match steps as the Conductor runs them, each followed by an engine frame.</summary>
	void Frames(float dt, int count)
	{
		// Each step runs PreTick, then MainTick or CountdownTick, then the manager's update, event
		// consumption and tick, and finally one engine frame with the same dt.
		GameStateManager gsm = GameStateManager.inst;
		for (int i = 0; i < count; i++)
		{
			resolver.PreTick(dt);
			// The phase is read once at the top of each step, so a phase change made during a step
			// only takes effect from the next step.
			if (gsm.CurrentGamePhase == GameStateManager.GamePhase.Active)
				resolver.MainTick(dt);
			else
				resolver.CountdownTick(dt);
			gsm.UpdateGameState();
			gsm.ConsumeGameEvents();
			gsm.TickGameState(dt);
			EnginePlayer.Frame(dt);
		}
	}

	[Fact]
	public void AViewFollowsItsCharactersStateAndHidesItsSkinWhenDead()
	{
		StartMatch("Deathmatch", "Map1");
		// The Active phase makes Frames call MainTick instead of CountdownTick.
		GameStateManager.inst.UpdateGamePhase(GameStateManager.GamePhase.Active);
		HeroState hs = GameStateManager.inst.GetHeroState(1);
		// Hero 1 moves one unit along x. After one frame, its view's local position must equal
		// that game position converted to world space.
		hs.pos = hs.pos + new GameVec(1, 0);
		Frames(0.1f, 1);

		PlayerView view = PlayerViewManager.inst.GetView(1);
		Assert.Equal(KTTransform.GameToWorld(hs.pos), view.transform.localPosition);
		Assert.Equal(hs.hp, view.HP);
		Assert.True(view.ViewSub.gameObject.activeSelf);

		// 100000 damage from hero 0 is far above the max health seen in these tests, so the hit
		// kills and the skin object is deactivated.
		resolver.DamageCharacter(hs, GameStateManager.inst.GetHeroState(0), 100000);
		Frames(0.1f, 1);
		Assert.False(view.ViewSub.gameObject.activeSelf);
	}

	[Fact]
	public void AHeroPlatesHpBarDropsOnAHitAndFliesTheDamageOff()
	{
		StartMatch("Deathmatch", "Map1");
		GameStateManager.inst.UpdateGamePhase(GameStateManager.GamePhase.Active);
		Frames(0.1f, 1);
		HeroState hs = GameStateManager.inst.GetHeroState(1);
		HeroPlate plate = Object.FindObjectsOfType<HeroPlate>().Single(p => p.View.MatchId == 1);
		Assert.Equal(1f, plate.HpBar.ImmediateBar.fillAmount);

		// The quarter uses integer division. For hero 1's 3600 max HP it is 900, which leaves 2700
		// / 3600 = 0.75 as the immediate fill while the trailing bar holds at 1.
		int damage = hs.characterData.maxHP.ValI / 4;
		resolver.DamageCharacter(hs, GameStateManager.inst.GetHeroState(0), damage);
		Frames(0.1f, 1);
		Assert.Equal(hs.hp.Val / hs.characterData.maxHP.Val, plate.HpBar.ImmediateBar.fillAmount, 3);
		Assert.Equal(1f, plate.HpBar.TrailingBar.fillAmount);
		// Exactly one flyoff is expected, and its label shows the damage as a plain integer.
		Label flyoff = plate.GetComponentsInChildren<HeroPlate_FlyoffText>().Single().GetComponentInChildren<Label>();
		Assert.Equal(damage.ToString(), ((UnityEngine.UI.Text)flyoff).text);

		// The trailing bar catches up after its hold.
		Frames(0.1f, 30);
		// 30 frames of 0.1 s give the trailing bar 3 s to reach the immediate fill, within 3
		// decimals.
		Assert.Equal(plate.HpBar.ImmediateBar.fillAmount, plate.HpBar.TrailingBar.fillAmount, 3);
	}

	/// <summary>The match HUD as the client spawns it at LocalPlayerLive.</summary>
	static ClientUI SpawnHud()
	{
		ClientUI hud = PoolsManager.Instance.Spawn<ClientUI>().poolObject;
		// The phase becomes Active only after the HUD has been spawned, so the HUD is already
		// present when the phase changes.
		GameStateManager.inst.UpdateGamePhase(GameStateManager.GamePhase.Active);
		return hud;
	}

	[Fact]
	public void TheDeathmatchDisplayShowsTheTeamScoresAndTheTimer()
	{
		StartMatch("Deathmatch", "Map1");
		ClientUI hud = SpawnHud();
		Frames(0.1f, 10);
		var display = hud.GetComponentInChildren<DeathmatchGameModeDisplay>();
		// Labels are found by their GameObject names. ToDictionary throws if two Text children
		// share a name.
		var labels = display.GetComponentsInChildren<UnityEngine.UI.Text>().ToDictionary(t => t.name);
		Assert.Equal("0", labels["_scoreLabels0"].text);

		// Hero 0 is on team 0, so any hero with another team is an enemy.
		HeroState enemy = GameStateManager.inst.GameState.heroStates.First(h => h.team != 0);
		resolver.DamageCharacter(enemy, GameStateManager.inst.GetHeroState(0), 100000);
		Frames(0.1f, 1);
		// The kill scores 1 for team 0 and leaves team 1 at 0. By now the timer has run 11 Active
		// frames, or 1.1 s.
		Assert.Equal("1", labels["_scoreLabels0"].text);
		Assert.Equal("0", labels["_scoreLabels1"].text);
		Assert.Equal("1:59", labels["_timeLeftLabel"].text);
	}

	/// <summary>
	/// The HUD's screen highlight: when the local hero's super becomes charged the screen's border
	/// pulses and the "blast ready" hint shows.
	/// </summary>
	[Fact]
	public void AChargedSuperPulsesTheScreensBorderAndShowsTheBlastReadyHint()
	{
		StartMatch("Deathmatch", "Map1");
		ClientUI hud = SpawnHud();
		// LocalPlayerLive is triggered by hand here. Two frames let the HUD react to it before the
		// charge changes.
		KTSingleton<GameLoadingManager>.inst.TriggerEvent(GameLoadingManager.Event.LocalPlayerLive);
		Frames(0.1f, 2);
		// The full charge is written straight into the state instead of being earned. Two frames
		// later, the border layer must be active, its image enabled and the hint showing.
		GameStateManager.inst.GetHeroState(0).superCharge = 100f;
		Frames(0.1f, 2);
		Assert.True(hud.GetComponentInChildren<ScreenHighlight>().Layers[ScreenHighlight.Border_UltButton].isActive);
		Assert.True(hud.transform.Find("ScreenHighlight/Border").GetComponent<UnityEngine.UI.Image>().enabled);
		Assert.True(KTSingletonSpawned<BlastReadyHint>.inst.IsShowing);
	}

	[Fact]
	public void TheKillFeedPutsTheNewestKillOnTopAndFadesEachAfterItsTime()
	{
		StartMatch("Deathmatch", "Map1");
		ClientUI hud = SpawnHud();
		Frames(0.1f, 10);
		HeroState killer = GameStateManager.inst.GetHeroState(0);
		HeroState[] enemies = GameStateManager.inst.GameState.heroStates.Where(h => h.team != 0).ToArray();
		// The first kill comes 10 frames after the HUD spawns, and the second 10 frames after the
		// first. Five more frames follow before the feed is read.
		resolver.DamageCharacter(enemies[0], killer, 100000);
		Frames(0.1f, 10);
		resolver.DamageCharacter(enemies[1], killer, 100000);
		Frames(0.1f, 5);

		// Sorting by local y, highest first, makes lines[0] the top line, where the newest kill
		// (enemies[1]) must be.
		GameKillFeedMessage[] lines = hud.transform.Find("KillFeedLocal").GetComponentsInChildren<GameKillFeedMessage>().OrderByDescending(m => m.transform.localPosition.y).ToArray();
		Assert.Equal(2, lines.Length);
		// The second Label in each line is expected to hold the killed hero's name.
		Assert.Contains(enemies[1].playerName, ((UnityEngine.UI.Text)lines[0].GetComponentsInChildren<Label>()[1]).text);
		Assert.Contains(enemies[0].playerName, ((UnityEngine.UI.Text)lines[1].GetComponentsInChildren<Label>()[1]).text);
		// Kills by the local hero go to the local feed only, so the other feed stays empty.
		Assert.Empty(hud.transform.Find("KillFeedOther").GetComponentsInChildren<GameKillFeedMessage>());

		// 2.6 s after it came in, the first line has faded out; the newer one still shows.
		Frames(0.1f, 13);
		// The fade is read from the alpha of the first Graphic in each line: 0 for the older line,
		// 1 for the newer one.
		Assert.Equal(0f, lines[1].GetComponentInChildren<UnityEngine.UI.Graphic>().color.a);
		Assert.Equal(1f, lines[0].GetComponentInChildren<UnityEngine.UI.Graphic>().color.a);
	}

	[Fact]
	public void AShotShowsItsProjectileWhichGoesOnImpactLeavingItsHitEffect()
	{
		StartMatch("Deathmatch", "Map1");
		GameStateManager.inst.UpdateGamePhase(GameStateManager.GamePhase.Active);
		HeroState shooter = GameStateManager.inst.GetHeroState(0);
		HeroState target = GameStateManager.inst.GameState.heroStates.First(h => h.team != 0);
		// The target is placed three units along y from the shooter.
		target.pos = shooter.pos + new GameVec(0, 3);
		// The shot is queued straight into the shooter's control, with no input path. ProtoId
		// selects the primary attack.
		shooter.Control.ActionQueue.Add(new ActionMsg { ProtoId = shooter.characterData.primaryAttack.id, Target = target.pos });
		Frames(0.05f, 2);

		ProjectileView shot = Object.FindObjectsOfType<ProjectileView>().Single();
		ProjectileState ps = GameStateManager.inst.GameState.projectiles.Single();
		// The view is placed at the projectile's world position plus its own offset.
		Assert.Equal(KTTransform.GameToWorld(ps.pos) + shot.offset, shot.transform.position);
		Assert.True(Object.FindObjectsOfType<DrawNode>().Length >= 2);

		// Twenty more 0.05 s frames give the shot 1 s. By then the state and the view must both be
		// gone, the only ProjectileEffect left must be the character-impact one, and the target
		// must have lost health.
		Frames(0.05f, 20);
		Assert.Empty(GameStateManager.inst.GameState.projectiles);
		Assert.Empty(Object.FindObjectsOfType<ProjectileView>());
		IXTADOR.ProjectileEffect hit = Object.FindObjectsOfType<IXTADOR.ProjectileEffect>().Single();
		Assert.Equal(IXTADOR.ProjectileEffectDescr.EWhen.ImpactCharacter, hit.Descr.When);
		Assert.True(target.hp < target.characterData.maxHP);
	}

	[Fact]
	public void SoleSurvivorShowsPlayersLeftAndRaisesItsClosingFences()
	{
		StartMatch("SoleSurvivor", "Map_SoleSurvivor1");
		ClientUI hud = SpawnHud();
		Frames(0.1f, 10);
		Assert.NotNull(hud.GetComponentInChildren<SoleSurvivorGameModeDisplay>());
		Assert.Null(hud.GetComponentInChildren<DeathmatchGameModeDisplay>());
		// There is exactly one fence manager, holding four fences, and all of them are at progress
		// 0 before fence time.
		LazerFenceMgr fences = Object.FindObjectsOfType<LazerFenceMgr>().Single();
		Assert.Equal(4, fences.Fences.Count);
		Assert.All(fences.Fences, f => Assert.Equal(0f, f.Progress));

		var mode = (SoleSurvivorModeState)GameStateManager.inst.GameState.gameModeState;
		// matchTime jumps straight to kFenceStartTime. After 20 frames (2 s), every fence velocity
		// must be kFenceSpeed and every fence view must be Activating with progress above 0.
		GameStateManager.inst.GameState.matchTime = SoleSurvivorModeState.kFenceStartTime;
		Frames(0.1f, 20);
		Assert.All(mode.GetLaserFenceVelocities(), v => Assert.Equal(SoleSurvivorModeState.kFenceSpeed, v));
		Assert.All(fences.Fences, f => Assert.True(f.Progress > 0f && f.State == LazerFenceView.EState.Activating));
		// The first fence's probe must have moved in +x past that fence's A end.
		Assert.True(fences.Fences[0].ProbeA.transform.position.x > fences.Fences[0].A.x);
	}
}
