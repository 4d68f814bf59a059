/*
 * Describes a virtual book as nested serializable data: a model wraps a scene list, and each scene
 * holds its 360 image path, info points, flags, music and text settings.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Priralio.VBook
{
    [System.Serializable]
    public class VBookModel
    {
        public string vbookID = string.Empty;
        public string vbookTitle = string.Empty;
        public int maxSceneNumber;
        /// <summary>
        /// No initializer is given, so a model built with new leaves this null.
        /// </summary>
        public VBookList data;
    }


    [System.Serializable]
    public class VBookList
    {
        public List<VBookScene> vbookScenes = new List<VBookScene>();
    }

    [System.Serializable]
    public class VBookScene
    {
        public int sceneNumber;
        public string sceneTitle = string.Empty;
        public string image360Path = string.Empty;
        public List<VBookInfoPoint> infoPoints = new List<VBookInfoPoint>();
        public bool isRotating;
        public bool avatarMovement;
        /// <summary>
        /// sceneMusic and sceneText have no initializer, so a scene created with new leaves both
        /// null.
        /// </summary>
        public VBookSceneMusic sceneMusic;
        public VBookSceneText sceneText;
    }

    [System.Serializable]
    public class VBookInfoPoint
    {
        /// <summary>
        /// Starts at the origin until a position is assigned.
        /// </summary>
        public Vector3 position = Vector3.zero;
        public string multimediaPath = string.Empty;
    }
    
    [System.Serializable]
    public class VBookSceneMusic
    {
        public bool musicAtStart;
        public bool musicStopAllowed;
        public string musicPath = string.Empty;
    }
    
    [System.Serializable]
    public class VBookSceneText
    {
        public string sceneText = string.Empty;
        public string audioBookPath = string.Empty;
        public string canvasImage = string.Empty;
    }
    
}
