/*
 * Runs the in-game settings and pause panel. Show pauses audio and the app, activates the panel,
 * plays the panel and fade-overlay in animations and disables the settings button. Hide plays the
 * out animations and re-enables the button, but it does not unpause. RestartLevel and QuitLevel
 * unpause before handing control to the room and the app controller, and OnApplicationPause opens
 * the panel directly in its shown state. Animation and state names come from inspector fields, and
 * Start only logs which references or names are missing.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameSettingsMenu : MonoBehaviour
{
    public GameObject m_settingsPanel;
    public Button m_settingsButton;

    [Header("Animation Controllers")]
    public Animator m_fadeOverlayAnimator;
    public Animator m_settingsPanelAnimator;

    [Header("Animations")]
    public string m_panelInAnimationName;
    public string m_panelOutAnimationName;
    public string m_overlayInAnimationName;
    public string m_overlayOutAnimationName;
    public string m_showingStateName;
    public string m_overlayIdleStateName;

    // Use this for initialization
    void Start()
    {
        if (m_settingsPanel == null)
        {
            Debug.LogError("GameSettingsMenu m_settingsPanel not assigned");
        }
        if (m_settingsButton == null)
        {
            Debug.LogError("GameSettingsMenu m_settingsButton not assigned");
        }
        if (m_fadeOverlayAnimator == null)
        {
            Debug.LogError("GameSettingsMenu m_fadeOverlayAnimator not assigned");
        }
        if (m_settingsPanelAnimator == null)
        {
            Debug.LogError("GameSettingsMenu m_settingsPanelAnimator not assigned");
        }
        if (m_panelInAnimationName == string.Empty)
        {
            Debug.LogError("GameSettingsMenu m_panelInAnimationName does not have an animation name set");
        }
        if (m_panelOutAnimationName == string.Empty)
        {
            Debug.LogError("GameSettingsMenu m_panelOutAnimationName does not have an animation name set");
        }
        if (m_overlayInAnimationName == string.Empty)
        {
            Debug.LogError("GameSettingsMenu m_overlayInAnimationName does not have an animation name set");
        }
        if (m_overlayOutAnimationName == string.Empty)
        {
            Debug.LogError("GameSettingsMenu m_overlayOutAnimationName does not have an animation name set");
        }
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void Show()
    {
        PauseGame();

        m_settingsPanel.gameObject.SetActive(true);

        m_settingsPanelAnimator.Play(m_panelInAnimationName);
        m_fadeOverlayAnimator.Play(m_overlayInAnimationName);

        m_settingsButton.interactable = false;
    }

    public void Hide()
    {
        m_settingsPanelAnimator.Play(m_panelOutAnimationName);
        m_fadeOverlayAnimator.Play(m_overlayOutAnimationName);

        m_settingsButton.interactable = true;
    }

    /// <summary>
    /// The panel is hidden at once rather than animated out, and the game is unpaused before the
    /// room restarts.
    /// </summary>
    public void RestartLevel()
    {
        m_fadeOverlayAnimator.Play(m_overlayOutAnimationName);

        UnpauseGame();

        m_settingsPanel.gameObject.SetActive(false);

        Room.Get().RestartRoom();
    }

    /// <summary>
    /// Physics is disabled before unpausing and sounds are killed before returning to the main
    /// menu; unpausing clears the paused flag that Show or OnApplicationPause set.
    /// </summary>
    public void QuitLevel()
    {
        Room.Get().DisablePhysicsComponents();
        UnpauseGame();
        AudioManager.Get().KillAllSounds();

        AppController.Get().ReturnToMainMenu();
    }

    public void PauseGame()
    {
        AudioManager.Get().PauseCurrentlyPlaying();
        AppController.Get().SetPaused(true);
    }

    public void UnpauseGame()
    {
        AudioManager.Get().ResumePausedAudio();
        AppController.Get().SetPaused(false);
    }

    /// <summary>
    /// Unity calls this with true when the app is paused. The panel then jumps straight to its
    /// shown state and the overlay to its idle state instead of playing the in animations, so the
    /// menu is already open when the app resumes.
    /// </summary>
    public void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus == true)
        {
            PauseGame();

            m_settingsPanel.gameObject.SetActive(true);
            m_settingsButton.interactable = false;

            m_settingsPanelAnimator.Play(m_showingStateName);
            m_fadeOverlayAnimator.Play(m_overlayIdleStateName);
        }
    }
}
