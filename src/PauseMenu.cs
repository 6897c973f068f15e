/*
 * Runs a level's pause menu, settings and credits panels, win and game-over screens and a play
 * timer through one static instance. Opening the pause menu or either end screen sets
 * Time.timeScale to 0 and hides the gameplay cursor; resuming or restarting sets it back to 1. The
 * timer runs from Awake until an end screen stops it, and that screen shows the formatted time.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public class PauseMenu : MonoBehaviour
{
    public GameObject settings;
    public GameObject credits;
    public GameObject pauseMenuUI;
    [SerializeField] private GameObject gameOverScreen;
    [SerializeField] private TMP_Text gameOverText;
    [SerializeField] private TMP_Text timerTextWin;
    [SerializeField] private TMP_Text timerTextLoss;
    [SerializeField] private GameObject winScreen;
    public static PauseMenu Instance { get; private set; }
    private BadIdea completedIdea;
    private float elapsedTime = 0f;
    private bool timerRunning = false;

    private void Awake()
    {
        // A second PauseMenu destroys its whole GameObject, leaving the first one as Instance.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        if (gameOverScreen != null)
            gameOverScreen.SetActive(false);
        if (winScreen != null)
            winScreen.SetActive(false);
        elapsedTime = 0f;
        timerRunning = true;
    }

    void Update()
    {
        if (timerRunning)
        {
            // Time.deltaTime is scaled by timeScale, so the timer does not advance while the game
            // is paused.
            elapsedTime += Time.deltaTime;
        }
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape closes settings first. Only with settings closed, and while the timer runs
            // (no end screen shown), does it toggle the pause menu.
            if (settings.activeSelf)
            {
                settings.SetActive(false);
                return;
            }
            if (timerRunning)
                PauseGame();
        }
    }

    public void PauseGame()
    {
        if (pauseMenuUI.activeSelf)
        {
            pauseMenuUI.SetActive(false);
            Time.timeScale = 1f;
            Cursor.Instance?.SetGameplayCursorVisible(true);
        }
        else
        {
            Time.timeScale = 0f;
            pauseMenuUI.SetActive(true);
            Cursor.Instance?.SetGameplayCursorVisible(false);
        }
    }

    public void QuitGame()
    {
        Application.Quit();
    }

    public void RestartLevel()
    {
        // timeScale is global and survives scene loads, so without this reset the reloaded level
        // would start frozen.
        Time.timeScale = 1f;
        Cursor.Instance?.SetGameplayCursorVisible(true);
        int currentSceneIndex = SceneManager.GetActiveScene().buildIndex;
        SceneManager.LoadScene(currentSceneIndex);
    }
    
    public void ShowGameOverScreen(BadIdea idea)
    {
        completedIdea = idea;
        timerRunning = false;
        Time.timeScale = 0f;
        // completedIdea must be non-null, because its report text is read directly.
        gameOverText.text = completedIdea.causeOfDeathReport;
        string finalTime = FormatTime(elapsedTime);
        timerTextLoss.text = "It took Arthur only \n" + finalTime;
        if (gameOverScreen != null)
            gameOverScreen.SetActive(true);
        Cursor.Instance?.SetGameplayCursorVisible(false);
    }

    public void ShowWinScreen()
    {
        timerRunning = false;
        Time.timeScale = 0f;
        string finalTime = FormatTime(elapsedTime);
        timerTextWin.text = "In:" + finalTime;
        if (winScreen != null)
            winScreen.SetActive(true);
        Cursor.Instance?.SetGameplayCursorVisible(false);
    }

    private string FormatTime(float timeInSeconds)
    {
        TimeSpan timeSpan = TimeSpan.FromSeconds(timeInSeconds);
        // TotalHours is truncated, so hours can go past 23; for example, 3725.4 seconds gives "1h
        // 2m 5s", and the fraction of a second is dropped.
        return string.Format("{0}h {1}m {2}s", ((int)timeSpan.TotalHours), timeSpan.Minutes, timeSpan.Seconds);
    }

    public void Settings()
    {
        if (settings.activeSelf)
        {
            settings.SetActive(false);
            return;
        }

        settings.SetActive(true);
    }

    public void Credits()
    {
        if (credits.activeSelf)
        {
            credits.SetActive(false);
            return;
        }

        credits.SetActive(true);
    }
}
