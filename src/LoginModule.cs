using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Has no behaviour, as both Unity callbacks are empty.
/// </summary>
public class LoginModule : MonoBehaviour
{
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
