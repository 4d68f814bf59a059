/*
 * Applies power settings from shared data. At startup it keeps the screen awake if the never-sleep
 * flag is set and sets background running. It then re-applies the background setting whenever the
 * app resumes or regains focus, picking up any change to the data.
 */
using UnityEngine;

public class AppSuspensionManager : MonoBehaviour
{
    [SerializeField] private FileManagersDataSO fileManagersDataSO;
    /// <summary>
    /// Last value written to Application.runInBackground; it starts as false.
    /// </summary>
    private bool isRunInBackgroundEnabled = false;

    private void Start()
    {
        if (fileManagersDataSO.shouldNeverSleepEnabled) Screen.sleepTimeout = SleepTimeout.NeverSleep;
        // Impostiamo shouldRunInBackGroundEnabled usando SetRunInBackground
        SetRunInBackground(fileManagersDataSO.shouldRunInBackGroundEnabled);
    }

    public void SetRunInBackground(bool enable)
    {
        if (isRunInBackgroundEnabled != enable || Application.runInBackground != enable)
        {
            Application.runInBackground = enable;
            isRunInBackgroundEnabled = enable;
        }
    }

    private void OnApplicationPause(bool isPaused)
    {
        if (!isPaused)
        {
            SyncRunInBackground();
        }
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus)
        {
            SyncRunInBackground();
        }
    }

    private void SyncRunInBackground()
    {
        // Only the cached value is compared, so a change made directly to
        // Application.runInBackground is not caught here.
        if (isRunInBackgroundEnabled != fileManagersDataSO.shouldRunInBackGroundEnabled)
        {
            SetRunInBackground(fileManagersDataSO.shouldRunInBackGroundEnabled);
        }
    }
}
