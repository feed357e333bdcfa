/*
 * Runs a slot machine's in-game menu. Init wires the buttons to the machine it is given and starts
 * hidden. Each Show method switches the whole object on with one of the three panels visible, then
 * picks the buttons that panel offers. The page index survives between clicks, so next and
 * previous wrap around the info pages. The lobby, free-credits and tournaments buttons save the
 * machine's player state, except when leaving a finished tournament, before asking the machine to
 * change scene.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// In-game menu of a slot machine: info pages with the pay table, game over and tournament over panels.
// The component is active while a panel is open (the machines read isActiveAndEnabled as "menu is open").
public class CMenuInfo : MonoBehaviour
{
    public GameObject           InfoPanel;
    public GameObject[]         InfoPages;
    public CPayTableInfo        PayTableInfo;

    public GameObject           GameOverPanel;

    public GameObject           TournamentOverPanel;
    public TextMeshProUGUI      TournamentScoreText;

    public Button               CloseButton;
    public Button               NextPageButton;
    public Button               PrevPageButton;
    public Button               LobbyButton;
    public Button               FreeCreditsButton;
    public Button               TournamentsButton;

    /// <summary>
    /// Set only by Init; every button handler goes through it, so Init must run before any click.
    /// </summary>
    private CSlotMachineBase    m_SlotMachine;
    private int                 m_PageIndex;

    public void Init(CSlotMachineBase _SlotMachine)
    {
        m_SlotMachine           = _SlotMachine;

        CloseButton.onClick.AddListener(Hide);
        // The lambdas read m_PageIndex at click time, so they always step from the page currently
        // shown.
        NextPageButton.onClick.AddListener(() => ShowPage(m_PageIndex + 1));
        PrevPageButton.onClick.AddListener(() => ShowPage(m_PageIndex - 1));
        LobbyButton.onClick.AddListener(OnLobbyButtonClick);
        FreeCreditsButton.onClick.AddListener(OnFreeCreditsButtonClick);
        TournamentsButton.onClick.AddListener(OnTournamentsButtonClick);

        // Init ends hidden; a Show method has to be called to open the menu.
        Hide();
    }

    public CPayTableInfo GetPayTableInfo()
    {
        return PayTableInfo;
    }

    public void ShowInfoMenu()
    {
        ShowPanel(InfoPanel);
        ShowPage(0);
    }

    public void ShowGameOverMenu()
    {
        ShowPanel(GameOverPanel);
    }

    public void ShowTournamentOverMenu(int _Score)
    {
        ShowPanel(TournamentOverPanel);
        TournamentScoreText.text = _Score.ToString();
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    private void ShowPanel(GameObject _Panel)
    {
        gameObject.SetActive(true);

        // Each panel compares itself with the argument, so an object that is none of the three
        // leaves all panels hidden while the menu itself is on.
        InfoPanel.SetActive(_Panel == InfoPanel);
        GameOverPanel.SetActive(_Panel == GameOverPanel);
        TournamentOverPanel.SetActive(_Panel == TournamentOverPanel);

        // the info can be closed; a game over leaves the game; a finished tournament goes back to the tournaments
        bool IsInfo             = _Panel == InfoPanel;
        bool IsTournamentOver   = _Panel == TournamentOverPanel;

        CloseButton.gameObject.SetActive(IsInfo);
        // The page buttons appear only on the info panel, and only with at least two pages to move
        // between.
        NextPageButton.gameObject.SetActive(IsInfo && InfoPages.Length > 1);
        PrevPageButton.gameObject.SetActive(IsInfo && InfoPages.Length > 1);
        LobbyButton.gameObject.SetActive(!IsTournamentOver);
        FreeCreditsButton.gameObject.SetActive(!IsTournamentOver);
        TournamentsButton.gameObject.SetActive(IsInfo || IsTournamentOver);
    }

    private void ShowPage(int _Index)
    {
        // Adding Length before the modulo lets index -1 wrap to the last page: with 3 pages, -1
        // gives (-1+3)%3 = 2, and 3 gives 0. With an empty InfoPages the modulo divides by zero
        // and throws.
        m_PageIndex = (_Index + InfoPages.Length) % InfoPages.Length;

        for (int i = 0; i < InfoPages.Length; ++i)
        {
            InfoPages[i].SetActive(i == m_PageIndex);
        }
    }

    private void OnLobbyButtonClick()
    {
        // The state is saved first, before the machine is asked to leave the slot.
        m_SlotMachine.SavePlayerStates();
        m_SlotMachine.ExitToLobby();
    }

    private void OnFreeCreditsButtonClick()
    {
        m_SlotMachine.SavePlayerStates();
        m_SlotMachine.ExitToFreeCredits();
    }

    private void OnTournamentsButtonClick()
    {
        // leaving a finished tournament ends the tournament mode
        if (TournamentOverPanel.activeSelf)
        {
            // This is the key MenuControllerScript sets to true when starting a tournament run and
            // to false for a normal slot.
            ObscuredPrefs.SetBool("IsTournamentActive", false);
            ObscuredPrefs.Save();
        }
        else
        {
            m_SlotMachine.SavePlayerStates();
        }

        m_SlotMachine.ExitToTournaments();
    }
}
