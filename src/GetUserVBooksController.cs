/*
 * Fetches one page of the signed-in user's remote books from a web API and keeps the page counter,
 * the navigation buttons and the book list in step with the reply. Next, Previous and Refresh all
 * go through CallGetRemoteUserVbooksWithNewIndex, which clamps and sets currentIndex before
 * GetRemoteUserVbooks posts it from a coroutine. The isCalledApi flag allows one request at a
 * time. previousIndex holds the page to fall back to when a request or the server fails. Replies
 * are stored in the shared RemoteUserVbooksSO, which TokenValidationController reads to redraw the
 * list without a new call.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using TMPro;
using UnityEngine.UI;
using System.Collections.Generic;

public class GetUserVBooksController : MonoBehaviour
{    
    public TMP_Text currentIndexText;
    public CanvasGroup remoteRemoteVbooksBottomUICanvasGroup;

    /// <summary>
    /// Page number, starting at 1, that is sent as the index field; UpdateNavigationControls keeps
    /// it between 1 and the server's lastIndex, or at 1 when lastIndex is below 1.
    /// </summary>
    [HideInInspector]
    public int currentIndex = 1;
    /// <summary>
    /// Page shown before the current request; it is restored when the request fails or the server
    /// answers with a code other than 000 or 002.
    /// </summary>
    private int previousIndex = 1;

    private CanvasGroup fileButtonsContainerCanvasGroup;

    [SerializeField] private APIDataSO apidataSO;
    [SerializeField] private UIAppearanceDataSO uiAppearanceDataSO;
    [SerializeField] private FileManagersDataSO fileManagersDataSO;
    [SerializeField] private ResourceDownloader resourceDownloader;
    [SerializeField] private TMP_Text _errorMessage;
    [SerializeField] private Button nextRemoteFilesButton;
    [SerializeField] private Button previousRemoteFilesButton;
    [SerializeField] private Button refreshRemoteFilesButton;
    [SerializeField] private ScrollRect remoteFileScrollRect;
    
    private LogoutController logoutController;

    private RemoteUserVbooksModel remoteUserVbooksModel;

    private UnityWebRequest _request;
    private WWWForm _form;

    /// <summary>
    /// True from the moment a request starts until its reply arrives, so overlapping requests are
    /// dropped.
    /// </summary>
    private bool isCalledApi = false;

    private void Start()
    {
        logoutController = GetComponent<LogoutController>();
        // Start must run before any request, since SetCanvasGroupsInteractable writes to this
        // group.
        fileButtonsContainerCanvasGroup = resourceDownloader.remoteFileScrollViewContent.GetComponent<CanvasGroup>();
    }

    public void GetRemoteUserVbooks(int userId, string authToken)
    {
        if (isCalledApi)
        {
            return;
        }

        isCalledApi = true;

        // Locks the page buttons and the book buttons until UpdateNavigationControls unlocks them
        // after the reply.
        SetCanvasGroupsInteractable(false);

        // Start the coroutine to handle the request
        StartCoroutine(SendGetRemoteUserVbooksRequest(userId, authToken));
    }

    IEnumerator SendGetRemoteUserVbooksRequest(int userId, string authToken)
    {
        _form = new WWWForm();
        _form.AddField("userId", userId);
        _form.AddField("authToken", authToken);
        // Reads currentIndex when the coroutine runs, which is after
        // CallGetRemoteUserVbooksWithNewIndex has already set it.
        _form.AddField("index", currentIndex);
        _form.AddField("itemsPerPage", apidataSO.itemsPerPageForRemoteVbook);
        _form.AddField("deviceType", fileManagersDataSO.currentPlatform == AppPlatform.isVr ? "visore" : "desktop-mobile"); 

        using (_request = UnityWebRequest.Post(apidataSO.getUserVBooksUrl, _form))
        {
            yield return _request.SendWebRequest();

            // Cleared before the result is handled, so GetTheRightLastPage can start a follow-up
            // request from inside CheckSuccessCondition.
            isCalledApi = false;

            if (_request.result != UnityWebRequest.Result.Success)
            {                
                MyDebug.Log(_request.error);

                if (!_request.error.Equals(string.Empty))
                    UnityLogger.LogWithTimer(_errorMessage, _request.error, uiAppearanceDataSO.errorLogTextColor);

                // Rolls back to the page that was last shown; UpdateNavigationControls then
                // redraws the counter and unlocks the UI.
                currentIndex = previousIndex;
                UpdateNavigationControls(currentIndex);               
            }
            else
            {
                RetrieveModelFromJSON();

                // Set the servers response error message
                SetErrorMessage();

                SaveDataInSO();
                CheckSuccessCondition();
            }
        }
    }

    private void RetrieveModelFromJSON()
    {
        remoteUserVbooksModel = JsonUtility.FromJson<RemoteUserVbooksModel>(_request.downloadHandler.text);
    }

    private void SetErrorMessage()
    {
        // Error message from server
        if (!remoteUserVbooksModel.message.Equals(string.Empty))
            UnityLogger.LogWithTimer(_errorMessage, remoteUserVbooksModel.message, uiAppearanceDataSO.errorLogTextColor);
    }

    private void SaveDataInSO()
    {
        // The asset and responseData below refer to this same data object, so later changes to its
        // books list are seen through both.
        apidataSO.remoteUserVbooksSO.remoteUserVbooksData = remoteUserVbooksModel.data;
    }

    private void CheckSuccessCondition()
    {
        // If token is valid
        if (string.Compare(remoteUserVbooksModel.responseCode, "000") == 0)
        {
            RemoteUserVbooksData responseData = apidataSO.remoteUserVbooksSO.remoteUserVbooksData;

            // If the requests receive a total > 0 and the current index is greater than the last index, reset pagination to the last available page.
            // This ensures the previously selected page is displayed and prevents showing an empty list.
            if (responseData.total > 0 && currentIndex > responseData.lastIndex)
            {
                // Example: currentIndex 5 with lastIndex 3 clamps to 3, and page 3 is requested
                // again.
                GetTheRightLastPage();
            }
            // If the requests receive a total <= 0 and the current index is greater than the last index, reset to the first page.
            else if (currentIndex > responseData.lastIndex)
            {
                // Reached only when total is 0 or less and the page is past lastIndex, for example
                // lastIndex 0 with currentIndex 1; the view falls back to page 1.
                currentIndex = 1;

                // responseData points at the same list, so after this clear GenerateFileButtons
                // receives an empty list.
                if (responseData.books.Count > 0)
                    apidataSO.remoteUserVbooksSO.remoteUserVbooksData.books.Clear();

                // Generate the books buttons
                resourceDownloader.GenerateFileButtons(responseData.books);

                previousIndex = currentIndex;
                UpdateNavigationControls(currentIndex);
            }
            else
            {
                // Generate the books buttons
                resourceDownloader.GenerateFileButtons(responseData.books);

                previousIndex = currentIndex;
                UpdateNavigationControls(currentIndex);
            }
        }
        // If token is invalid
        else if (string.Compare(remoteUserVbooksModel.responseCode, "002") == 0)
        {
            // Code 002 marks the token as no longer accepted, and the user is logged out.
            logoutController.ResetLoginStatus();
        }
        else
        {
            currentIndex = previousIndex;
            UpdateNavigationControls(currentIndex);
        }
    }

    /// <summary>
    /// UpdateNavigationControls clamps currentIndex down to lastIndex, that page becomes the
    /// fallback, and it is requested again; isCalledApi was already cleared, so the new request is
    /// not dropped.
    /// </summary>
    public void GetTheRightLastPage()
    {
        // Update UI Controls
        UpdateNavigationControls(apidataSO.remoteUserVbooksSO.remoteUserVbooksData.lastIndex);

        // Store current index as previous index
        previousIndex = currentIndex;

        CallGetRemoteUserVbooksWithNewIndex(currentIndex);
    }

    public void UpdateNavigationControls(int currentPageIndex)
    {
        int serverMaxIndex = apidataSO.remoteUserVbooksSO.remoteUserVbooksData.lastIndex;
        // A lastIndex of 0 or less still counts as one page, so the counter reads 1/1 rather than
        // 1/0.
        int maxPages = serverMaxIndex >= 1 ? serverMaxIndex : 1;

        // Clamp current page index to valid range
        currentIndex = Math.Clamp(currentPageIndex, 1, maxPages);

        // Update page counter text
        currentIndexText.text = $"{currentIndex}/{maxPages}";

        // Enable/disable navigation buttons
        nextRemoteFilesButton.interactable = currentIndex < maxPages;
        previousRemoteFilesButton.interactable = currentIndex > 1;
        refreshRemoteFilesButton.interactable = true;

        //Reset scroll rect position to the top of the panel
        remoteFileScrollRect.verticalNormalizedPosition = 1;

        // Also runs just before each new request; GetRemoteUserVbooks then locks the groups again.
        SetCanvasGroupsInteractable(true);
    }

    private void VisualizeModelData()
    {
        MyDebug.Log($"[Response: {remoteUserVbooksModel.response}] [Response Code: {remoteUserVbooksModel.responseCode}] [Message: {remoteUserVbooksModel.message}]");

        foreach (RemoteUserVbookBook entry in remoteUserVbooksModel.data.books)
        {
            MyDebug.Log($"[Book ID: {entry.id}] [Project ID: {entry.projectId}] [Title: {entry.title}] [Author: {entry.author}] [URL Cover: {entry.urlCover}] [URL File: {entry.urlFile}] [Size File: {entry.sizeFile}] [Version File: {entry.versionFile}]");
        }
    }
    
    public void NextRemoteFiles()
    {       
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            UnityLogger.LogWithTimer(_errorMessage, "Internet connection unavailable", uiAppearanceDataSO.errorLogTextColor);
            return;
        }

        if (isCalledApi)
        {
            return;
        }

        _errorMessage.text = string.Empty;

        // Store current index
        previousIndex = currentIndex;

        CallGetRemoteUserVbooksWithNewIndex(currentIndex + 1);
    }
    
    public void PreviousRemoteFiles()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            UnityLogger.LogWithTimer(_errorMessage, "Internet connection unavailable", uiAppearanceDataSO.errorLogTextColor);
            return;
        }

        if (isCalledApi)
        {
            return;
        }

        _errorMessage.text = string.Empty;

        // Store current index
        previousIndex = currentIndex;

        CallGetRemoteUserVbooksWithNewIndex(currentIndex - 1);
    }

    public void RefreshRemoteFiles()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            UnityLogger.LogWithTimer(_errorMessage, "Internet connection unavailable", uiAppearanceDataSO.errorLogTextColor);
            return;
        }

        if (isCalledApi)
        {
            return;
        }

        // previousIndex is left as it is, so a failed refresh falls back to the page set by the
        // last navigation or successful load.
        CallGetRemoteUserVbooksWithNewIndex(currentIndex);
    }

    private void CallGetRemoteUserVbooksWithNewIndex(int index)
    {
        // Sets currentIndex to the clamped target first, because the request form reads
        // currentIndex; for example, index 0 from Previous on page 1 becomes 1.
        UpdateNavigationControls(index);

        // Retrieve user ID
        int retrievedUserId = apidataSO.loginDataSO.loginData.userId;

        // Retrieve authentication token
        string retrievedAuthToken = apidataSO.loginDataSO.loginData.authToken;

        // Start the process to retrieve the remote list of books
        GetRemoteUserVbooks(retrievedUserId, retrievedAuthToken);
    }

    private void SetCanvasGroupsInteractable(bool interactable)
    {
        // Each property is written only when its value changes.
        if (remoteRemoteVbooksBottomUICanvasGroup.interactable != interactable)
            remoteRemoteVbooksBottomUICanvasGroup.interactable = interactable;

        if (fileButtonsContainerCanvasGroup.interactable != interactable)
            fileButtonsContainerCanvasGroup.interactable = interactable;
    }

    /// <summary>
    /// TokenValidationController treats an empty index as no page fetched yet, so its next valid
    /// token check loads the list from the server again.
    /// </summary>
    private void OnDestroy()
    {
        //Reset param
        apidataSO.remoteUserVbooksSO.remoteUserVbooksData.index = string.Empty;
    }
}

/// <summary>
/// JsonUtility fills these fields by name, so each name must match its JSON key.
/// </summary>
[Serializable]
public class RemoteUserVbooksModel
{
    public string response;
    public string responseCode;
    public string message;
    public RemoteUserVbooksData data;
}

[Serializable]
public class RemoteUserVbooksData
{
    public List<RemoteUserVbookBook> books;
    public int total;
    /// <summary>
    /// Page index as text; TokenValidationController parses it with Int32.Parse, and OnDestroy
    /// empties it.
    /// </summary>
    public string index;
    /// <summary>
    /// Highest page number the server reports, also used as the page count.
    /// </summary>
    public int lastIndex;
}

[Serializable]
public class RemoteUserVbookBook
{
    public int id;
    public int projectId;
    public string title;
    public string author;
    public string urlCover;
    public string urlFile;
    public string sizeFile;
    public string hashFile;
    public string versionFile = "N/A";
}
