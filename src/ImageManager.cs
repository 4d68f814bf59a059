using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Manages the loading and display of images, both panoramic and standard, within a Unity application.
/// Handles decryption, file I/O operations, and GPU resource management to optimize performance.
/// </summary>
public class ImageManager : MonoBehaviour
{
    #region Public-Fields

    public MeshRenderer panoramicImageMeshRender;

    public GameObject imageQuadInfoPointPrefab;
    public Transform imageInfoPointsContainer;

    public PoolingSystem poolingSystem;

    [HideInInspector]
    public SphereRotator panoramicSphereRotator;

    #endregion

    #region Serialized-Fields

    [SerializeField]
    private SettingsSO settingsSO;
    [SerializeField]
    private FileManagersDataSO fileManagersDataSO;

    #endregion

    #region Private-Fields

    private SceneManager sceneManager;

    #endregion

    #region Awake, Start

    private void Awake()
    {
        // Retrieve the SceneManager component attached to the same GameObject.
        sceneManager = GetComponent<SceneManager>();

    }

    private void Start()
    {
        // Ensure the panoramic image mesh renderer is active.
        if (!panoramicImageMeshRender.gameObject.activeInHierarchy)
        {
            panoramicImageMeshRender.gameObject.SetActive(true);
        }

        // Retrieve the SphereRotator component attached to the panoramic image.
        panoramicSphereRotator = panoramicImageMeshRender.GetComponent<SphereRotator>();

        poolingSystem.InitializePool(imageQuadInfoPointPrefab, imageInfoPointsContainer, 1);
    }

    #endregion

    #region Decrypting And InfoPoint

    public async Task LoadAndDisplayImageAsync(string path, CancellationToken token, bool isPanoramic, Vector3 position, bool isMain, bool isRotating)
    {
        if (!isMain)
            token.ThrowIfCancellationRequested();

        byte[] imageBytes = await DecryptFileJpgAsync(path);

        sceneManager.resourcesChanged = true;
        if (!isMain)
            token.ThrowIfCancellationRequested();

        await ShowImageFromBytesAsync(imageBytes, isPanoramic, position, isRotating);

        sceneManager.resourcesChanged = true;
        if (!isMain)
            token.ThrowIfCancellationRequested();

        // Force Unity to unload unused assets
        await Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Decrypts a JPG file asynchronously and loads it into memory.
    /// </summary>
    /// <param name="fileToDecryptPath">The path to the encrypted file.</param>
    /// <returns>A task representing the asynchronous operation, with a byte array of the decrypted data as its result.</returns>
    private async Task<byte[]> DecryptFileJpgAsync(string fileToDecryptPath)
    {
        // Attempts to decrypt the file and return its content as a byte array.
        return await FileDecryptor.DecryptFileToMemoryAsync(fileToDecryptPath, KeyManager.GetDeoffuskedFileKey(), KeyManager.GetDeoffuskedFileIv());
    }

    #endregion

    #region Image Infos 

    /// <summary>
    /// Destroys all image information objects and releases their resources.
    /// </summary>
    public void ReturnAndCleanupImageInfos()
    {
        foreach (Transform child in imageInfoPointsContainer)
        {
            poolingSystem.ReturnObject(imageQuadInfoPointPrefab, child.gameObject);

            ReleaseOldTexture(child.GetComponent<ImageInfoPointController>().quadRenderer.material);
        }
    }

    /// <summary>
    /// Releases the texture resources associated with a given material.
    /// </summary>
    /// <param name="material">The material whose texture resources are to be released.</param>
    private void ReleaseOldTexture(Material material)
    {
        if (material.mainTexture != null)
        {
            material.mainTexture = null;
        }
    }

    /// <summary>
    /// Displays an image from a byte array, either as a panoramic image or an info point.
    /// </summary>
    /// <param name="imageData">Byte array containing the image data.</param>
    /// <param name="isPanoramic">Determines if the image is panoramic.</param>
    /// <param name="position">Position for non-panoramic images.</param>
    /// <param name="isRotating">Applies to panoramic images to determine rotation.</param>
    /// <returns>A task that represents the asynchronous operation of displaying the image.</returns>
    public async Task ShowImageFromBytesAsync(byte[] imageData, bool isPanoramic, Vector3 position, bool isRotating)
    {
        // Exit if the image data is null or the data array is empty
        if (imageData == null || imageData.Length == 0 || GenericUtilities.isAppClosing)
        {
            return;
        }

        // Define a temporary folder path for storing cached image files.
        string tempFolder = Path.Combine(Application.temporaryCachePath, "TempImages");

        // Check if the temporary directory exists, and create it if it does not.
        if (!Directory.Exists(tempFolder))
        {
            Directory.CreateDirectory(tempFolder);
        }

        // Generate a unique filename for the image using a GUID and save it with a .jpg extension.
        string tempFilename = Guid.NewGuid().ToString() + ".jpg";
        string tempFilePath = Path.Combine(tempFolder, tempFilename);

        // Defines dynamic chunk size: 1 MB per iteration
        int chunkSize = 1048576;

        // Write the image data to a temporary file asynchronously in a structured chunk.
        await FileUtilities.WriteFileInChunksAsync(tempFilePath, imageData, chunkSize);

        // Use a separate method to load the texture from the temporary file.
        Texture2D newTexture = await LoadTextureFromFileAsync(tempFilePath, isPanoramic);

        // Delete the temporary file after loading the texture to clean up.
        if (File.Exists(tempFilePath))
        {
            File.Delete(tempFilePath);
        }

        // If a texture was successfully loaded, apply it to the panoramic image's material.
        if (newTexture != null)
        {
            if (!isPanoramic)
            {
                // Ensure that the ImageQuad is available from the pool, or log a warning if it's null
                var imageInfoPoint = poolingSystem.GetObject(imageQuadInfoPointPrefab);
                if (imageInfoPoint == null)
                {
                    MyDebug.LogWarning("imageQuadInfoPoint is null");
                    return;
                }

                ImageInfoPointController imageInfoPointController = imageInfoPoint.GetComponent<ImageInfoPointController>();

                // Get the Renderer component of the pooled GameObject
                Renderer imageInfoPointRenderer = imageInfoPointController.quadRenderer;

                // Release the old texture before applying the new one, if a texture was already loaded
                ReleaseOldTexture(imageInfoPointRenderer.material);

                // Apply the newly loaded texture to the GameObject's material
                imageInfoPointRenderer.material.mainTexture = newTexture;

                // Calculate the aspect ratio of the texture to adjust the object's dimensions while maintaining it
                float textureAspectRatio = (float)newTexture.width / newTexture.height;

                // Save the original scale of the GameObject to restore it after modifications
                Transform imageInfoPointTransform = imageInfoPointController.quadRenderer.transform.parent;

                // Store the base dimensions from the ScriptableObject
                // Store the initial scale of the object defined in its prefab, ensuring it remains unchanged
                if (imageInfoPointController.initialScale == Vector3.zero)
                {
                    imageInfoPointController.initialScale = imageInfoPointTransform.localScale * fileManagersDataSO.sceneManagerDataSO.infoPointScaleFactorForImage;
                }

                // Restore the initial scale of the object
                imageInfoPointTransform.localScale = imageInfoPointController.initialScale;

                // Adjust the dimensions of the object to maintain the texture's aspect ratio, prioritizing width or height while scaling the other dimension accordingly
                if (textureAspectRatio > 1)
                {
                    // If the texture is wider than tall, adjust the height based on the width
                    float newHeight = imageInfoPointTransform.localScale.x;
                    imageInfoPointTransform.localScale = new Vector3(newHeight, newHeight / textureAspectRatio, 1);
                }
                else
                {
                    // If the texture is taller than wide, adjust the width based on the height
                    float newWidth = imageInfoPointTransform.localScale.y;
                    imageInfoPointTransform.localScale = new Vector3(newWidth * textureAspectRatio, newWidth, 1);
                }

                // Set the image position in the world
                imageInfoPoint.transform.position = position;

                // Direzione dal centro del pianeta verso l'infopoint
                Vector3 direction = imageInfoPoint.transform.position - Vector3.zero;

                // Calcola la rotazione in modo che l'asse "forward" dell'oggetto punti verso la direzione
                imageInfoPoint.transform.rotation = Quaternion.LookRotation(direction);

                ApplyImageSettings(imageInfoPointController);

            }
            else
            {
                if (GenericUtilities.isAppClosing)
                {
                    return;
                }

                // Release the old texture before applying the new one, if a texture was already loaded
                ReleaseOldTexture(panoramicImageMeshRender.sharedMaterial);

                // Apply the newly loaded texture to the material of the panoramic image renderer.
                panoramicImageMeshRender.sharedMaterial.mainTexture = newTexture;

                // Reset the rotation of the sphere to its default state.
                panoramicSphereRotator.ResetRotation();

                // Set whether the sphere should continuously rotate based on the provided parameter.
                panoramicSphereRotator.isRotating = isRotating;
            }
        }

        imageData = null;
    }

    private void ApplyImageSettings(ImageInfoPointController imageInfoPointController)
    {
        imageInfoPointController.dimmingMask.SetOpacity(settingsSO.imageDimmingAlpha);
        imageInfoPointController.dimmingMask.SetColor(settingsSO.imageDimmingColor);
        imageInfoPointController.dimmingMask.SetBrightness(settingsSO.imageDimmingBrightness);
    }

    /// <summary>
    /// Loads a texture from a specified file asynchronously.
    /// </summary>
    /// <param name="filePath">The path to the texture file.</param>
    /// <returns>A task that, when successful, yields the loaded Texture2D.</returns>
    private async Task<Texture2D> LoadTextureFromFileAsync(string filePath, bool isPanoramic)
    {
        // Configure texture loading parameters (disable Mipmaps for panoramic images)
        DownloadedTextureParams textureParams = DownloadedTextureParams.Default;
        if (isPanoramic) textureParams.mipmapChain = false;  // Generates a single resolution level, optimizing memory and reducing visual artifacts during rotation.

        // Initiate a texture download and loading using UnityWebRequest.
        using (UnityWebRequest www = UnityWebRequestTexture.GetTexture("file://" + filePath, textureParams))
        {
            // Send an asynchronous web request to download and load the texture.
            UnityWebRequestAsyncOperation asyncOp = www.SendWebRequest();

            // Yield execution until the download is complete.
            while (!asyncOp.isDone)
            {
                await Task.Yield();
            }

            // Check for errors in the download process and handle accordingly.
            if (www.result != UnityWebRequest.Result.Success)
            {
                MyDebug.LogError("Error loading texture: " + www.error);
                return null;
            }
            else
            {
                // Retrieve the downloaded texture and return it.
                return DownloadHandlerTexture.GetContent(www);
            }
        }
    }
    #endregion
}
