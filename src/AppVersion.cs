/*
 * Shows "Version " followed by the application's version string in the attached text component.
 */
using TMPro;
using UnityEngine;

public class AppVersion : MonoBehaviour
{
    private TMP_Text versionText;

    private void Awake()
    {
        versionText = GetComponent<TMP_Text>();
    }

    void Start()
    {
        versionText.text = "Version " + Application.version;
    }
}
