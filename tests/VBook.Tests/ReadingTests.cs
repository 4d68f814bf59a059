/*
 * Exercises the reading view by loading a fixed three-scene book straight into the SceneManager,
 * then clicking through scenes, the eye and settings buttons, audio, images and video. Open is
 * shared with MovementTests. It fills the manager's book, record and path fields, points every
 * path at an "alice" folder under Persistent, and returns only after the scene log reports scene 1
 * loaded. Audio, image and video code is fed synthetic byte arrays or files, so only the app's
 * handling of them is checked.
 */
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Priralio.VBook;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>A parsed book handed to SceneManager, as VboInitializer does once a book is decrypted.</summary>
[Collection("app")]
public class ReadingTests
{
    /// <summary>
    /// Scene 1 has text and a hex-colour background. Scene 2 has empty text, an image name and
    /// movement on. Scene 3 has text and an audiobook path but no background or avatarMovement
    /// field.
    /// </summary>
    const string Book = @"{ ""vbookID"": ""b1"", ""vbookTitle"": ""Alice"", ""maxSceneNumber"": 3, ""data"": { ""vbookScenes"": [
        { ""sceneNumber"": 1, ""sceneTitle"": ""Down the Rabbit-Hole"", ""avatarMovement"": false, ""sceneText"": { ""sceneText"": ""Alice was beginning to get very tired."", ""canvasImage"": ""#336699"" } },
        { ""sceneNumber"": 2, ""sceneTitle"": ""The Pool of Tears"", ""avatarMovement"": true, ""sceneText"": { ""sceneText"": """", ""canvasImage"": ""Image1"" } },
        { ""sceneNumber"": 3, ""sceneTitle"": ""A Caucus-Race"", ""sceneText"": { ""sceneText"": ""They were indeed a queer-looking party."", ""audioBookPath"": ""Scene3/audiobook.mp3"" } } ] } }";

    readonly Service service;
    public ReadingTests(Service service) { this.service = service; }

    internal static SceneManager Open(App app)
    {
        var scene = app.Find("VbookManager").GetComponent<SceneManager>();
        var folder = Directory.CreateDirectory(Path.Combine(app.Persistent, "alice")).FullName;
        scene.vbook = JsonUtility.FromJson<VBookModel>(Book);
        // Both record fields share one VbookInDB with id 101, and all three path fields point at
        // the same folder.
        scene.vbookInDB = scene.currentVboInDB = new VbookInDB { Id = 101, Title = "Alice" };
        scene.extractedFolderPath = scene.extractionJsonPath = scene.previousExtractedVboPath = folder;
        scene.numberOfScenes = scene.vbook.data.vbookScenes.Count;
        scene.vboTitleText.text = scene.vbook.vbookTitle;
        // Waiting on the log lets callers read the first scene's UI as soon as Open returns.
        scene.LoadFirstScene(true);
        app.Until(() => app.Text("SceneLog") == "Scene 1 is fully loaded");
        return scene;
    }

    [Fact]
    public void ScenesShowTextBackgroundAndNavigation()
    {
        using var app = new App(service);
        Open(app);

        Assert.Equal(("Alice was beginning to get very tired.", "1/3", "Down the Rabbit-Hole"), (app.Text("VbookText"), app.Text("SceneNumber"), app.Text("SceneTitle")));
        // #336699 becomes the Background colour 0x33/255, 0x66/255, 0x99/255, that is 0.2, 0.4,
        // 0.6.
        Assert.Equal(new Color(0x33 / 255f, 0x66 / 255f, 0x99 / 255f), app.Get<Image>("Background").color);
        // On the first scene Previous and Home are off, and MoveButton is off because this scene
        // forbids movement.
        Assert.False(app.Get<Button>("PreviousSceneButton").interactable || app.Get<Button>("HomeButton").interactable);
        Assert.False(app.Get<Button>("MoveButton").interactable);

        app.Do("click NextSceneButton");
        app.Until(() => app.Text("SceneLog") == "Scene 2 is fully loaded");
        // Scene 2's empty text hides the text container and disables font sizing. Its canvasImage
        // "Image1" selects canvasTextures[1].
        Assert.False(app.Shown("TextContainer"));
        Assert.False(app.Get<Button>("FontUpButton").interactable);
        Assert.True(app.Get<Button>("MoveButton").interactable);
        Assert.Equal(app.Scene.Appearance.canvasTextures[1], app.Get<Image>("Background").material.mainTexture);

        app.Do("type PageField 3");
        app.Do("submit PageField");
        // Jumping to scene 3 logs a load error, yet its text is still shown. Next is off on the
        // last scene.
        app.Until(() => app.Text("SceneLog") == "An error occured during loding new scene.");
        Assert.Equal("They were indeed a queer-looking party.", app.Text("VbookText"));
        Assert.False(app.Get<Button>("NextSceneButton").interactable);

        app.Do("type PageField 3");
        app.Do("click GoToPageButton");
        // Asking for the page already shown is refused with the range message, and non-numeric
        // input gets its own message.
        Assert.Equal("Choose a number between 1 and 3, different from the current page.", app.Text("SceneLog"));
        app.Do("type PageField x");
        app.Do("submit PageField");
        Assert.Equal("Invalid input. Please enter a numeric page number.", app.Text("SceneLog"));

        // Home returns to scene 1 and its text.
        app.Do("click HomeButton");
        app.Until(() => app.Text("SceneNumber") == "1/3" && app.Text("SceneLog") == "Scene 1 is fully loaded");
        Assert.Equal("Alice was beginning to get very tired.", app.Text("VbookText"));
    }

    [Fact]
    public void EyeButtonCyclesTheReadingPanelAndFontSizeFollowsTheButtons()
    {
        using var app = new App(service);
        Open(app);
        var size = app.Get<TMP_Text>("VbookText").fontSize;
        app.Do("click FontUpButton");
        // One FontUp click raises both the reading text and the preview by one point.
        Assert.Equal((size + 1, size + 1), (app.Get<TMP_Text>("VbookText").fontSize, app.Get<TMP_Text>("FontPreview").fontSize));

        // The eye cycles three states. First the text is hidden, the bottom bar takes the
        // BottomBarUp anchors and the eye ring shows. Then every panel is hidden. Then all come
        // back.
        app.Do("click EyeButton");
        Assert.False(app.Shown("TextContainer"));
        Assert.True(app.Shown("BottomBar") && app.Shown("RingEye"));
        Assert.Equal(app.Get<RectTransform>("BottomBarUp").anchorMin, app.Get<RectTransform>("BottomBar").anchorMin);
        app.Do("click EyeButton");
        Assert.False(app.Shown("BottomBar") || app.Shown("UpperElement") || app.Shown("DimPanel"));
        app.Do("click EyeButton");
        Assert.True(app.Shown("TextContainer") && app.Shown("BottomBar") && app.Shown("DimPanel"));

        // Settings disables the eye and stretches the dim panel over the whole screen. Opening the
        // library on top keeps the eye disabled.
        app.Do("click SettingsButton");
        Assert.False(app.Get<Button>("EyeButton").interactable);
        Assert.Equal(Vector2.one, app.Get<RectTransform>("DimPanel").anchorMax);
        app.Do("click LibraryButton");
        Assert.True(app.Shown("FileBrowserPanel") && app.Shown("SettingsPanel"));
        Assert.False(app.Get<Button>("EyeButton").interactable);
    }

    [Fact]
    public void TextSettingsChangeFontColourAndAutoScroll()
    {
        using var app = new App(service);
        Open(app);
        app.Do("click SettingsButton");
        app.Do("click TextTabButton");
        app.Do("click FontButton");
        app.Do("select Dropdown#1 Roboto SDF");
        Assert.Equal("Roboto SDF", app.Get<TMP_Text>("VbookText").font.name);
        // #59331A becomes about (0.35, 0.2, 0.1): 0x59 is 89/255, 0x33 is 51/255 and 0x1A is
        // 26/255.
        app.Do("select Dropdown#2 #59331A");
        Assert.Equal(new Color(0.35f, 0.2f, 0.1f), app.Get<TMP_Text>("VbookText").color);

        app.Do("click ScrollingButton");
        // While the scrolling settings are shown, the auto-scroll button is inactive.
        Assert.False(app.Find("AutoScrollButton").activeSelf);
        app.Do("slide Scrolling/SliderRow#1/Slider 40");
        app.Do("click SettingsButton");
        var content = app.Get<ScrollRect>("TextScrollView").content;
        // Content 3000 high in a 600-high viewport leaves room to scroll, so 0.3 seconds of auto
        // scroll must raise anchoredPosition.y above 0.
        content.sizeDelta = new Vector2(800, 3000);
        app.Get<ScrollRect>("TextScrollView").viewport.sizeDelta = new Vector2(800, 600);
        app.Do("click AutoScrollButton");
        app.Host.Run(0.3);
        Assert.True(content.anchoredPosition.y > 0);
        Assert.True(app.Shown("AutoScrollOn"));
    }

    [Fact]
    public void AudioPlaysOnlyByItsButtonAndTheAudiobookEndTurnsThePage()
    {
        using var app = new App(service);
        Open(app);
        var audio = app.Find("VbookManager").GetComponent<AudioManager>();
        // Feeds a zero-filled buffer whose length scales with the wanted seconds to the
        // decrypted-audio path for one source. For example, 30 gives 480000 bytes.
        Task Play(AudioSource source, float seconds) => audio.PlayDecryptedAudioAsync(new byte[(int)(16000 * seconds)], source);

        // Loaded music does not start by itself; only MusicButton starts it.
        var music = Play(audio.audioSourceMusic, 30);
        app.Until(() => music.IsCompleted);
        Assert.False(audio.audioSourceMusic.isPlaying);
        Assert.True(audio.musicButton.interactable);
        app.Do("click MusicButton");
        Assert.True(audio.audioSourceMusic.isPlaying);

        // Starting the audiobook by its button opens the player and stops the music.
        var book = Play(audio.audioSourceAudioBook, 0.6f);
        app.Until(() => book.IsCompleted);
        app.Do("click AudiobookButton");
        Assert.True(audio.audioSourceAudioBook.isPlaying && app.Shown("AudioPlayerContainer"));
        Assert.False(audio.audioSourceMusic.isPlaying);

        // Paused for 0.8 seconds, longer than the 0.6-second clip, the scene stays at 1/3. Once
        // resumed, the clip's end turns to scene 2.
        app.Do("click PlayPauseButton");
        app.Host.Run(0.8);
        Assert.Equal("1/3", app.Text("SceneNumber"));
        app.Do("click PlayPauseButton");
        app.Until(() => app.Text("SceneNumber") == "2/3");
    }

    [Fact]
    public void PicturesAreScaledToTheirShapeAndThePanoramaTurns()
    {
        using var app = new App(service);
        Open(app);
        var images = app.Find("VbookManager").GetComponent<ImageManager>();
        // A dimming alpha of 51 is expected back as 51/255 = 0.2 on the quad's _BaseColor.
        app.Scene.Settings.SetImageDimmingAlpha(51);
        // Builds just a PNG signature and IHDR header, writing width and height big-endian in two
        // bytes each. For example, 400 is written as 0x01, 0x90.
        byte[] Png(int width, int height) => new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R',
            0, 0, (byte)(width >> 8), (byte)width, 0, 0, (byte)(height >> 8), (byte)height, 8, 2, 0, 0, 0 };

        // A 400 by 200 picture gives a quad scaled (1, 0.5, 1): width stays 1 and height follows
        // the 2:1 shape. The quad sits at the requested point.
        var point = images.ShowImageFromBytesAsync(Png(400, 200), false, new Vector3(0, 0, 5), false);
        app.Until(() => point.IsCompleted);
        var quad = app.Scene.Find("ImageInfoPoint", true).GetComponent<ImageInfoPointController>();
        Assert.Equal(new Vector3(1, 0.5f, 1), quad.transform.localScale);
        Assert.Equal(new Vector3(0, 0, 5), quad.transform.position);
        Assert.Equal(0.2f, quad.quadRenderer.material.GetColor("_BaseColor").a, 3);

        // The panoramic picture lands on the sphere material at its full 800-pixel width, and the
        // sphere starts turning.
        var panorama = images.ShowImageFromBytesAsync(Png(800, 400), true, Vector3.zero, true);
        app.Until(() => panorama.IsCompleted);
        Assert.Equal(800, images.panoramicImageMeshRender.sharedMaterial.mainTexture.width);
        app.Host.Run(0.2);
        Assert.NotEqual(0f, images.panoramicImageMeshRender.transform.rotation.eulerAngles.y);

        // Moving to the next scene removes the info point and stops the panorama rotation.
        app.Do("click NextSceneButton");
        app.Until(() => app.Text("SceneNumber") == "2/3");
        Assert.False(app.Scene.Find("ImageInfoPoint", true));
        Assert.False(images.panoramicSphereRotator.isRotating);
    }

    [Fact]
    public void VideoPreparesPlaysAndStops()
    {
        using var app = new App(service);
        var video = app.Scene.Find("VideoInfoPoint").GetComponent<VideoController>();
        var clip = Path.Combine(app.Persistent, "clip.mp4");
        File.WriteAllBytes(clip, new byte[125000]);
        video.gameObject.SetActive(true);
        video.videoPlayer.url = "file://" + clip;

        // Toggling starts playback and switches the button to the pause sprite; progress rises
        // while it plays.
        video.ToggleVideoPlayback();
        app.Until(() => video.videoPlayer.isPlaying);
        Assert.Equal(video.pauseSprite, video.imageButtonToggleVideo.sprite);
        app.Host.Run(0.2);
        Assert.True(video.progressBar.value > 0);

        // Stop resets progress to 0 and halts playback. Played again, the clip ends by itself and
        // the button returns to the play sprite.
        video.StopVideo();
        Assert.Equal((0f, false), (video.progressBar.value, video.videoPlayer.isPlaying));
        video.ToggleVideoPlayback();
        app.Until(() => video.videoPlayer.isPlaying);
        app.Until(() => !video.videoPlayer.isPlaying, 3);
        Assert.Equal(video.playSprite, video.imageButtonToggleVideo.sprite);

        // A clip shown from its decrypted bytes plays from its file again after a stop.
        var videos = app.Find("VbookManager").GetComponent<VideoManager>();
        // ShowDecryptedVideoAsync is non-public, so it is invoked by reflection and its result is
        // cast to Task to wait on.
        var show = (Task)typeof(VideoManager).GetMethod("ShowDecryptedVideoAsync", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(videos, new object[] { new byte[125000], new Vector3(0, 0, 5), CancellationToken.None });
        app.Until(() => show.IsCompleted);
        var shown = videos.videoPlayerControllers[0];
        shown.StopVideo();
        shown.ToggleVideoPlayback();
        app.Until(() => shown.videoPlayer.isPlaying, 3);
    }
}
