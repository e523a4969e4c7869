/*
 * Pauses and resumes the game by setting Time.timeScale, switching the UI screen and raising
 * OnPaused or OnResume. The m_IsPaused checks make a repeated Pause or Resume call do nothing.
 */
using UnityEngine;

public class ManPauseGame : Singleton.Manager<ManPauseGame> {

    public System.Action OnPaused;
    public System.Action OnResume;

    private bool m_PreviousHUDState;
    private bool m_IsPaused;
    public bool IsPaused
    {
        get
        {
            return m_IsPaused;
        }

        private set
        {
            m_IsPaused = value;
        }
    }

    public bool AllowPause { get; private set; }

    public void Pause() {

        if (!m_IsPaused) {

            m_IsPaused = true;
            // A zero timeScale halts physics and anything driven by scaled Time.deltaTime.
            Time.timeScale = 0f;

            Singleton.Manager<ManUI>.inst.ExitAllScreens();
            Singleton.Manager<ManUI>.inst.GoToScreen(ManUI.ScreenType.Pause);

            if (OnPaused != null) {

                OnPaused();
            }
        }
    }

    public void Resume() {

        if (m_IsPaused) {

            m_IsPaused = false;
            Time.timeScale = 1f;
            Singleton.Manager<ManUI>.inst.GoToScreen(ManUI.ScreenType.GameScreen);

            if (OnResume != null) {

                OnResume();
            }
        }
    }

    public void LockPause(bool lockIt) {

        // This only sets the flag; Pause does not read AllowPause, so callers must check it
        // themselves.
        AllowPause = !lockIt;
    }
}
