/*
 * Captures the main camera into render textures, either a set of battle buffers or one share
 * buffer, and can turn the share buffer into a watermarked PNG handed to an Android share helper.
 * Callers request a capture through CaptureScreenshot or CaptureBattleScreenshot.
 * DoCaptureScreenshot waits for any capture in progress, then sets flags and enables the component
 * so LateUpdate hides the touch controls and HUD and starts CaptureScreenshotRoutine. One
 * LateUpdate later the flags are cleared, the component disables itself and screenshotInProgress
 * is released. ShareScreenshotRoutine skips that flag path and runs the capture routine directly,
 * and AllocateTextures must run before battle captures.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;
using System.Collections.Generic;

public class Share : ElriNex.Singleton<Share> {

	public Texture2D watermark;
	public string screenshotCapturedCallback = string.Empty;
	
	public bool takeScreenshot;
	/// <summary>
	/// Turned off in Awake for development builds, which then get PNGs without the watermark.
	/// </summary>
	bool makeWatermark = true;
	public bool resumeGame;
	public bool battleScreenshot;

	public float battleScreenshotTime = -1;

	/// <summary>
	/// Number of battle captures so far; CaptureScreenshotRoutine uses it as a 1-based index into
	/// battleScreenshots and clamps it to the list size.
	/// </summary>
	public int battleScreenshotsCount = 0;
	public List<RenderTexture> battleScreenshots = new List<RenderTexture>();
	/// <summary>
	/// The buffer written by the latest battle capture; cleared when that buffer is destroyed.
	/// </summary>
	public RenderTexture activeBattleTexture;

	private RenderTexture screenshotTexture;
	private Texture2D fullscreenTexture;
	/// <summary>
	/// Cache for GetScaledTexture, keyed by source texture; the values are owned here and destroyed
	/// in ClearBattleScreenshots.
	/// </summary>
	private Dictionary<Texture2D, Texture2D> scaledScreenshots = new Dictionary<Texture2D, Texture2D>();
	
	private bool screenshotStored;

	/// <summary>
	/// Set by DoCaptureScreenshot and released by LateUpdate one frame after the capture starts, so
	/// requests run one at a time.
	/// </summary>
	bool screenshotInProgress = false;

	int textureWidth;
	int textureHeight;

	void Awake() {	
		if (watermark == null) {
			Debug.LogError("Watermark not set.");
		}
				
		textureWidth = Screen.width;
		textureHeight = Screen.height;
		
		battleScreenshotsCount = 0;
		screenshotStored = false;

		if (ElriNex.Singleton<GameManager>.Instance.IsDevelopmentVersion()) {
			makeWatermark = false;
		}
	}

	public void AllocateTextures() {

	    // Frees any previous buffers first, so calling this again replaces the set instead of
	    // adding to it.
	    ClearBattleScreenshots();

		int numberOfBuffers = 4;

		if (ElriNex.Singleton<GameManager>.Instance.settingsBattleScreenshotMode == GameManager.BattleScreenshotMode.Off) {
			numberOfBuffers = 1;
		}

		// This check comes after the Off case, so on a screen wider than 2000 pixels the count is
		// 3 whatever the setting; e.g. Off at 2560 wide gives 3+1 = 4 buffers.
		if (Screen.width > 2000) {
			numberOfBuffers = 3;
		}

		// With the extra buffer the default gives 5 buffers and Off gives 2.
		numberOfBuffers += 1; // always allocate one extra

		for (int i = 0; i < numberOfBuffers; ++i) {
			RenderTexture battleTexture = createRenderTexture();
			battleTexture.name = "battle-screenshot-" + (i+1);
			battleScreenshots.Add(battleTexture);
		}
	}

	RenderTexture createRenderTexture() {
		
		RenderTexture battleTexture = new RenderTexture(Screen.width, Screen.height, 24);
		
		return battleTexture;
	}

    /// <summary>
    /// Reports the number of allocated buffers, not how many have been captured.
    /// </summary>
    public int GetTargetBattleScreenshotCount() {
	    return battleScreenshots.Count;
	}

	public void ShareScreenshot() {
		StartCoroutine(ShareScreenshotRoutine());		
	}

	public IEnumerator ShareScreenshotRoutine() {

		// capture screenshot
		// save it
		// and finally send it to application

		string filename = "fenvizo.png";
		string fullfilename = Application.persistentDataPath + "/" + filename;
		
	    // The battle-finished menu, when shown, is told before and after the capture.
	    if (Dir.mm.IsMenuEnabled(Dir.mm.battleFinishedMenu)) {
	       BattleFinishedMenuController menu = (BattleFinishedMenuController) Dir.mm.battleFinishedMenu;
           menu.OnScreenshot();
        }

		// Forces the capture into the single share buffer rather than a battle buffer.
		battleScreenshot = false;
		// Yielding the routine itself waits until the camera has rendered into screenshotTexture.
		yield return StartCoroutine(CaptureScreenshotRoutine());
		
		if (Dir.mm.IsMenuEnabled(Dir.mm.battleFinishedMenu)) {
	       BattleFinishedMenuController menu = (BattleFinishedMenuController) Dir.mm.battleFinishedMenu;
           menu.OnScreenshotDone();
        }

		Texture2D tex = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);

		// ReadPixels copies from the active render texture, so the share buffer is made active for
		// the read and the previous target restored afterwards.
		RenderTexture oldActive = RenderTexture.active;
		RenderTexture.active = screenshotTexture;
		tex.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
		tex.Apply();
		RenderTexture.active = oldActive;

		
		int logoWidth = watermark.width;
		int logoHeight = watermark.height;

		// The watermark is resized to 163 by 114.5 pixels times the font multiplier, truncated;
		// e.g. a multiplier of 2 gives 326 by 229, and 1 gives 163 by 114.
		int scaledLogoWidth = (int) (ElriNex.Singleton<GameManager>.Instance.LargeFontMultiplier * 326f/2f);
		int scaledLogoHeight = (int) (ElriNex.Singleton<GameManager>.Instance.LargeFontMultiplier * 229f/2f);
		
		Texture2D scaledWatermark = watermark;
		if (scaledLogoWidth != logoWidth || scaledLogoHeight != logoHeight) {
			scaledWatermark = ScaleTexture(watermark, scaledLogoWidth, scaledLogoHeight);
		}

		// Only the pixel array is kept, so a resized copy can be destroyed at once while the
		// original watermark asset is left alone.
		Color[] watermarkPixels = scaledWatermark.GetPixels(0, 0, scaledLogoWidth, scaledLogoHeight);
		if (scaledWatermark != watermark) {
			Destroy(scaledWatermark);
		}
		
		// Texture coordinates start at the bottom-left, so the logo sits 15 pixels in from the
		// lower-left corner.
		int watermarkX = 15;
		int watermarkY = 15;
		
		if (makeWatermark) {
	
			Color[] watermarkBackgroundPixels = tex.GetPixels(watermarkX, watermarkY, scaledLogoWidth, scaledLogoHeight);
			
			// Each background pixel moves toward the logo pixel by the logo's alpha: 0 keeps the
			// screenshot, 1 replaces it, 0.5 mixes them evenly.
			for (int i = 0; i < watermarkBackgroundPixels.Length; ++i) {
				float alpha = watermarkPixels[i].a;
				watermarkBackgroundPixels[i] = Color.Lerp(watermarkBackgroundPixels[i], watermarkPixels[i], alpha);
			}
			
			tex.SetPixels(watermarkX, watermarkY, scaledLogoWidth, scaledLogoHeight, watermarkBackgroundPixels);
		}
		

		byte[] bytes = tex.EncodeToPNG();
		Destroy(tex);
		
		// The PNG goes to a fixed name in the persistent data folder, so each share overwrites the
		// last file.
		File.WriteAllBytes(fullfilename, bytes);
		string shareTitle = "Share to";
		string subject = "Fenvizo battle screenshot";
		string bodytext = string.Empty;
		
		// Calls through the Android Java bridge with the current activity; this path works only on
		// Android.
		using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
			AndroidJavaObject currentActivity = jc.GetStatic<AndroidJavaObject>("currentActivity");
			using (AndroidJavaObject share = new AndroidJavaObject("com.selsaren.share.Share", new object[1] { currentActivity })) {
				share.Call("LaunchShare", shareTitle, subject, fullfilename, bodytext);
			}
		}
	}

	public bool BattleScreenshotsLeft() {
		// Two buffers are left out of the count: with 5 buffers this is true for counts 0 to 2, so
		// three battle captures fit; with 2 buffers it is always false.
		if (battleScreenshotsCount < (battleScreenshots.Count - 2)) {
			return true;
		}
		return false;
	}

	public void ClearBattleScreenshots() {
	
		while (battleScreenshots.Count > 0){
			RenderTexture rt = battleScreenshots[0];
			// Drops the reference before destroying so activeBattleTexture never points at a
			// destroyed buffer.
			if (activeBattleTexture == rt) {
				activeBattleTexture = null;
			}
			battleScreenshots.Remove(rt);
			DestroyObject(rt);
		}
		
		if (screenshotTexture != null) {
		    DestroyObject(screenshotTexture);
		    screenshotTexture = null;
		}
		
		if (fullscreenTexture != null) {
		    DestroyObject(fullscreenTexture);
		    fullscreenTexture = null;
		}
		
		battleScreenshotsCount = 0;
		screenshotStored = false;
		
		while (scaledScreenshots.Count > 0) {
		 // Removing an entry invalidates the enumerator, so each pass removes one entry, breaks,
		 // and the outer loop starts a new enumeration.
		 foreach (var kvp in scaledScreenshots) {
		  Texture2D texture = kvp.Value;
		  scaledScreenshots.Remove(kvp.Key);
		  DestroyObject(texture);
		  break;
		 }
		}
	}

	IEnumerator CaptureScreenshotRoutine() {

		// Waiting for end of frame lets the frame's own rendering finish first.
		yield return new WaitForEndOfFrame();
	
		float timeBefore = Time.realtimeSinceStartup;

		RenderTexture texture = null;

		if (battleScreenshot) {
			// Each battle capture takes the next buffer; once all are used the count is clamped,
			// so later captures keep overwriting the last buffer, e.g. with 5 buffers the sixth
			// capture still writes index 4.
			battleScreenshotsCount++;
			if (battleScreenshotsCount > battleScreenshots.Count) {
				battleScreenshotsCount = battleScreenshots.Count;
			}
			texture = battleScreenshots[battleScreenshotsCount-1];
			activeBattleTexture = texture;
		}
		else {

			// The share buffer is created lazily at the current screen size and reused for later
			// shares.
			if (screenshotTexture == null) {
				screenshotTexture = new RenderTexture(Screen.width, Screen.height, 24);
				screenshotTexture.filterMode = FilterMode.Trilinear;
				screenshotTexture.name = "share-screenshot";
			}

			texture = screenshotTexture;

		    screenshotStored = true;
		}

		if (!texture.IsCreated()) {
			texture.Create ();
 		}

		Camera cam = Camera.main;
		
		// The main camera renders once into the chosen buffer and is then pointed back at the
		// screen.
		cam.targetTexture = texture;
	    cam.Render();
		cam.targetTexture = null;
		
		// Restores the UI hidden by LateUpdate unless a menu is open.
		if (!Dir.mm.IsAnyMenuActive()) {
			Dir.ic.TouchControlsVisible = true;
			Dir.bhud.gameObject.SetActive(true);
		}
		
		float timeAfter = Time.realtimeSinceStartup;
		float totalTime = timeAfter - timeBefore;

		// for each battle, check max screenshot time
		// if threshold exceeded, change to off
		// but only if this one exceeded treshold as well (ignore first frames with high fps)
		if (battleScreenshot && Dir.gm.autoBattleScreenshots &&
		    Dir.gm.settingsBattleScreenshotMode == GameManager.BattleScreenshotMode.Auto &&
		    totalTime > Dir.gm.autoBattleScreenshotTimeLimit) {
		    
		    Dir.gm.autoBattleScreenshots = false;
		}
	}
	
	void LateUpdate() {
		// resumeGame makes the following LateUpdate finish this request.
		if (takeScreenshot) {
			Dir.ic.TouchControlsVisible = false;
			Dir.bhud.gameObject.SetActive(false);
			StartCoroutine(CaptureScreenshotRoutine());

			takeScreenshot = false;
			resumeGame = true;
		} 
		else {
			if (resumeGame) {
				resumeGame = false;
				// Disabling the component stops LateUpdate until the next request re-enables it.
				enabled = false;

				battleScreenshot = false;

				// Known callback names are only cleared here; any other non-null name, including
				// an empty string, is logged as unsupported.
				if (screenshotCapturedCallback == null) {
					//Only show GUI if there's no callback. Callbacks might be called when GUI shouldn't be shown yet.
					Dir.ic.TouchControlsVisible = true;
				}
				else if (screenshotCapturedCallback.Equals("ShowInGameMenuScreenshotDone")) {
					screenshotCapturedCallback = null;
				}
				else if (screenshotCapturedCallback.Equals("OnTeamLostScreenshotCaptured")) {
					screenshotCapturedCallback = null;
				}
				else if (screenshotCapturedCallback.Equals("BattleFinishedScreenshotDone")) {
					screenshotCapturedCallback = null;
				}
				else {
					Debug.LogError("unsupported callback: " + screenshotCapturedCallback);
				}
					
				// Releases the lock that DoCaptureScreenshot waits on.
				screenshotInProgress = false;
			}	
		}
	}

	public void CaptureBattleFinishedScreenshot(string callback = null) {
		CaptureBattleScreenshot(callback);
	}

	public void CaptureBattleScreenshot(string callback = null) {
		// Records when the battle capture was requested, in game time.
		battleScreenshotTime = Time.time;
		StartCoroutine(DoCaptureScreenshot(callback, true));
	}

	public void CaptureScreenshot(string callback = null) {
		StartCoroutine(DoCaptureScreenshot(callback, false));
	}

	IEnumerator DoCaptureScreenshot(string callback = null, bool battle = false) {
		
		// Wait if another screenshot is taking place already.
		// Don't wait indefinitely, loop will exit after max waiting time
		float maxWaitTime = 5.0f;
		float startTime = Time.realtimeSinceStartup;
		// Polls once per frame; after 5 seconds of real time it proceeds even if the earlier
		// capture never finished.
		while (screenshotInProgress) {

			yield return true;
			
			if (Time.realtimeSinceStartup - startTime > maxWaitTime) {
				Debug.LogError("Capture screenshot exceeds max waiting time, continuing anyway.");
				break;
			}
		}
		
		screenshotInProgress = true;
		battleScreenshot = battle;

		screenshotCapturedCallback = callback;
		// Enabling the component lets LateUpdate pick up takeScreenshot.
		enabled = true;
		takeScreenshot = true;
		resumeGame = false;
	}

	/// <summary>
	/// True only between the request and the LateUpdate that starts the capture, not for the whole
	/// capture.
	/// </summary>
	public bool IsTakingScreenshot() {
		return takeScreenshot;
	}
	
	public Texture2D GetScaledTexture(Texture2D screenshotTexture, int imageWidth, int imageHeight) {

		// A cached copy is returned whatever size is asked for, so the first requested size wins
		// for each source texture.
		if (scaledScreenshots.ContainsKey(screenshotTexture)) {
			Texture2D resultTexture = scaledScreenshots[screenshotTexture];
			return resultTexture;
		}

		Texture2D scaledTexture = ScaleTexture(screenshotTexture, imageWidth, imageHeight);

		scaledScreenshots.Add(screenshotTexture, scaledTexture);

		return scaledTexture;
	}

	private Texture2D ScaleTexture(Texture2D source, int targetWidth, int targetHeight, Texture2D result = null) {
		
		// A zero size returns the source itself, which callers must not destroy as if it were a
		// copy.
		if (targetWidth == 0 || targetHeight == 0) {
			Debug.LogError("invalid scale size");
			return source;
		}
		
		if (result == null) {
			result = new Texture2D(targetWidth, targetHeight, source.format, true);
			result.name = "scaled-sharetexture";
		}
		
		// Mip level 0 of the new texture gives an array of exactly targetWidth times targetHeight
		// pixels to fill.
		Color[] pixels = result.GetPixels(0);
		
		// Simplifies to 1/targetWidth: the source sizes cancel out, so sampling is in normalised
		// UV space.
		float incX = (1.0f / source.width) * ((float)source.width / targetWidth);
		float incY = (1.0f / source.height) * ((float)source.height / targetHeight);
		
		// Pixel index px maps to row px / targetWidth and column px % targetWidth; e.g. width 163
		// and px 200 give column 37, row 1, sampled at u = 37/163.
		for (int px = 0; px < pixels.Length; px++) {
			pixels[px] = source.GetPixelBilinear(incX * ((float)px % targetWidth),
			                                     incY * Mathf.Floor(px / targetWidth));
		}
		
		result.SetPixels(pixels, 0);
		result.Apply();
		
		return result;
	}

	/// <summary>
	/// Uses the same Java share helper as ShareScreenshotRoutine to open a page given its name and
	/// id.
	/// </summary>
	public void LaunchFacebook(string pageName, string pageId) {
		using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
			AndroidJavaObject currentActivity = jc.GetStatic<AndroidJavaObject>("currentActivity");
			using (AndroidJavaObject share = new AndroidJavaObject("com.selsaren.share.Share", new object[1] { currentActivity })) {			
				share.Call("LaunchFacebook", pageName, pageId);
			}
		}
	}
}
