using TMPro;

using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Registers methodToCall for submission of the sibling TMP input field.
/// </summary>
[RequireComponent(typeof(TMP_InputField))]
public class SubmitInputfield : MonoBehaviour
{
    [SerializeField] FileManagersDataSO fileManagersDataSO;
    public UnityEvent<string> methodToCall;
    TMP_InputField inputField;

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        // On VR nothing is registered and inputField is left unassigned.
        if(fileManagersDataSO.currentPlatform == AppPlatform.isVr)
            return;
        inputField = GetComponent<TMP_InputField>();
        GenericUtilities.OnSubmitInputFieldTMP(inputField, methodToCall);
    }
}
