/*
 * Plays a sequence of illustration slides with localized captions, then fades out and activates
 * the "GameStart" scene. Start shows the first slide. Each iTween fade-in ends in FadeInCompleted,
 * which schedules the next fade-out, or the launch on the last slide. Each fade-out ends in
 * FadeOutCompleted, which advances the slide and fades in again. The ChangeSubtitles coroutine
 * runs alongside and moves the caption on timers, on taps that Update flags through
 * changeSubtitle, or when FadeInSlide raises subtitleSlideChangeSync. LaunchGame clears
 * slideChangesAllowed, so any fade-out or launch still scheduled does nothing. The scene load
 * starts at low priority after the first slide fades in and is held until LoadGame releases it.
 */
using UnityEngine;
using System.Collections;
using ElriNex;
using System.Collections.Generic;
using MiniJSON;

public class DemoController : MonoBehaviour 
{
    TouchScreenGestureReader gestureReader;
    /// <summary>
    /// Set by TapHandler from the gesture reader's callback, then read and cleared by the next
    /// Update.
    /// </summary>
    GestureInfo lastTap;

    public GameObject[] illustrations;
    /// <summary>
    /// Seconds each slide stays fully visible, indexed like illustrations; a slide with no entry
    /// gets 0 and moves on as soon as its fade-in ends.
    /// </summary>
    public float[] illustrationDisplayDurations;
    public float tapToSkipDuration = 2.5f;
    public float demoText1Duration = 3.5f;
    public GUITextController captionController;
    public Translation translation;

    public GUISkin menuSkin;
    public Color subtitleTextColor;
    public Color subtitleShadowColor;
    public Texture2D fadeTexture;

    GameObject currentSlide;
    /// <summary>
    /// Starts at -1 so the first NextSlide call in Start selects index 0.
    /// </summary>
    private int illustrationNumber = -1;
    /// <summary>
    /// Cleared once by LaunchGame; after that FadeOutSlide, NextSlide and any further LaunchGame
    /// call return at once.
    /// </summary>
    private bool slideChangesAllowed = true;
    private string subtitle = string.Empty;
    private bool subtitleChangeAllowed = true;
    /// <summary>
    /// Last alpha passed to FadeSlide; OnGUI multiplies the caption alpha by it so the caption
    /// fades with the slide.
    /// </summary>
    private float fadeValue = 1f;
    /// <summary>
    /// Stays null until the background load has begun; LoadGame then falls back to a blocking load.
    /// </summary>
    AsyncOperation async;
    private bool horizontalCenteredSubtitle = false;
    /// <summary>
    /// Raised by every FadeInSlide and polled by ChangeSubtitles, which resets it before each wait
    /// so it reacts only to the next slide.
    /// </summary>
    private bool subtitleSlideChangeSync = false;
	/// <summary>
	/// Set by Update on a tap; ChangeSubtitles polls it to advance early and clears it before each
	/// wait.
	/// </summary>
	private bool changeSubtitle = false;
	
	private bool deviceNotSupported = false;
    /// <summary>
    /// Screens shorter than this many pixels get the unsupported-device screen instead of the demo.
    /// </summary>
    private int minScreenHeight = 380;

    private float largeMultiplier = 1f;

    #region Unity Methods

    void Start()
    {
        // Check that translation object is referred.
        if (translation == null)
        {
            Debug.LogError("Translation not set");
        }

		// Check that device meets minimum resolution requirements.
        if (Screen.height < minScreenHeight)
        {
			deviceNotSupported = true;
			Debug.LogError("Device not supported. Resolution: " + Screen.width + "x" + Screen.height);
        }
		else
		{
	        // Init gesture reader.
	        gestureReader = gameObject.GetComponent<TouchScreenGestureReader>();
	        if (gestureReader != null)
	            gestureReader.RegisterTapHandler(TapHandler);
	
	        //Update GUI based on the screen resolution.
			largeMultiplier = GameManager.FontSizeMultiplier(Screen.dpi, Screen.height);
		
	        // Add fade texture for fade-in, fade-out effects.
	        var tempTextureHolder = iTween.CameraFadeAdd(fadeTexture, -90000);
	        // The overlay added by iTween.CameraFadeAdd is made opaque black.
	        var color = new Color(0f, 0f, 0f, 1f);
	        tempTextureHolder.GetComponent<GUITexture>().color = color;
	        fadeTexture.name = "Demo-fade-texture";
	
	        // NextSlide moves from -1 to slide 0, and its fade-in starts the slide chain.
	        NextSlide();
	        FadeInSlide();
	
			float volume = PlayerPrefs.GetFloat("DemoMusic", 1f);
	        // A stored volume of 0.05 or below counts as muted, so the menu music is not started.
	        if (volume > 0.05f)
	        {
	            MusicPlayer.Instance.StartMenuMusic();
	        }

			StartCoroutine(ChangeSubtitles());
		}
    }

	/// <summary>
	/// Caption sequence: the tap-to-skip text for up to tapToSkipDuration seconds, demoText1 for up
	/// to demoText1Duration seconds, then demoText2 to demoText4 each until the next slide fade-in,
	/// and demoText5 last. A tap flagged in changeSubtitle cuts a timed wait short.
	/// </summary>
	IEnumerator ChangeSubtitles()
	{
        ChangeSubtitle(translation.Localize("demoTextTapToSkip"));

		float subtitleStartTime = Time.time;
		changeSubtitle = false;
		while (!changeSubtitle &&
               Time.time < subtitleStartTime + tapToSkipDuration)
		{
			yield return true;
		}
		
		ChangeSubtitle(translation.Localize("demoText1"));
		subtitleStartTime = Time.time;
		changeSubtitle = false;
		while (!changeSubtitle && Time.time < subtitleStartTime + demoText1Duration)
		{
			yield return true;
		}

        ChangeSubtitle(translation.Localize("demoText2"));
		
		subtitleSlideChangeSync = false;
		changeSubtitle = false;
		
		// A tap in this phase fades the current slide out at once; CancelInvoke drops the pending
		// timed fade-out so it won't fire a second time.
		while (!subtitleSlideChangeSync)
		{
		    if (changeSubtitle)
		    {
		        changeSubtitle = false;
                CancelInvoke();
                FadeOutSlide();
		    }
			yield return true;
		}

        ChangeSubtitle(translation.Localize("demoText3"));
		
		subtitleSlideChangeSync = false;
		
		while (!subtitleSlideChangeSync)
		{
			yield return true;
		}

        ChangeSubtitle(translation.Localize("demoText4"));
		
		subtitleSlideChangeSync = false;
		
		while (!subtitleSlideChangeSync)
		{
			yield return true;
		}

        ChangeSubtitle(translation.Localize("demoText5"));
		
	}
	
	/// <summary>
	/// Ignored once LaunchFadeCompleted locks subtitles, so the "Loading..." text stays.
	/// </summary>
	private void ChangeSubtitle(string subtitle, bool horizontalCentered = false)
	{
		if (subtitleChangeAllowed)
		{
			this.subtitle = subtitle;
			horizontalCenteredSubtitle = horizontalCentered;
		}
	}

    void StartGameStartLoading()
    {
        // Avoids starting a second load.
        if (Application.isLoadingLevel) return;

        StartCoroutine(LoadGameStartInBackground());
    }
    IEnumerator LoadGameStartInBackground()
    {
        /* Background-priority loading breaks intro animation shown after next slide, */
        /* so we're starting loading after demo slides. */

        /* Background-priority loading doesn't freeze menu fade-in effect near beginning of loading. */
        /* http://forum.unity3d.com/threads/127822 */
        Application.backgroundLoadingPriority = ThreadPriority.Low;
        async = Application.LoadLevelAsync("GameStart");
        // Loading goes on, but the scene won't activate until LoadGame sets this to true.
        async.allowSceneActivation = false; // Hold loaded scene for now
        yield return async;
    }

    #endregion

    #region Slide control

    /// <summary>
    /// Example: on slide 0 with durations {4, 3} and three illustrations, the background load
    /// starts 0.1 s later and FadeOutSlide is invoked after 4 s. On the last slide (index 2)
    /// LaunchGame is invoked after 0 s, since there is no third duration.
    /// </summary>
    void FadeInCompleted()
    {
        if (illustrationNumber == 0)
        {
            Invoke("StartGameStartLoading", 0.1f);
        }
        else
        {
            // Later slides raise loading priority back to normal while the slide is steady;
            // FadeOutSlide and LaunchGame lower it again for their fades.
            Application.backgroundLoadingPriority = ThreadPriority.Normal;
        }

        float displayDuration = 0;
        if (illustrationNumber < illustrationDisplayDurations.Length)
        {
            displayDuration = illustrationDisplayDurations[illustrationNumber];
        }

        if (illustrationNumber < illustrations.Length - 1)
            Invoke("FadeOutSlide", displayDuration);
        else
            Invoke("LaunchGame", displayDuration);
    }

    #region Fade in/out
    void FadeInSlide()
    {
        // Alpha is set to 0 right away so the new slide doesn't show at full opacity before the
        // tween's first update.
        FadeSlide(0);

        Hashtable args = new Hashtable();
        // The name lets LaunchGame stop this tween with StopByName.
        args.Add("name", "slidefade");
        args.Add("onupdate", "FadeSlide");
        args.Add("from", 0f);
        args.Add("to", 1f);
        args.Add("time", 0.3f);
        args.Add("oncomplete", "FadeInCompleted");
        iTween.ValueTo(gameObject, args);

        // Lets ChangeSubtitles move on to the caption tied to this slide.
        subtitleSlideChangeSync = true;
    }

    void FadeOutSlide()
    {
        if (!slideChangesAllowed) return;

        Application.backgroundLoadingPriority = ThreadPriority.Low;

        Hashtable args = new Hashtable();
        args.Add("name", "slidefade");
        args.Add("onupdate", "FadeSlide");
        args.Add("from", 1f);
        args.Add("to", 0f);
        args.Add("time", 0.3f);
        args.Add("oncomplete", "FadeOutCompleted");
        iTween.ValueTo(gameObject, args);
    }

    void FadeOutCompleted()
    {
        NextSlide();
        FadeInSlide();
    }

    void NextSlide()
    {
        if (!slideChangesAllowed) return;

        illustrationNumber++;
        // Past the last illustration the index still goes up, but currentSlide stays as it was.
        if (illustrationNumber < 0 || illustrationNumber >= illustrations.Length)
        {
            Debug.LogError("Invalid illustration number: " + illustrationNumber);
            return;
        }

        RemoveCurrentSlide();

        currentSlide = illustrations[illustrationNumber];
        currentSlide.SetActive(true);
    }

    void RemoveCurrentSlide()
    {
        if (currentSlide != null)
        {
            currentSlide.SetActive(false);
        }
    }

	/// <summary>
	/// Destroys every illustration object, so the slides can't be shown again after this.
	/// </summary>
	void FreeTextures()
	{
		foreach (GameObject go in illustrations)
		{
			if (go != null)
			{
				Destroy(go);
			}
		}
	}
    #endregion
    #endregion
	
    #region Update

    void Update () 
    {
        // On an unsupported device only Escape is handled, and it quits the app; OnGUI shows the
        // explanation.
        if (deviceNotSupported)
		{
			if (Input.GetKeyDown(KeyCode.Escape))
			{
		        Application.Quit();
				return; // deviceNotSupported => no demo pre-slides
			}
			return;
		}

        // Launch game immediately when Back key was pressed.
        if (Input.GetKeyDown(KeyCode.Escape))
		{
			Invoke("LaunchGame", 0f);

			return;
		}

        // Tap detection:
        if (lastTap != null || Input.GetMouseButtonUp(0) || Input.GetKeyDown(KeyCode.Space))
        {
            // A multi-tap always skips straight to the game. Time.time counts from app start, so
            // the windows below are measured from then, not from this scene.
            if (lastTap != null && lastTap.lastTouch.tapCount > 1)
            {
                lastTap = null;
                Invoke("LaunchGame", 0f);
            }
            else
            {
                lastTap = null;

                // Skip single tap detections for first seconds (early tap double event starts intro on Windows Phone 8.1).
                if (Time.time > tapToSkipDuration)
                {
                    if (illustrationNumber < illustrations.Length - 1)
                    {
                        if (Time.time < demoText1Duration + tapToSkipDuration &&
                            illustrationNumber == 0)
                        {
                            changeSubtitle = true;
                        }

                        else
                        {
                            // Drops the timed FadeOutSlide or LaunchGame invoke so the slide isn't
                            // advanced twice.
                            CancelInvoke();
                            FadeOutSlide();
                        }
                    }
                    else
                    {
                        Invoke("LaunchGame", 0f);
                    }
                }
                else
                {
                    Invoke("LaunchGame", 0f);
                }
            }
        }
    }

    void LaunchGame()
    {
        if (!slideChangesAllowed) return;

        Application.backgroundLoadingPriority = ThreadPriority.Low;

        // Stops any slide fade in progress so it doesn't compete with the launch fade, which has
        // no name.
        iTween.StopByName(gameObject, "slidefade");
        slideChangesAllowed = false;

        Hashtable args = new Hashtable();
        args.Add("onupdate", "FadeSlide");
        // The launch fade always starts from 1, even if the slide was partway through a fade.
        args.Add("from", 1f);
        args.Add("to", 0f);
        args.Add("time", 0.3f);
        args.Add("oncomplete", "LaunchFadeCompleted");
        iTween.ValueTo(gameObject, args);
    }

    void FadeSlide(float value)
    {
        // Returns when no slide is set or its object was destroyed; fadeValue then keeps its last
        // value.
        if (currentSlide == null) return;
        fadeValue = value;
        // Only the alpha changes; RGB keeps the slide's own tint.
        GUITexture gt = currentSlide.GetComponent<GUITexture>();
        Color oldColor = gt.color;
        Color newColor = new Color(oldColor.r, oldColor.g, oldColor.b, value);
        gt.color = newColor;
    }

    void LaunchFadeCompleted()
    {
        RemoveCurrentSlide();
        FreeTextures();

        // Put text to middle of screen.
        ChangeSubtitle("Loading...", true);

        // Locks the caption so ChangeSubtitles can't replace "Loading..." afterwards.
        subtitleChangeAllowed = false;

        LoadGame();
    }

    void LoadGame()
    {
        int originalQualitySetting = QualitySettings.GetQualityLevel();
        // Quality level 1 drops to level 0 before loading; other levels are kept.
        if (originalQualitySetting == 1) QualitySettings.DecreaseLevel(true); //ultra low quality

        /* Background-priority loading breaks intro animation shown after next slide, */
        /* so we're starting loading after demo slides. */
        if (async != null)
        {
            // High priority for the rest of the load, since no slide animation is running any
            // more.
            Application.backgroundLoadingPriority = ThreadPriority.High;
            async.allowSceneActivation = true; // Release loaded scene
        }
        else
        {
            // With no background load, for example when the demo ended before
            // StartGameStartLoading ran, the scene loads blocking.
            Application.LoadLevel("GameStart");
        }
    }
    #endregion
    
    #region Gesture recognition

    public void TapHandler(int fingerId, int tapCount, GestureInfo gesture)
    {
        // Only stores the gesture; Update decides whether it launches the game or advances.
        if (tapCount >= 1)
        {
            lastTap = gesture;
        }
    }

    #endregion
    
    #region Text rendering

    /// <summary>
    /// Truncates: 22 with multiplier 1.5 gives 33, and with 1.3 gives 28.
    /// </summary>
    int scale(int value)
    {
        return (int)(value * largeMultiplier);
    }

	void OnGUI()
	{
		if (deviceNotSupported)
		{
            GUISkin origSkin = GUI.skin;
            GUI.skin = menuSkin;

            int fontSize = 16;
            GUIStyle labelStyle = GUI.skin.GetStyle("Label");
            labelStyle.alignment = TextAnchor.UpperCenter;
            labelStyle.fontSize = fontSize;

            int w = Screen.width;
            int h = Screen.height;
            GUI.BeginGroup(new Rect(0, 0, w, h));
            GUI.Box(new Rect(0, 0, w, h), "Device Not Supported");

            GUI.Label(new Rect(0, 40, w, h-40), "We are sorry to say that minimum screen resolution is 800x480.\n" +
                                                "Device resolution is " + Screen.width + "x" + Screen.height + " pixels.\n\n" +
                                                "Please uninstall this game.");
			
            // x = (w - (w - 100)) / 2 = 50, so the w-100 wide button is centered with 50 px on
            // each side.
            if (GUI.Button(new Rect((w - (w - 100)) / 2f, h - 50, w - 100, 30), "Exit"))
            {
                Application.Quit();
            }

			GUI.EndGroup();
            GUI.skin = origSkin;
			return;
		}

        GUISkin oldSkin = GUI.skin;
        GUI.skin = menuSkin;

        Color oldColor = GUI.color;

        int fsize = scale(22);
        GUIStyle style = GUI.skin.GetStyle("Label");
        style.alignment = TextAnchor.MiddleCenter;
        style.fontSize = fsize;

        // Subtitle range
        int padding = (int)(Screen.width * 0.1);

        GUI.BeginGroup(new Rect(0, 0, Screen.width, Screen.height));

        // With height 480 and multiplier 1, suby is 60 and is used as the label box height; the
        // box sits at y 408, near the bottom.
        int subx = padding;
        int suby = scale(60);
        int subh = Screen.height - suby - 12;

        if (horizontalCenteredSubtitle)
        {
            style.alignment = TextAnchor.MiddleCenter;
            // Centered mode puts the 60-high box at y 210 on a 480 screen, the vertical middle.
            subh = Screen.height / 2 - suby / 2;
            style.fontSize = scale(20);
        }
        int textWidth = Screen.width - 2 * padding;


        // Draw subtitle including black shadow first.
        GUI.color = subtitleShadowColor;
        // Fade scaling is skipped for the centered "Loading..." text. It appears after the launch
        // fade has left fadeValue at 0 and would otherwise be invisible.
        if (fadeValue < 1.0f && !horizontalCenteredSubtitle)
        {
            GUI.color = new Color(subtitleShadowColor.r, subtitleShadowColor.g, subtitleShadowColor.b,
                fadeValue * subtitleShadowColor.a);
        }

        float outlineScaleFactor = 1 * largeMultiplier;

        // The text is drawn four times, offset diagonally by one scaled pixel, to form an outline
        // before the main text goes on top.
        GUI.Label(new Rect(subx + outlineScaleFactor, subh + outlineScaleFactor, textWidth, suby), subtitle);
        GUI.Label(new Rect(subx - outlineScaleFactor, subh + outlineScaleFactor, textWidth, suby), subtitle);
        GUI.Label(new Rect(subx + outlineScaleFactor, subh - outlineScaleFactor, textWidth, suby), subtitle);
        GUI.Label(new Rect(subx - outlineScaleFactor, subh - outlineScaleFactor, textWidth, suby), subtitle);

        GUI.color = subtitleTextColor;
        if (fadeValue < 1.0f && !horizontalCenteredSubtitle)
        {
            GUI.color = new Color(subtitleTextColor.r, subtitleTextColor.g, subtitleTextColor.b,
                fadeValue * subtitleTextColor.a);
        }
        GUI.Label(new Rect(subx, subh, textWidth, suby), subtitle);
        GUI.color = oldColor;

        GUI.EndGroup();

        GUI.skin = oldSkin;
    }

    #endregion
}
