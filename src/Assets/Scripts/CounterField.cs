using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Counter field counts some value UI with unity text component.
/// </summary>
public class CounterField : MonoBehaviour
{
    /// <summary>
    /// With this set, every change of target takes constantCountTime seconds. Otherwise the counter
    /// moves at countSpeed units per second.
    /// </summary>
    public bool useConstantCountTime = true;

    /// <summary>
    /// Time it shoud take to count the number. Started when target changed.
    /// Will finish in a certain time.
    /// </summary>
    public float constantCountTime = 1f;

    /// <summary>
    /// Count rate in number decimals per second.
    /// </summary>
    public float countSpeed = 1000f;

    public Text controlledText;

    float constantTimeCountSpeed;

    public string format = "F0";

    bool initialized;

    public bool ignoreTimeScale = true;

    float _countTarget;
    public float CountTarget {
        get { 
            return _countTarget; 
        }
        set { 
            if (_countTarget == value)
                return;
            _countTarget = value;
            // Speed is measured from the value shown now. For example, shown 200 and target 1200
            // with a time of 1 gives 1000 per second. Setting the same target again keeps the old
            // speed.
            constantTimeCountSpeed = (value - ShownValue) / constantCountTime;
        }
    }

    float _shownValue;
    public float ShownValue { 
        get { 
            return _shownValue; 
        } 
        set {
            // The Text component is looked up lazily. If none is found, the component disables
            // itself and the value is not stored.
            if (controlledText == null) {
                controlledText = GetComponent<Text>();
                if (controlledText == null) {
                    Debug.LogError("CounterField::ShownValue_set - could not find Text component from GameObject " + name + ". Disabling self.");
                    enabled = false;
                    return;
                }
            }
            controlledText.text = value.ToString(format);
            _shownValue = value;
        }
    }

    /// <summary>
    /// Init the counter with the given value.
    /// </summary>
    /// <param name="value">Value.</param>
    public void Init(float value) {
        // The target is set first. ShownValue then equals it, so Update stays idle.
        CountTarget = value;
        ShownValue = value;
        initialized = true;
    }

    void OnEnable() {
        // A counter that was never given a value starts at 0.
        if (!initialized) {
            Init(0);
        }
    }
    
    void Update() {
        if (ShownValue != CountTarget) {
            // Unscaled time keeps counting while Time.timeScale is 0.
            float deltaTime = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
            float delta = deltaTime * (useConstantCountTime ? constantTimeCountSpeed : (CountTarget > ShownValue ? countSpeed : -countSpeed));
            ShownValue += delta;
            // Overshoot snaps to the target, so the count finishes on it exactly.
            if (delta > 0f && ShownValue > CountTarget) {
                ShownValue = CountTarget;
            }
            else if (delta < 0f && ShownValue < CountTarget) {
                ShownValue = CountTarget;
            }
        }
    }
}
