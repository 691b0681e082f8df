/*
 * Drives the game flow: the _talritorsPopup shows first, then the game-over popup serves as a
 * title screen, then the brief popup, whose callback starts a run. During a run, each phase start
 * from the hand controller raises the phase index and gauge speed, while a gauge death or Escape
 * ends the run and returns to the title screen with the reached phase. _isDead starts true, so
 * Escape before the first run quits the application.
 */
using Common.Audio;
using TMPro;
using UnityEngine;

public class GameSceneView : MonoBehaviour
{
    [Header("Popups")]
    [SerializeField]
    private GameOverPopup _gameOverPopup;

    [SerializeField]
    private AutoSkipPopup _talritorsPopup;

    [SerializeField]
    private BriefPopup _briefPopup;

    [Header("Layout")]
    [SerializeField]
    private HandController _handController;

    [SerializeField]
    private GaugeController _gaugeController;

    [SerializeField]
    private TextMeshProUGUI _phaseIndexText;

    [SerializeField]
    private AudioClip m_Theme;

    private int _phaseIndex = 0;
    private bool _isDead = true;

    private void Awake()
    {
   	    Application.targetFrameRate = 60;

        if (_gaugeController != null)
        {
            _gaugeController._onDeath += OnDeath;
        }

        if (_handController != null)
        {
            _handController._onPhaseBegin += OnPhaseBegin;
        }
        
        _gameOverPopup.gameObject.SetActive(false);
        _talritorsPopup.gameObject.SetActive(false);
        _briefPopup.gameObject.SetActive(false);

        AudioManager.Instance.PlayMusic(m_Theme);
    }

	void Start ()
    {
        _talritorsPopup.Display(OnTalritorPopupDone);
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (_isDead)
            {
                Application.Quit();
            }
            else
            {
                // Escape mid-run counts as a death; OnDeath does not use its gauge argument, so
                // null is fine.
                OnDeath(null);
            }
        }
    }

    private void OnTalritorPopupDone()
    {
        DisplayTitleScreen(0, false);
    }

    private void DisplayTitleScreen(int phaseIndex, bool fadeIn)
    {
        _gameOverPopup.Display(fadeIn, phaseIndex, DisplayBriefing);
    }

    private void DisplayBriefing()
    {
        _briefPopup.Display(Begin);
    }

    private void Begin()
    {
       _isDead = false;
       _phaseIndex = 0;
       RefreshPhaseIndex();

       _handController?.Initialize();
       _gaugeController.UpdateSpeed(_phaseIndex);
    }

    private void OnDeath(Gauge gauge)
    {
        // A second death report before the next Begin does nothing, so the title screen is shown
        // once per run.
        if (!_isDead)
        {
            _isDead = true;

            _gaugeController.Pause(true);
            _handController.OnDead();

            DisplayTitleScreen(_phaseIndex, true);
        }
    }

    private void OnPhaseBegin()
    {
        _phaseIndex += 1;
        RefreshPhaseIndex();
        _gaugeController.UpdateSpeed(_phaseIndex);
    }

    private void RefreshPhaseIndex()
    {
        if (_phaseIndexText != null)
        {
            // The display is one-based: index 0 shows PHASE 1.
            _phaseIndexText.text = "PHASE " + (_phaseIndex + 1);
        }
    }
}
