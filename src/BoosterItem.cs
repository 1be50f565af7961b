/*
 * Drives one booster icon: it slides between hidden and display positions, spins a glow while
 * entering, and draws the remaining time as a ring through its own copy of a shader material. The
 * bar sets the type, slot, positions and time, then calls Show. Update animates the slide, counts
 * the time down and calls Hide when it runs out, and the finished hide slide deactivates the
 * object. A negative time keeps the icon up until it is hidden from outside.
 */
using UnityEngine;
using UnityEngine.UI;

public class BoosterItem : MonoBehaviour
{
    public enum APPEAR_TYPE
    {
        FLY_FROM_LEFT,
        FLY_FROM_GROUND,
    }

    private UI_BOOSTER_TYPE type;
    public Image Image;
    private bool isActive;
    private float activeTime;
    private float totalActiveTime;
    private bool isInfinity;
    private int slot;

    public Transform GlowEffect;
    public float GlowRotateSpeed = 3f;

    public Image Circle;
    public float Inner;
    public float Outer;
    public float PercentFixTop = 0.02f;
    public float PercentBlur = 0.3f;

    private Material matLocal;

    private Vector2 startPosition;
    private Vector2 displayPosition;
    private Vector2 hidePosition;
    private float transitionTotalTime = 0.2f;
    private Vector2 transitionStart;
    private Vector2 transitionEnd;
    private float transitionTime;
    private bool isInTransition;

    private bool isActiveGlow;
    private RectTransform rectTransform;

    // Use this for initialization
    void Awake()
    {
        this.rectTransform = GetComponent<RectTransform>();
        // The material is cloned so each pooled icon can set its own ring parameters without
        // changing the others.
        this.matLocal = Instantiate(Circle.material);
        this.matLocal.SetFloat("_Inner", Inner);
        this.matLocal.SetFloat("_Outer", Outer);
        this.matLocal.SetFloat("_PercentFixTop", PercentFixTop);
        this.matLocal.SetFloat("_PercentBlur", PercentBlur);
        Circle.material = this.matLocal;
    }

    public void SetType(UI_BOOSTER_TYPE type)
    {
        this.type = type;
        Image.sprite = UIManager.Instance.GetBoosterSprite(type);
    }

    public bool IsActive()
    {
        return isActive;
    }

    Vector3 GetPositionByTime(Vector3 pos1, Vector3 pos2, float time)
    {
        return Vector3.Lerp(pos1, pos2, time);
    }

    // Update is called once per frame
    public void Update()
    {
        if (isActiveGlow)
        {
            GlowEffect.Rotate(Vector3.back * GlowRotateSpeed * Time.deltaTime);
        }

        // Each slide lasts transitionTotalTime seconds. At the end the glow is switched off, and
        // if this was a hide slide the object is deactivated so it rests in the pool.
        if (isInTransition)
        {
            this.transitionTime += Time.deltaTime;
            if (this.transitionTime >= this.transitionTotalTime)
            {
                if (isActiveGlow)
                {
                    SetActiveGlow(false);
                }

                this.rectTransform.anchoredPosition = this.transitionEnd;
                this.isInTransition = false;
                if (!this.isActive)
                {
                    this.Deactive();
                }
            }
            else
            {
                this.rectTransform.anchoredPosition = GetPositionByTime(this.transitionStart, this.transitionEnd, this.transitionTime / this.transitionTotalTime);
            }
        }

        // Permanent icons return here, so they skip the time countdown and the shield and dash
        // checks below.
        if (isInfinity)
        {
            return;
        }

        if (isActive)
        {
            // Shield and dash icons close as soon as the game stops reporting that state, whatever
            // time remains.
            if (type == UI_BOOSTER_TYPE.INVINICIBLE_SHIELD)
            {
                if (!Game.Instance.IsPlayerInvincible())
                {
                    activeTime = 0;
                    this.Hide();
                }
            }
            else if (type == UI_BOOSTER_TYPE.DASH)
            {
                if (!Game.Instance.IsPlayerDashing())
                {
                    activeTime = 0;
                    this.Hide();
                }
            }

            if (activeTime > 0)
            {
                activeTime -= Time.deltaTime;
                if (activeTime <= 0)
                {
                    activeTime = 0;
                    Hide();
                }
            }
            UpdatePercent();
        }
    }

    public void UpdatePercent()
    {
        // The ring fill is the remaining fraction, and the head point sits on the ring's middle
        // radius, measured clockwise from the top. Example: percent 0.25 gives angle pi/2 and a
        // head at (1, 0) times the mean of Inner and Outer.
        float percent = (activeTime / totalActiveTime);

        float angle = percent * 2 * Mathf.PI;
        Vector2 posHead = new Vector2(Mathf.Sin(angle), Mathf.Cos(angle));
        posHead = posHead.normalized * (Inner + Outer) / 2f;

        matLocal.SetFloat("_Percent", percent);
        matLocal.SetVector("_Head", new Vector4(posHead.x, posHead.y, 0, (Inner + Outer) / 2f));


    }

    public float GetTimeActive()
    {
        return activeTime;
    }

    public void SetActiveTime(float activeTime)
    {
        this.activeTime = activeTime;
        this.totalActiveTime = activeTime;
        // A negative time marks the icon permanent and pins the ring full by using 1 second out of
        // 1.
        if (activeTime < 0)
        {
            isInfinity = true;
            this.activeTime = 1f;
            this.totalActiveTime = 1f;
            UpdatePercent();
        }
        else
        {
            isInfinity = false;
        }
    }

    public void Deactive()
    {
        isActive = false;
        this.activeTime = 0;
        this.totalActiveTime = 0;
        gameObject.SetActive(false);
    }

    public UI_BOOSTER_TYPE GetBoosterType()
    {
        return type;
    }

    public void SetSlot(int slot)
    {
        this.slot = slot;
    }

    public int GetCurrentSlot()
    {
        return this.slot;
    }

    public void SetTransitionPos(Vector2 start, Vector2 end, Vector2 hide)
    {
        // The argument order is entry point, display point, hide point. The bar passes its
        // computed entry position, slot position and hide position.
        startPosition = start;
        displayPosition = end;
        hidePosition = hide;
    }

    public void Show()
    {
        gameObject.SetActive(true);
        this.rectTransform.anchoredPosition = this.startPosition;
        this.UpdatePercent();
        this.isActive = true;

        transitionStart = startPosition;
        transitionEnd = displayPosition;
        transitionTime = 0;
        isInTransition = true;

        SetActiveGlow(true);

    }

    void SetActiveGlow(bool isActive)
    {
        isActiveGlow = isActive;
        GlowEffect.gameObject.SetActive(isActive);
    }

    public void Hide()
    {
        // isActive drops immediately, so the pool already counts this item as free while its hide
        // slide is still playing.
        this.isActive = false;
        this.rectTransform.anchoredPosition = this.displayPosition;

        transitionStart = displayPosition;
        transitionEnd = hidePosition;
        transitionTime = 0;
        isInTransition = true;
    }
}
