/*
 * Keeps a fixed pool of six booster icons stacked in a column and shows, refreshes or hides them
 * by booster type. AddBooster first tries to restart an icon of the same type that is already
 * showing. Otherwise it takes the first inactive pool item, whose index also serves as its
 * vertical slot, and slides it in from the side or from a projected world point. Hiding is left to
 * the items themselves, which report inactive as soon as Hide is called.
 */
using UnityEngine;

public class BoosterBarMgr : MonoBehaviour
{
    public static BoosterBarMgr Instance = null;
    public float SpaceBetweenItems;
    public Vector2 HideOffset;
    public Vector2 TopOffset;
    private BoosterItem[] BoosterPool;
    private int m_totalBooster;
    private int m_ActiveBooster;
    private RectTransform rectTransform;
    private Camera mainCamera;
    private Camera UICamera;
    private RectTransform canvasRect;

    void Awake()
    {
        // The static Instance always points at the most recently awakened bar.
        Instance = this;
        rectTransform = GetComponent<RectTransform>();
        // The cameras and the canvas are looked up by scene object name, so objects with those
        // names must exist when Awake runs.
        mainCamera = GameObject.Find("MainCamera").GetComponent<Camera>();
        UICamera = GameObject.Find("UICamera").GetComponent<Camera>();
        canvasRect = GameObject.Find("Canvas").GetComponent<RectTransform>();

        this.m_totalBooster = 6;
        this.BoosterPool = new BoosterItem[this.m_totalBooster];
        this.m_ActiveBooster = 0;
        for (int i = 0; i < m_totalBooster; ++i)
        {
            GameObject gO = GameObject.Instantiate(Resources.Load("UI/BoosterItem") as GameObject, transform);
            this.BoosterPool[i] = gO.GetComponent<BoosterItem>();
            this.BoosterPool[i].Deactive();
        }
    }

    public bool RefreshBooster(UI_BOOSTER_TYPE type, float activeTime)
    {
        // Only the first active icon of the given type is restarted. The new time becomes both the
        // remaining and the total time, so its ring starts full again.
        for (int i = 0; i < m_totalBooster; ++i)
        {
            if (BoosterPool[i].IsActive() && BoosterPool[i].GetBoosterType() == type)
            {
                BoosterPool[i].SetActiveTime(activeTime);
                return true;
            }
        }
        return false;
    }

    public void AddBooster(UI_BOOSTER_TYPE type, float activeTime, BoosterItem.APPEAR_TYPE appearType = BoosterItem.APPEAR_TYPE.FLY_FROM_LEFT, Vector3 worldPos = default(Vector3))
    {
        if (RefreshBooster(type, activeTime))
        {
            return;
        }

        BoosterItem booster = GetAvailableItem();
        // GetAvailableSlot and GetAvailableItem scan the same pool in the same order, so the slot
        // equals the chosen item's pool index.
        int slot = GetAvailableSlot();

        Vector2 startPos = TopOffset;
        // Slots stack downward from TopOffset. With TopOffset.y of -50 and SpaceBetweenItems of
        // 80, slot 2 sits at y = -210.
        startPos.y -= slot * SpaceBetweenItems;

        Vector2 hidePos = startPos + HideOffset;
        Vector2 position1 = hidePos;
        // By default the icon enters from its hide position. FLY_FROM_GROUND instead projects
        // worldPos through the main camera to the screen, then into this bar's local space through
        // the UI camera.
        if (appearType == BoosterItem.APPEAR_TYPE.FLY_FROM_GROUND)
        {

            Vector3 pos = mainCamera.WorldToScreenPoint(worldPos);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, pos, UICamera, out position1);
        }

        if (slot >= 0)
        {
            booster.SetType(type);
            booster.SetSlot(slot);
            booster.SetTransitionPos(position1, startPos, hidePos);
            booster.SetActiveTime(activeTime);
            booster.Show();
        }

        this.m_ActiveBooster++;
    }

    BoosterItem GetAvailableItem()
    {
        for (int i = 0; i < m_totalBooster; ++i)
        {
            if (!BoosterPool[i].IsActive())
            {
                return BoosterPool[i];
            }
        }
        return null;
    }

    public void RemoveBooster(UI_BOOSTER_TYPE type)
    {
        Debug.Log("UIManager remove booster " + type);
        // Every active icon of that type is hidden, not only the first.
        for (int i = 0; i < m_totalBooster; ++i)
        {
            if (BoosterPool[i].IsActive() && BoosterPool[i].GetBoosterType() == type)
            {
                Debug.Log("UIManager call hide booster");
                BoosterPool[i].Hide();
            }
        }
        this.m_ActiveBooster--;
    }

    public int GetAvailableSlot()
    {
        for (int i = 0; i < m_totalBooster; ++i)
        {
            if (!BoosterPool[i].IsActive())
            {
                return i;
            }
        }

        return -1;
    }

    public void RemoveAll()
    {
        for (int i = 0; i < m_totalBooster; ++i)
        {
            if (BoosterPool[i].IsActive())
            {
                BoosterPool[i].Hide();
            }
        }

        this.m_ActiveBooster = 0;
    }

    Vector2 WorldPositionToCanvas(Vector3 position)
    {
        // Example with a 1920 by 1080 canvas and a centered pivot: viewport (0.5, 0.5) scales to
        // (960, 540) and shifts to (0, 0).
        Vector2 pos = mainCamera.WorldToViewportPoint(position);
        pos.x *= canvasRect.sizeDelta.x;
        pos.y *= canvasRect.sizeDelta.y;

        //The result is for bottom-left pivot
        //The line below serve for transfer the pivot to center
        pos.x -= canvasRect.sizeDelta.x * canvasRect.pivot.x;
        pos.y -= canvasRect.sizeDelta.y * canvasRect.pivot.y;

        return pos;
    }

}
