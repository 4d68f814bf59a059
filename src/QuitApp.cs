/*
 * Opens the shared message panel with a quit confirmation and passes a callback that calls the
 * SceneManager's QuitApp only when the user answers yes.
 */
using UnityEngine;

public class QuitApp : MonoBehaviour
{
    [SerializeField]
    private SceneManager sceneManager;
    [SerializeField]
    private MessagePanel messagePanel;
    [SerializeField]
    private string message = "Are you sure you want to close the app and end your reading session?";
    public void OpenQuitPanel()
    {
        messagePanel.Show(message, () => sceneManager.QuitApp());
    }
}
