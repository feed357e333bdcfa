using CodeStage.AntiCheat.ObscuredTypes;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// The lobby: the player's credits, the slot list read from the slot store file, the way to the free credits,
// the leaderboard and the tournaments. On start it hands itself to the update, debug, preview and favorites panels.
public class MenuControllerScript : MonoBehaviour
{
    // The slot store file (Resources/SlotStore.txt): one SlotStoreFileRec a line
    private const string SlotStoreFileName = "SlotStore";

    // Current player's UI info
    public TextMeshProUGUI CreditsText;

    // Menu buttons (the update dialog hides them)
    public Button SlotsButton;
    public Button FreeCreditsButton;
    public Button LeaderboardButton;
    public Button TournamentsHistoryButton;

    // Slot list: one entry a slot, instantiated from the base entry and named after the slot's scene
    public GameObject SlotsContentParent;
    public Button SlotButtonBase;

    // Panels
    public UpdateControllerScript UpdateController;
    public DebugControllerScript DebugController;
    public BuildPreviewImageScript BuildPreviewImage;
    public FavoritesControllerScript FavoritesController;

    // Audio clips
    public AudioClip ButtonClick;

    // Audio Source
    private AudioSource m_Audio;

    private int m_Credits;

    private void Start()
    {
        GameObject.Find("MainCamera").GetComponent<Camera>().aspect = CSlotMachineBase.DisplayAspect;
        m_Audio = GetComponent<AudioSource>();

        ObscuredPrefs.CryptoKey = CSlotMachineBase.AntiCheatCryptoKey;
        m_Credits = ObscuredPrefs.GetInt("Credits");
        SetCreditsText(m_Credits);

        BuildPreviewImage.InitBuildPreviewImage(this);
        BuildPreviewImage.LoadLocalGameData();

        UpdateController.InitUpdateController(this);
        UpdateController.CheckVersion();

        DebugController.DebugControllerInit(this);
        FavoritesController.InitBuildPreviewImage(this);

        BuildSlotList();
    }

    private void BuildSlotList()
    {
        TextAsset StoreFile = Resources.Load<TextAsset>(SlotStoreFileName);

        foreach (string Line in StoreFile.text.Split('\n'))
        {
            // Name, SceneName, SpinRandMin, SpinRandMax, ChanceScatterInBonus, MaxLines; '#' starts a comment line
            if (Line.Trim().Length == 0 || Line.TrimStart().StartsWith("#"))
                continue;

            string[] Fields = Line.Split(',');
            SlotStoreFileRec Slot = new SlotStoreFileRec();
            Slot.Name = Fields[0].Trim();
            Slot.SceneName = Fields[1].Trim();
            Slot.SpinRandMin = int.Parse(Fields[2]);
            Slot.SpinRandMax = int.Parse(Fields[3]);
            Slot.ChanceScatterInBonus = int.Parse(Fields[4]);
            Slot.MaxLines = int.Parse(Fields[5]);

            Button SlotButton = Instantiate(SlotButtonBase, SlotsContentParent.transform);
            SlotButton.name = Slot.SceneName;
            SlotButton.GetComponentInChildren<Text>(true).text = Slot.Name;
            SlotButton.onClick.AddListener(() => RunSlot(Slot));
        }
    }

    private void RunSlot(SlotStoreFileRec Slot)
    {
        PlaySoundButtonClick();

        UserManager.Instance.SlotSceneName = Slot.SceneName;
        UserManager.Instance.SlotSpinRandMin = Slot.SpinRandMin;
        UserManager.Instance.SlotSpinRandMax = Slot.SpinRandMax;
        UserManager.Instance.SlotChanceGetScatterInBonusGame = Slot.ChanceScatterInBonus;
        UserManager.Instance.MaxLines = Slot.MaxLines;

        ObscuredPrefs.SetBool("IsTournamentActive", false);
        ObscuredPrefs.Save();

        SceneManager.LoadScene(Slot.SceneName);
    }

    public void RunSlotInTournament()
    {
        // the same as the tournament info's Play: a new match (no ID yet) takes the entry cost from the credits
        if (UserManager.Instance.GetCurrentTournament().m_ID == null)
            UserManager.Instance.SaveUserStates(ObscuredPrefs.GetInt("Credits") - UserManager.Instance.GetCurrentTournamentEntryCost());

        ObscuredPrefs.SetBool("IsTournamentActive", true);
        ObscuredPrefs.Save();

        SceneManager.LoadScene("Slot1");
    }

    public void AddCredits(int Value, bool NeedUpdateText, bool NeedSave)
    {
        m_Credits += Value;

        if (NeedUpdateText)
            SetCreditsText(m_Credits);

        if (NeedSave)
            UserManager.Instance.SaveUserStates(m_Credits);
    }

    public void PlaySoundButtonClick()
    {
        m_Audio.PlayOneShot(ButtonClick);
    }

    public void OnSlotsButtonClick()
    {
        PlaySoundButtonClick();
        SlotsContentParent.SetActive(!SlotsContentParent.activeSelf);
    }

    public void OnFreeCreditsButtonClick()
    {
        PlaySoundButtonClick();
        SceneManager.LoadScene("FreeCredits");
    }

    public void OnLeaderboardButtonClick()
    {
        PlaySoundButtonClick();
        SceneManager.LoadScene("Leaderboard");
    }

    public void OnTournamentsHistoryButtonClick()
    {
        PlaySoundButtonClick();
        SceneManager.LoadScene("TournamentsHistory");
    }

    private void SetCreditsText(int _Credits)
    {
        CreditsText.text = _Credits.ToString();
    }
}
