/*
 * Main menu button handlers; only HowToPlay acts, loading the tutorial scene by name.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class MenuButtons : MonoBehaviour
{
    public void HowToPlay()
    {
        SceneManager.LoadScene("TutorialScene");
    }

    public void Settings()
    {

    }

    public void Credits()
    {

    }
}
