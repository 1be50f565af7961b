/*
 * Fills one leaderboard row with a localized rank, a shortened display name and the score.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

using GartaNix;
public class LeaderBoardElement : UIElement {

    public Text m_UserRank;
    public Text m_UserName;
    public Text m_UserDistance;

    private const int MAX_NAME_LENGTH = 12;

    public void Display(LoopWrapper.LeaderboardEntry entry)
    {
        // A name of several words becomes the first word plus the last word's initial, so "Alpha
        // Beta Gamma" turns into "Alpha G."; a single word is kept whole.
        string[] rs = entry.display_name.ToString().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        string name = string.Empty;
        if (rs.Length > 1)
            name = rs[0] + " " + rs[rs.Length - 1].Substring(0, 1) + ".";
        else
            name = entry.display_name.ToString();

        // A result longer than 12 characters is cut to 12 and given a trailing period.
        if (name.Length > MAX_NAME_LENGTH)
            name = name.Substring(0, MAX_NAME_LENGTH) + ".";

        m_UserRank.text = Localization.Instance.GetLocalizeNumber(entry.rank);
        m_UserName.text = name;
        // These overflow settings stop the name from wrapping or being clipped by its rect.
        m_UserName.horizontalOverflow = HorizontalWrapMode.Overflow;
        m_UserName.verticalOverflow = VerticalWrapMode.Overflow;
        m_UserDistance.text = Localization.Instance.GetLocalizeNumber((int)entry.score);
    }
}
