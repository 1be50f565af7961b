/*
 * Drives a five-piece progress bar by swapping the sprites on five images. UpdateProgress maps a
 * step from 0 to 5 onto all five pieces. Start shows the empty bar only if no progress has been
 * set yet. The newest filled piece gets its Full1 sprite and earlier pieces get Full2, while the
 * end piece has a single full sprite, used at step 5.
 */
using UnityEngine;
using UnityEngine.UI;

public class WatchAdProgressBar : MonoBehaviour
{
    /// <summary>
    /// Indexes 0 to 4 must be filled, in order: start piece, three middle pieces, then the end
    /// piece.
    /// </summary>
    [SerializeField]
    private Image[] items;

    [SerializeField]
    private Sprite startEmpty, startFull1, startFull2, midEmpty, midFull1, midFull2, endEmpty, endFull;

    /// <summary>
    /// Stays 0 until UpdateProgress runs, so Start does not overwrite a step that was set before it
    /// ran.
    /// </summary>
    private int progress = 0;
   
    // Start is called before the first frame update
    void Start()
    {
        if (progress == 0)
        {
            items[0].sprite = startEmpty;
            items[1].sprite = midEmpty;
            items[2].sprite = midEmpty;
            items[3].sprite = midEmpty;
            items[4].sprite = endEmpty;
        }
    }

    public void UpdateProgress(int value)
    {
        progress = value;
        // Values outside 0 to 5 match no case, so the sprites stay as they were, but progress
        // still records the value.
        switch(value)
        {
            case 0:
                items[0].sprite = startEmpty;
                items[1].sprite = midEmpty;
                items[2].sprite = midEmpty;
                items[3].sprite = midEmpty;
                items[4].sprite = endEmpty;
                break;
            case 1:
                items[0].sprite = startFull1;
                items[1].sprite = midEmpty;
                items[2].sprite = midEmpty;
                items[3].sprite = midEmpty;
                items[4].sprite = endEmpty;
                break;
            case 2:
                items[0].sprite = startFull2;
                items[1].sprite = midFull1;
                items[2].sprite = midEmpty;
                items[3].sprite = midEmpty;
                items[4].sprite = endEmpty;
                break;
            case 3:
                items[0].sprite = startFull2;
                items[1].sprite = midFull2;
                items[2].sprite = midFull1;
                items[3].sprite = midEmpty;
                items[4].sprite = endEmpty;
                break;
            case 4:
                items[0].sprite = startFull2;
                items[1].sprite = midFull2;
                items[2].sprite = midFull2;
                items[3].sprite = midFull1;
                items[4].sprite = endEmpty;
                break;
            case 5:
                items[0].sprite = startFull2;
                items[1].sprite = midFull2;
                items[2].sprite = midFull2;
                items[3].sprite = midFull2;
                items[4].sprite = endFull;
                break;
        }
    }
}
