/*
 * Models one map area: it keeps the list of armies inside it, works out gold and soldier yields
 * from population and wellfare, and tints its renderer to show ownership. Init must run before
 * Enter, Leave, HasOpposingArmies or Update, since it creates the army list. The ownership setters
 * start a colour fade. Each Update swaps the owner's colour for its enforced variant while any
 * army is present, fades toward the target, and can pulse toward a highlight colour.
 */
using UnityEngine;
using System.Collections.Generic;

public class StrategicArea : MonoBehaviour
{
    public bool canBeAttacked = true;
    public float population = 0;
    public float wellfare = 0.5f;
    public float chedirreanConquerSuccessIndicator = 0;
    public float ardaleanConquerSuccessIndicator = 0;

    public List<FenvizoArmy> presentArmies;
    public List<MultiStepRoute> routesFromSourceAreas;

    public Renderer presentationObject;

    private float targetColorAnimationTime = 3f;
    private Color currentColor =new Color(0.1f, 0.1f, 0.1f, 0);
    private Color prevTargetSwitchColor = new Color(0.1f, 0.1f, 0.1f, 0);
    private Color currentTargetColor = new Color(0.1f, 0.1f, 0.1f, 0);

    private Color neutralColor = new Color(0.1f, 0.1f, 0.1f, 0);
    private Color ardaleanOwnershipColor = new Color(0, 0.15f, 0, 0);
    /// <summary>
    /// The enforced colours differ from the ownership colours by 0.001 in one channel, so Update
    /// can tell them apart while the visible change is slight.
    /// </summary>
    private Color ardaleanEnforcedColor = new Color(0, 0.151f, 0, 0);
    private Color chedirreanOwnershipColor = new Color(0.25f, 0, 0, 0);
    private Color chedirreanEnforcedColor = new Color(0.251f, 0, 0, 0);

    public void Init()
    {
        presentArmies = new List<FenvizoArmy>();
        if (presentationObject != null) presentationObject.gameObject.SetActive(true);
    }

    private void SwitchTargetColor(Color newTargetColor)
    {
        // Starting from the colour now shown, not the old target, lets a switch during a fade go
        // on without a jump.
        prevTargetSwitchColor = currentColor;
        targetColorSwitchTime = Time.time;

        currentTargetColor = newTargetColor;
    }

    public void SetArdaleanOwnershipColor() { SwitchTargetColor(ardaleanOwnershipColor); }
    public void SetChedirreanOwnershipColor() { SwitchTargetColor(chedirreanOwnershipColor); }

    public bool HasOpposingArmies(FenvizoTeam team)
    {
        // Only armies of another team that still have live soldiers count; an empty list gives
        // false.
        if (presentArmies.Count > 0)
            foreach (FenvizoArmy army in presentArmies)
                if (army.team != team && army.LiveSoldiers > 0)
                    return true;

        return false;
    }

    public void Enter(FenvizoArmy army) { presentArmies.Add(army); }

    public void Leave(FenvizoArmy army) { presentArmies.Remove(army); }

    public float GetGoldYield()
    {
        // For example, wellfare 0.5 and population 2 give 0.5 * 10 * 2000 / 365, about 27.4.
        return wellfare * 10f * (population * 1000) / 365;
        //10 gold per person per year ... just a design decision
    }

    public int GetSoldierYield()
    {
        // Below 0.7 there is no yield; wellfare 0.8 and population 1000 give (0.8 - 0.6) * 1000 =
        // 200, truncated toward zero.
        if (wellfare < 0.7f) return 0;

        float portion = wellfare - 0.6f;
        return (int)(portion * population);
    }


    private void Update()
    {
        if (presentationObject != null && presentationObject.enabled)
        {
            // Any present army counts here, whatever its team or live soldiers; a neutral target
            // is left alone.
            if (presentArmies.Count > 0)
            {
                if (currentTargetColor == ardaleanOwnershipColor)
                    SwitchTargetColor(ardaleanEnforcedColor);
                else if (currentTargetColor == chedirreanOwnershipColor)
                    SwitchTargetColor(chedirreanEnforcedColor);
            }
            else
            {
                if (currentTargetColor == ardaleanEnforcedColor)
                    SwitchTargetColor(ardaleanOwnershipColor);
                else if (currentTargetColor == chedirreanEnforcedColor)
                    SwitchTargetColor(chedirreanOwnershipColor);
            }

            // Color.Lerp clamps its factor to 0..1, so after three seconds the target colour
            // holds.
            currentColor = Color.Lerp(prevTargetSwitchColor, currentTargetColor, (Time.time - targetColorSwitchTime) / targetColorAnimationTime);

            MaterialPropertyBlock block = new MaterialPropertyBlock();
            if (travelTargetAnimation)
            {
                // This is a triangle wave with a one-second period; at a quarter second, |25 - 50|
                // / 50 = 0.5.
                float pulse = Mathf.Abs((int)(Time.time * 100f) % 100 - 50);
                pulse /= 50f;
                block.SetColor("_TintColor", Color.Lerp(currentColor, animationTargetColor, pulse));
                // The flag is cleared each frame, so the pulse lasts only while a caller requests
                // it every frame.
                travelTargetAnimation = false;
            }
            else
            {
                block.SetColor("_TintColor", currentColor);
            }

            presentationObject.GetComponent<Renderer>().SetPropertyBlock(block);
        }
    }

    bool travelTargetAnimation = false;
    Color animationTargetColor = new Color(0.2f, 0.2f, 0.2f, 0f);
    float targetColorSwitchTime = 0;

    Color travelTargetHighlightColor = new Color(0.2f, 0.2f, 0.2f, 0f);
    Color selectedTravelTargetHighlightColor = new Color(0.3f, 0.3f, 0.3f, 0f);

    public void AnimateAsTravelTarget()
    {
        // Without a renderer there is nothing to animate, so the request is ignored.
        if (presentationObject == null) return;

        travelTargetAnimation = true;
        animationTargetColor = travelTargetHighlightColor;
    }

    public void AnimateAsSelectedTravelTarget()
    {
        if (presentationObject == null) return;

        travelTargetAnimation = true;
        animationTargetColor = selectedTravelTargetHighlightColor;
    }

    public void DisableAnimation()
    {
        travelTargetAnimation = false;
    }

    public void DisablePresentation()
    {
        if (presentationObject == null) {
            Debug.LogError("StrategicArea::DisabePresentation - no presentation object for " + name);
            return;
        }

        presentationObject.enabled = false;
    }
}
