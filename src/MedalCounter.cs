/*
 * Animates a medal text field toward the saved medal amount, taking a slightly larger step each
 * frame until the two match.
 */
using UnityEngine;
using UnityEngine.UI;

public class MedalCounter : ICounter
{
    private Text txtField = null;
    private int currentMedal;
    private int baseMedalUpdateSpeed = 5;
    /// <summary>
    /// Each step moves by 5 times this value, truncated to an int. The value grows by incSpeedRatio
    /// on every frame the display differs from the saved amount and drops back to 1 once they
    /// match, so large gaps close faster.
    /// </summary>
    private float incSpeed = 1.0f;
    private const float incSpeedRatio = 0.2f;
    private Animator textChangeAnim = null;

    public MedalCounter(Text text)
    {
        ApplyTextField(text);
        Init();
    }

    /// <summary>
    /// Jumps straight to the saved amount with no animation; Restart reuses this.
    /// </summary>
    private void Init()
    {
        currentMedal = GameSave.Instance.MedalAmount;
        txtField.text = Localization.Instance.GetLocalizeNumber(currentMedal);
    }

    public void ApplyTextField(Text text)
    {
        txtField = text;
        txtField.text = "0";
        textChangeAnim = txtField.GetComponent<Animator>();
        // At font level 0 the animator is switched to a lighter controller loaded from Resources.
        if (GraphicProfiler.GetGameOption(GraphicProfiler.GameOption.FONT_LEVEL) == 0)
        {
            textChangeAnim.runtimeAnimatorController = Resources.Load("UI/ChangeMedalValueLow") as RuntimeAnimatorController;
        }
    }

    public void Restart()
    {
        Init();
    }

    public void Update(float dt)
    {
        if (currentMedal != GameSave.Instance.MedalAmount)
        {
            if (currentMedal > GameSave.Instance.MedalAmount)
            {
                incSpeed += incSpeedRatio;
                currentMedal -= (int)(baseMedalUpdateSpeed * incSpeed);
                if (textChangeAnim != null)
                {
                    textChangeAnim.SetTrigger("Decrease");
                }
                // Clamping stops the count from overshooting the target; after it, the increase
                // branch below cannot also fire.
                if (currentMedal < GameSave.Instance.MedalAmount)
                {
                    currentMedal = GameSave.Instance.MedalAmount;
                }
            }
            // Example for a gap from 0 to 20: incSpeed goes 1.2, 1.4, 1.6, so the steps are 6, 7
            // and 8, reaching 21 on the third frame before the clamp sets it to 20.
            if (currentMedal < GameSave.Instance.MedalAmount)
            {
                incSpeed += incSpeedRatio;
                currentMedal += (int)(baseMedalUpdateSpeed * incSpeed);
                if (textChangeAnim != null)
                {
                    textChangeAnim.SetTrigger("Increase");
                }
                if (currentMedal > GameSave.Instance.MedalAmount)
                {
                    currentMedal = GameSave.Instance.MedalAmount;
                }
            }


            txtField.text = Localization.Instance.GetLocalizeNumber(currentMedal);
        }
        else
        {
            // Because the speed resets only when the values match, a new change always starts
            // again from the slowest step.
            incSpeed = 1.0f;
        }
    }

}
