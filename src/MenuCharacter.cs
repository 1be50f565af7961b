/*
 * Character selection screen. Start asks ShopMgr for the available character names, adds one
 * CharacterSelectIcon per name under CharacterListNode, and then selects defaultSelectCharacter.
 * Selecting a name highlights the matching icon and replaces the spawned preview. It also
 * refreshes the name label, the Play/Buy buttons and the price. Buying checks the medal balance in
 * GameSave before handing the unlock to ShopMgr.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuCharacter : MenuScene
{
    public Transform CharacterListNode;
    public Transform CharacterDisplayNode;

    public GameObject DisplayCharacter;
    public GameObject IconElement;

    [System.Serializable]
    public struct CharacterImage
    {
        public string Name;
        public Sprite Icon;
    }
    public List<CharacterImage> CharacterImageList;

    /// <summary>
    /// Filled by ShopMgr.GetAllCharacter in Start; icons are created in its order.
    /// </summary>
    List<string> AvailibleCharacter;
    public Camera CameraFocusCharacter;

    int SelectCharacterIndex;
    string currentSelectCharacter;

    public GameObject ButtonBuy;
    public GameObject ButtonPlay;

    public UnityEngine.UI.Text CharacterName;
    public string defaultSelectCharacter = "Commando";

    public override MenuType GetMenuType()
    {
        return MenuType.MENU_CHARACTER;
    }

    public override void Start()
    {
        base.Start();

        AvailibleCharacter = new List<string>();

        ShopMgr.Instance.GetAllCharacter(AvailibleCharacter);

        InitAllCharacterIcon();

        currentSelectCharacter = defaultSelectCharacter;

        SelectCharacter(currentSelectCharacter);
    }

    public void InitAllCharacterIcon()
    {
        for (int i = 0; i < AvailibleCharacter.Count; i++)
        {
            var newICon = GameObject.Instantiate(IconElement);
            newICon.transform.SetParent(CharacterListNode);
            newICon.transform.localScale = Vector3.one;

            // List.Find on a list of structs returns default(CharacterImage) when no Name matches,
            // so that icon gets a null sprite.
            var CharacterImage1 = CharacterImageList.Find(item => item.Name == AvailibleCharacter[i]);

            var Name = AvailibleCharacter[i];
            Sprite icon = CharacterImage1.Icon;
            newICon.GetComponent<CharacterSelectIcon>().Init(Name, icon);
            newICon.GetComponent<CharacterSelectIcon>().SetMenuParent(this);
        }
    }

    public void SelectCharacter(string name)
    {
        // Skips only when the same name is already shown with a preview. At Start the name already
        // equals the default, so a null DisplayCharacter is what lets the first preview be
        // created.
        if (string.Compare(name, currentSelectCharacter) == 0 && DisplayCharacter != null)
        {
            return;
        }

        currentSelectCharacter = name;
        // Checks every CharacterSelectIcon under this menu, so exactly the icons whose name
        // matches are marked selected and all others are cleared.
        foreach (var item1 in transform.GetComponentsInChildren<CharacterSelectIcon>())
        {
            if (string.Compare(item1.GetCharacterName(), currentSelectCharacter) == 0)
            {
                item1.SetSelect(true);
            }
            else
                item1.SetSelect(false);
        }
        CreateCharacter(currentSelectCharacter);

        RefreshUI();
    }

    public override void RefreshUI()
    {
        CharacterName.text = currentSelectCharacter.ToUpper();

        if (GameSave.Instance.IsCharacterUnlocked(currentSelectCharacter))
        {
            ButtonPlay.SetActive(true);
            ButtonBuy.SetActive(false);
        }
        else
        {
            ButtonPlay.SetActive(false);
            ButtonBuy.SetActive(true);
        }

        var CharacterInfo = ShopMgr.Instance.GetShopCharacterByName(currentSelectCharacter);
        // The price label is written even when the character is unlocked and the Buy button is
        // hidden.
        ButtonBuy.GetComponentInChildren<UnityEngine.UI.Text>().text = CharacterInfo.UnlockPrice.ToString();
    }

    void CreateCharacter(string name)
    {
        var NameObject = name;

        // The old preview is destroyed before the new one is spawned, so only one preview is kept
        // in DisplayCharacter.
        if (DisplayCharacter != null)
        {
            Destroy(DisplayCharacter);
        }

        DisplayCharacter = ObjectSpawner.Instance.SpawnPlayerGameObject(NameObject, null);
        DisplayCharacter.transform.parent = CharacterDisplayNode;

        DisplayCharacter.transform.position = Game.Instance.GetPlayerStartPosition();
        DisplayCharacter.layer = LayerMask.NameToLayer("CharacterSelect");

        // GetComponentsInChildren<Transform>(true) includes inactive children and the root itself,
        // so the whole preview hierarchy ends up on the CharacterSelect layer.
        foreach (Transform child in DisplayCharacter.GetComponentsInChildren<Transform>(true))
        {
            child.gameObject.layer = LayerMask.NameToLayer("CharacterSelect");
        }
    }

    public void OnCloseButtonClick()
    {
        UIManager.Instance.PopMenu();
    }

    public void OnIconCharacterPressed(CharacterSelectIcon Icon)
    {
        SelectCharacter(Icon.GetCharacterName());
    }

    public void OnBuyButtonPressed()
    {
        var Info = ShopMgr.Instance.GetShopCharacterByName(currentSelectCharacter);
        // An exact balance is enough: 500 medals against a price of 500 unlocks. RefreshUI then
        // swaps Buy for Play if GameSave reports the character unlocked.
        if (GameSave.Instance.MedalAmount >= Info.UnlockPrice)
        {
            ShopMgr.Instance.UnlockCharacterByMedal(currentSelectCharacter);
            RefreshUI();
        }
        else
        {
            OnNotEnoughMedalToUnlock();
        }
    }

    public void OnPlayButtonPressed()
    {
    }

    public void OnNotEnoughMedalToUnlock()
    {
    }
}
