/*
 * Runs the main menu: Escape closes the credits and settings panels, two buttons toggle those
 * panels, Play loads the next scene in build order and Quit exits the application.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MainMenu : MonoBehaviour
{
    public GameObject credits;
    public GameObject settings;

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (credits.activeSelf) { credits.SetActive(false); }
            if (settings.activeSelf) { settings.SetActive(false); }
        }
    }
    
    public void PlayGame()
    {
        // Loads the scene one build index after the current one, so from index 0 it loads index 1.
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1);
    }

    public void QuitGame()
    {
        Application.Quit();
    }

    public void Credits()
    {
        if (credits.activeSelf) {
            credits.SetActive(false);
            return;
        }
        credits.SetActive(true);
    }

    public void Settings()
    {
        if (settings.activeSelf) {
            settings.SetActive(false);
            return;
        }
        settings.SetActive(true);
    }
}
