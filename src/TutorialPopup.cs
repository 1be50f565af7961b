using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Hint shown by a tutorial script ("show_ui TutorialPopup"), driven by its "ui_command" lines:
/// "ui_command text KEY" shows the localized text, "ui_command text KEY VALUE" fills its {0} with
/// VALUE, "ui_command clear" empties it.
/// </summary>
public class TutorialPopup : UIElement
{
    public Text m_hintText;

    public void RunCommand(string command)
    {
        if (command.Equals("clear"))
        {
            m_hintText.text = string.Empty;
        }
        else
        {
            Debug.LogError("TutorialPopup : unknown command " + command);
        }
    }

    public void RunCommand(string command, string param)
    {
        if (command.Equals("text"))
        {
            m_hintText.text = Localization.Instance.GetString(param);
        }
        else
        {
            Debug.LogError("TutorialPopup : unknown command " + command);
        }
    }

    public void RunCommand(string command, string param1, string param2)
    {
        if (command.Equals("text"))
        {
            m_hintText.text = string.Format(Localization.Instance.GetString(param1), param2);
        }
        else
        {
            Debug.LogError("TutorialPopup : unknown command " + command);
        }
    }
}
