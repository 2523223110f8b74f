/*
 * Shows a campaign trigger's message. Setting Trigger resets its subtitles and builds the first
 * page, and each Next shows the following subtitle. A Next button appears while more subtitles
 * remain or a merit is still to be given; otherwise Continue appears. Once Continue shows, any
 * merit replaces the text and picture. Continue adds the diamond counter's target to the player,
 * removes the trigger from Dir.sic and closes all menus.
 */
using UnityEngine;
using UnityEngine.UI;

public class TriggerInfoMenuController : MenuController
{
    public Text heading;
    public Text subtitles;
    public GameObject receivedDiamondsSection;
    public CounterField diamondsAmount;
    public Image backgroundImage;
    public GameObject nextButton;
    public GameObject continueButton;
    public Image meritVisu;
    FenvizoCampaignTrigger _trigger;
    public FenvizoCampaignTrigger Trigger
    {
        get { return _trigger; }
        set
        {
            _trigger = value;
            // Subtitles are optional. Without them, SetMenu goes straight to the Continue page.
            if (_trigger.triggerSubtitles != null)
                _trigger.triggerSubtitles.ResetSubtitles();
            SetMenu();
        }
    }

    public override void ActivateWindow()
    {
        base.ActivateWindow();
    }

	private void SetMenu ()
	{
	    continueButton.SetActive(false);
	    nextButton.SetActive(false);
        meritVisu.gameObject.SetActive(false);
        receivedDiamondsSection.SetActive(false);
	    if (Trigger.triggerSubtitles != null && Trigger.triggerSubtitles.HasMoreSubtitles())
	    {
	        heading.text = string.Empty;
	        subtitles.text = Trigger.triggerSubtitles.GetNextSubtitle();
            if(Trigger.triggerSubtitles.HasMoreSubtitles() || Trigger.givePlayerMerit != null)
                nextButton.SetActive(true);
            else
                continueButton.SetActive(true);
	    }
	    else
        {
            continueButton.SetActive(true);
        }

        // The merit page is built only on the final page, after the subtitles are used up.
        if(!continueButton.activeInHierarchy)
            return;

        if (Trigger.givePlayerMerit != null)
        {
            heading.text = "Received " + Trigger.givePlayerMerit.name + "!";
            subtitles.text = Trigger.givePlayerMerit.GetReason();
            meritVisu.sprite = Trigger.givePlayerMerit.picture;
            meritVisu.gameObject.SetActive(true);
        }
	}

    public void Next()
    {
        SetMenu();
    }

    public void Continue()
    {
        Dir.Player.Diamonds += (int)diamondsAmount.CountTarget;
        Dir.sic.RemoveInformedTrigger(Trigger);
        Dir.mm.DisableMenus();
    }

    void Update()
    {
        // Escape and Return both confirm at once, skipping any remaining subtitle pages.
        if(Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Return))
            Continue();
    }
}
