// Stand-in for the XR core utilities: the rig root that holds the VR camera.
namespace Unity.XR.CoreUtils
{
    public class XROrigin : UnityEngine.MonoBehaviour
    {
        public UnityEngine.Camera Camera;
    }
}
