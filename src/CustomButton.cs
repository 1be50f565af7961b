/*
 * A Button that mirrors an enabled flag into an animator bool, fires a Pressed trigger on click
 * when an animator exists, and plays a UI sound unless it is NONE.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

[AddComponentMenu("UI/CustomButton")]
public class CustomButton : Button
{

    public bool IsEnabled { get; set; }
    private bool isObjectEnable = false;


    protected override void OnEnable()
    {
        base.OnEnable();
        this.isObjectEnable = true;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        this.isObjectEnable = false;
    }

    protected override void Awake()
    {
        base.Awake();
        this.IsEnabled = true;
        this.UpdateButtonStatus();
        this.onClick.AddListener(this.OnButtonClick);
    }

    public void UpdateButtonStatus()
    {
        // The bool is pushed only while the object is enabled. Awake runs before OnEnable, so the
        // call in Awake sends nothing, and the flag reaches the animator on the next SetEnable.
        if (this.animator != null && this.isObjectEnable)
        {
            this.animator.SetBool("Enabled", this.IsEnabled);
        }
    }

    public void SetEnable(bool enable)
    {
        this.IsEnabled = enable;
        this.UpdateButtonStatus();
    }

    private void OnButtonClick()
    {
        if (this.animator != null)
        {
            this.animator.SetTrigger("Pressed");
            this.PlaySoundIfAvailable();
        }
        else
        {
            this.PlaySoundIfAvailable();
        }
    }

    //SFX after clicking on button
    public SoundDefine.UI sfx;
    private void PlaySoundIfAvailable()
    {
        // NONE is not the zero value of SoundDefine.UI, so a new component's sfx starts as
        // CLICK_BUTTON.
        if (sfx != SoundDefine.UI.NONE)
        {
            SoundMgr.Instance.PlaySFX_UI(sfx);
        }

    }
}
