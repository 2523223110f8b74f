/*
 * Holds two types. WebScoresFilter gathers optional constraints on web scores: a null list or null
 * bound means no constraint, the Add methods create lists on first use, Matches tests one score
 * against every set constraint, and ToString describes the filter. WindowController slides a
 * window between inactive and active positions with iTween, optionally scaled from screen
 * fractions. It tracks whether it is activating or deactivating, turns the object off after a
 * deactivating move, and notifies MoveCompleteHandlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ElriNex;
using UnityEngine;

namespace ElriNex
{
	/// <summary>
	/// Matches does not read topScores, orderby, ordering or limit; within this class only ToString
	/// uses them.
	/// </summary>
	public class WebScoresFilter
	{
		public bool topScores;
		public List<string>	playerIds;
		public List<string> scoreTypes;
		public List<string> scoreTypesLike;
		public List<string> excludedPlayerIds;
		public DateTime? minPTime;
		public DateTime? maxPTime;
		public float? minScore;
		public float? maxScore;
		public OrderbyField orderby;
		public Ordering ordering = Ordering.Descending;
		public int limit;
		public bool? serverSyncDone;

		public enum Ordering
		{
			Ascending = 1,
			Descending = 2
		}

		public enum OrderbyField
		{
			None,
			Score,
			PerformTime
		}

		public WebScoresFilter()
		{
		}

		/// <summary>
		/// Stores the given reference, so passing null drops the constraint, and later
		/// AddScoreTypeConstraint calls add to the caller's list.
		/// </summary>
		public void SetScoreTypes(List<string> scoreTypes)
		{
			this.scoreTypes = scoreTypes;
		}

		public void SetPlayerIds(List<string> playerIds)
		{
			this.playerIds = playerIds;
		}

		public void AddScoreTypeLikeConstraint(string likeString)
		{
			if (scoreTypesLike == null)
			{
				scoreTypesLike = new List<string>();
			}
			scoreTypesLike.Add(likeString);
		}
		
		public void AddScoreTypeConstraint(string scoreType)
		{
			if (scoreTypes == null)
			{
				scoreTypes = new List<string>();
			}
			scoreTypes.Add(scoreType);
		}
		
		public void AddPlayerIdConstraint(string playerId)
		{
			if (playerIds == null)
			{
				playerIds = new List<string>();
			}
			playerIds.Add(playerId);
		}
		
		public void AddExcludedPlayerIdConstraint(string playerId)
		{
			if (excludedPlayerIds == null)
			{
				excludedPlayerIds = new List<string>();
			}
			excludedPlayerIds.Add(playerId);
		}
		
		/// <summary>
		/// A score passes only if every set constraint passes. A score with no performTime passes
		/// both time bounds. For example, minScore 100 with maxScore 200 keeps 150 and rejects 250.
		/// </summary>
		public bool Matches(WebScore s)
		{
			if (playerIds != null && !playerIds.Contains(s.playerId))
			{
				return false;
			}
			if (scoreTypes != null && !scoreTypes.Contains(s.scoreType))
			{
				return false;
			}
			// At least one pattern, checked against the score type with Strings.SqlLike, must
			// match. A non-null but empty list here, or in playerIds or scoreTypes, rejects every
			// score.
			if (scoreTypesLike != null && !scoreTypesLike.Exists((x) => Strings.SqlLike(x, s.scoreType)))
			{
				return false;
			}
			if (excludedPlayerIds != null && excludedPlayerIds.Contains(s.playerId))
			{
				return false;
			}
			if (minPTime != null && s.performTime != null && s.performTime < minPTime)
			{
				return false;
			}
			if (maxPTime != null && s.performTime != null && s.performTime > maxPTime)
			{
				return false;
			}
			if (minScore != null && s.score < minScore)
			{
				return false;
			}
			if (maxScore != null && s.score > maxScore)
			{
				return false;
			}
			// When set, true keeps only scores with a serverSyncTime and false keeps only those
			// without one.
			if (serverSyncDone != null && serverSyncDone != (s.serverSyncTime != null))
			{
				return false;
			}
			return true;
		}

		public override string ToString()
		{
			// Lists only the set constraints, each list joined with "|". Ordering appears only
			// alongside a non-None orderby, for example "[WebScoresFilter FOR ALL SCORES
			// scoreTypes:a|b limit:10]".
			return "[WebScoresFilter" +
			(topScores ? " FOR TOP SCORES" : " FOR ALL SCORES") +
			(playerIds != null ? " playerIds:" + Strings.Join("|", playerIds) : string.Empty) + 
			(scoreTypes != null ? " scoreTypes:" + Strings.Join("|", scoreTypes) : string.Empty) + 
			(scoreTypesLike != null ? " scoreTypesLike:" + Strings.Join("|", scoreTypesLike) : string.Empty) + 
			(excludedPlayerIds != null ? " excludedPlayerIds:" + Strings.Join("|", excludedPlayerIds) : string.Empty) + 
			(minPTime != null ? " minPTime:" + minPTime : string.Empty) + 
			(maxPTime != null ? " maxPTime:" + maxPTime : string.Empty) + 
			(minScore != null ? " minScore:" + minScore : string.Empty) + 
			(maxScore != null ? " maxScore:" + maxScore : string.Empty) + 
			(orderby != OrderbyField.None ? " orderBy: " + orderby : string.Empty) +  
			(orderby != OrderbyField.None ? " " + ordering : string.Empty) +  
			(limit != 0 ? " limit:" + limit : string.Empty) + 
			"]";
		}
	}

	/// <summary>
	/// Each move runs in a coroutine that compares latestMoveTarget with its own target. A newer
	/// move therefore makes an older routine quit before it starts its tween.
	/// </summary>
	public class WindowController : MonoBehaviour
	{
		public delegate void WindowEventHandler(WindowController window);
		
		public GameObject moveWindow;
		/// <summary>
		/// With normalizedPositions, x and y are multiplied by the screen width and height and z is
		/// kept. For example, (0.5, 1, 0) on a 1920×1080 screen becomes (960, 1080, 0).
		/// </summary>
		public Vector3 inactivatedTargetPosition;
		public Vector3 activatedTargetPosition;
		public bool normalizedPositions;
		public float moveAnimationTime = 0.5f;
		/// <summary>
		/// Called with this window after each move finishes, whether activating or deactivating.
		/// </summary>
		public WindowEventHandler MoveCompleteHandlers;

		[HideInInspector]
		public Vector3 latestMoveTarget;
		[HideInInspector]
		public WindowOperation currentOperation;
		private Coroutine moveRoutine;
		
		public enum WindowOperation
		{
			none,
			activating,
			deactivating
		}

		public GameObject MoveObject
		{
			get
			{
				return moveWindow == null ? gameObject : moveWindow;
			}
		}
	
		public Vector3 InactivatedTargetPosition
		{
			get
			{ 
				if (normalizedPositions)
				{
					return new Vector3(inactivatedTargetPosition.x * Screen.width, inactivatedTargetPosition.y * Screen.height, inactivatedTargetPosition.z);
				}
				return inactivatedTargetPosition;
			}
		}
	
		public Vector3 ActivatedTargetPosition
		{
			get
			{ 
				if (normalizedPositions)
				{
					return new Vector3(activatedTargetPosition.x * Screen.width, activatedTargetPosition.y * Screen.height, activatedTargetPosition.z);
				}
				return activatedTargetPosition;
			}
		}	
		
		/// <summary>
		/// Activates the object first, because a coroutine cannot start on an inactive object. It
		/// then snaps to the start point at once, so the window does not sit at its old spot during
		/// the routine's two-frame wait.
		/// </summary>
		public void MoveWindow(Vector3 fromPoint, Vector3 toPoint, bool windowRemainsActive, float animationTime, bool localCoordinates = true, Hashtable iTweenParams = null)
		{
			if (!gameObject.activeInHierarchy)
			{
				gameObject.SetActive(true);
			}
			var from = fromPoint;
			var to = toPoint;
			if (normalizedPositions)
			{
				from = new Vector3(fromPoint.x * Screen.width, fromPoint.y * Screen.height, fromPoint.z);
				to = new Vector3(toPoint.x * Screen.width, toPoint.y * Screen.height, toPoint.z);
			}
			if (localCoordinates)
			{
				MoveObject.transform.localPosition = from;
			}
			else
			{
				MoveObject.transform.position = from;
			}
			latestMoveTarget = to;
			moveRoutine = StartCoroutine(MoveWindowRoutine(from, to, windowRemainsActive, animationTime, localCoordinates, iTweenParams));
		}
		
		private IEnumerator MoveWindowRoutine(Vector3 fromPoint, Vector3 toPoint, bool windowRemainsActive, float animationTime, bool localCoordinates = true, Hashtable iTweenParams = null)
		{
			// Stops tweens on this object and waits two frames. If another move has set a
			// different latestMoveTarget meanwhile, this routine exits and leaves the window to
			// that move.
			iTween.Stop(gameObject);
			currentOperation = windowRemainsActive ? WindowOperation.activating : WindowOperation.deactivating;
			yield return true;
			yield return true; // wait for iTween.Stop to take effect.
			if (latestMoveTarget != toPoint)
			{
				yield break;
			}
			var moveObject = moveWindow == null ? gameObject : moveWindow;
			if (localCoordinates)
			{
				moveObject.transform.localPosition = fromPoint;
			}
			else
			{
				moveObject.transform.position = fromPoint;
			}
			
			// The caller's iTweenParams are copied over these defaults, so they can override any
			// of them.
			var finalMoveParams = new Hashtable();
			
			finalMoveParams.Add("name", "MoveWindow_" + name);
			finalMoveParams.Add("position", toPoint);
			finalMoveParams.Add("time", animationTime);
			finalMoveParams.Add("islocal", localCoordinates);
			finalMoveParams.Add("ignoretimescale", true);
			if (iTweenParams != null)
			{
				foreach (string key in iTweenParams.Keys)
				{
					finalMoveParams[key] = iTweenParams[key];
				}
			}
			
			iTween.MoveTo(moveObject, finalMoveParams);
			
			// Completion is judged by animationTime on unscaled real time, matching
			// ignoretimescale, so windows finish while the game is paused.
			var moveStartTime = Time.realtimeSinceStartup;
			while (Time.realtimeSinceStartup - moveStartTime < animationTime)
			{
				yield return true;
			}
			OnMoveWindowComplete();
		}
		
		private void OnMoveWindowComplete()
		{
			// Only a deactivating move hides the object. Either way, the window then reports none
			// and runs its handlers.
			if (currentOperation == WindowOperation.deactivating)
			{
				gameObject.SetActive(false);
			}
			else 
			{
			}
			currentOperation = WindowOperation.none;
				
			if (MoveCompleteHandlers != null)
			{
				MoveCompleteHandlers(this);
			}
		}
		
		/// <summary>
		/// Runs unless the window is already active and activating. It snaps to the inactive
		/// position and slides in from there, so an interrupted deactivation restarts from that
		/// position.
		/// </summary>
		public virtual void ActivateWindow()
		{
			if (!gameObject.activeInHierarchy || currentOperation != WindowOperation.activating)
			{
				gameObject.SetActive(true);
				currentOperation = WindowOperation.activating;
				MoveObject.transform.localPosition = InactivatedTargetPosition;
				latestMoveTarget = ActivatedTargetPosition;
				moveRoutine = StartCoroutine(MoveWindowRoutine(InactivatedTargetPosition, ActivatedTargetPosition, true, moveAnimationTime));
			}
		}
		
		/// <summary>
		/// Slides out from wherever the window is now, stopping the previous routine first. For
		/// example, a half-finished activation reverses from its midpoint.
		/// </summary>
		public virtual void DeactivateWindow()
		{
			if (gameObject.activeInHierarchy && currentOperation != WindowOperation.deactivating)
			{
				var moveObject = moveWindow == null ? transform : moveWindow.transform;
				var position = moveObject.localPosition;
				if (moveRoutine != null)
				{
					StopCoroutine(moveRoutine);
				}
				currentOperation = WindowOperation.deactivating;
				latestMoveTarget = InactivatedTargetPosition;
				moveRoutine = StartCoroutine(MoveWindowRoutine(position, InactivatedTargetPosition, false, moveAnimationTime));
			}
		}
		
		/// <summary>
		/// Places the window immediately, with no tween and no change to currentOperation.
		/// </summary>
		public void SetPosition(Vector3 position, bool localCoordinates = true)
		{
			var moveObject = moveWindow == null ? gameObject : moveWindow;
			if (localCoordinates)
			{
				moveObject.transform.localPosition = position;
			}
			else
			{
				moveObject.transform.position = position;
			}
		}
	}
}
