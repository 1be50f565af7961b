/*
 * One entry in a character picker. Its displayed name is also the key handed to the parent menu
 * when it is selected, so SetMenuParent must be called before OnCharacterSelected.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterSelectIcon : MonoBehaviour
{
    public Image CharacterImage;
    public Text CharacterName;
    public GameObject Hightlight;

    public MenuCharacter m_menuCharacter;
    
    public void Init(string Name, Sprite Icon)
    {
        CharacterName.text = Name;
        CharacterImage.sprite = Icon;

        SetSelect(false);
    }

    public void SetSelect(bool Selected)
    {
        Hightlight.SetActive(Selected);
    }

    public void SetMenuParent(MenuCharacter parent)
    {
        m_menuCharacter = parent;
    }

    public string GetCharacterName()
    {
        return CharacterName.text;
    }

    public void OnCharacterSelected()
    {
        this.m_menuCharacter.SelectCharacter(CharacterName.text);
    }
}
