/*
 * Tracks the game's phase and its play timing, and announces when a game ends. Setting
 * CurrentPhase stamps the time: entering Playing records the start, and entering Finished or
 * Failed records the end. ElapsedPlayingTime is computed from these stamps, and the finish, fail
 * and abort methods set the phase before invoking their callbacks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ElriNex;

public class GameController : Singleton<GameController> {
	
	#region Delegates
	public delegate void ScoreDelegate (int score);
	#endregion

	#region Game phase

	public enum GamePhase {
		Starting = 0,
		Playing = 1,
		Finished = 2,
		Failed = 3,
		Aborted = 4
	}

	#endregion

	#region Callbacks

	public System.Action FinishCallbacks;
	public System.Action StartCallbacks;
	public System.Action FailCallbacks;
	public System.Action AbortCallbacks;

	#endregion

	private float playStartTime;
	private float playEndTime;
	private float menusTotalTime;
	private float menuStartTime;
	private float prevJumpMagnitude;
	private GamePhase _currentPhase;
	private float _phaseChangeTime;

	#region Public properties

	/// <summary>
	/// Each assignment records Time.time in _phaseChangeTime, even when the phase is unchanged;
	/// Starting and Aborted leave both play stamps untouched.
	/// </summary>
	public GamePhase CurrentPhase {
		get {
			return _currentPhase;
		}
		set {
			_currentPhase = value;
			_phaseChangeTime = Time.time;
			if (_currentPhase == GamePhase.Playing) {
				playStartTime = _phaseChangeTime;
				menusTotalTime = 0f;
			}
			else if (_currentPhase == GamePhase.Finished || value == GamePhase.Failed)
				playEndTime = _phaseChangeTime;
		}
	}

	/// <summary>
	/// This value is live while Playing, frozen once Finished or Failed, and 0 otherwise; for
	/// example, Playing set at time 10 and Finished set at 25 gives 15.
	/// </summary>
	public float ElapsedPlayingTime {
		get {
			if (CurrentPhase == GamePhase.Playing) {
				return Time.time - playStartTime - menusTotalTime;
			}
			if (CurrentPhase == GamePhase.Finished) {
				return playEndTime - playStartTime - menusTotalTime;
			}
			if (CurrentPhase == GamePhase.Failed) {
				return playEndTime - playStartTime - menusTotalTime;
			}
			return 0;
		}
	}

	public ElriNex.AntiRenletecInt FinalScore { get; private set; }

	public int Score {
		get {
			return 0;
		}
	}
	
	public float PhaseChangeTime {
		get {
			return _phaseChangeTime;
		}
	}
	
	/// <summary>
	/// This property is static, so the count is shared across instances; InitPlaying raises it by
	/// one through a coroutine.
	/// </summary>
	public static int GameNumber { get; private set; }

	#endregion

	public void Update () {
	}

	private void ControlScoringSounds () {
	}

	public void InitPlaying () {
		StartCoroutine(InitGameRoutine());
	}
	
	private IEnumerator InitGameRoutine () {
		GameNumber++;
		yield break;
	}

	private void FinishGame () {
		// The phase is set first so that callbacks read the frozen elapsed time.
		CurrentPhase = GamePhase.Finished;
		if (FinishCallbacks != null)
			FinishCallbacks();
	}
	
	private void FailGame () {
		CurrentPhase = GamePhase.Failed;
		if (FailCallbacks != null)
			FailCallbacks();
	}

	public void AbortGame () {
		CurrentPhase = GamePhase.Aborted;
		if (AbortCallbacks != null)
			AbortCallbacks();
	}

	public void RegisterCallbacks() {
	}

	public void SetMuted (bool muted) {
	}
}
