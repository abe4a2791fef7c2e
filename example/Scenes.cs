// The host's scenes and prefabs, built as plain objects: each UI field of a component that is
// still empty gets a child object of its own, named after the field; buttons and toggles get an
// Image and a text child, as Unity's menu makes them.
using System;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

internal static class Scenes
{
    /// <summary>
    /// Each prefab is built like a scene object and then taken out of the scene by
    /// Resources.Register. Those made with Add get their UI fields filled; the others get only the
    /// parts added here.
    /// </summary>
    internal static void RegisterPrefabs()
    {
        Resources.Register("trackListing", Add<TrackListingManager>("trackListing").gameObject);
        GameObject upload = new GameObject("uploadListing");
        Child<TextMeshProUGUI>(upload, "fileName");
        Resources.Register("uploadListing", upload);
        PlayListItem item = Add<PlayListItem>("playListListing");
        item.gameObject.AddComponent<ReorderableListElement>();
        Resources.Register("playListListing", item.gameObject);
        PlayListTrack track = Add<PlayListTrack>("playListTrack");
        track.gameObject.AddComponent<ReorderableListElement>();
        Resources.Register("playListTrack", track.gameObject);
        GameObject playerTrack = new GameObject("playerTrack");
        Decorate(playerTrack.AddComponent<Button>());
        Resources.Register("playerTrack", playerTrack);
        // A texture, not an object: Register only names it and stores it.
        Resources.Register("cursorHand", new Texture2D(32, 32));
    }

    /// <summary>
    /// Runs on each scene load. Every scene gets a new EventSystem. The preloader gets only
    /// PreLoader, and every other scene, unknown names included, gets Navigation and
    /// FileSystemManager before its own objects.
    /// </summary>
    internal static void Build(string scene)
    {
        Add<EventSystem>("EventSystem");
        if (scene == "preloader")
        {
            Add<PreLoader>("PreLoader");
            return;
        }
        // Navigation starts first, so that an expired account's upgrade button stays shown.
        Navigation navigation = Add<Navigation>("Navigation");
        // Made bare rather than with Add, so its fonts and upgradeButton are set before Fill; Fill
        // skips fields already set, so the upgrade button stays Navigation's instead of becoming a
        // new child.
        FileSystemManager files = new GameObject("FileSystemManager").AddComponent<FileSystemManager>();
        files.fonts = new[] { Named(new TMP_FontAsset(), "LiberationSans SDF"), Named(new TMP_FontAsset(), "Bebas SDF") };
        files.upgradeButton = navigation.upGrade;
        Fill(files);
        switch (scene)
        {
            case "settings":
                Ranged(Add<SettingsLoader>("SettingsLoader").fontSizeSlider, 10, 100);
                Add<AccountSettings>("AccountSettings").loginPanel.SetActive(false);
                Add<GeneralSubChecker>("GeneralSubChecker");
                break;
            case "tracks":
                BuildTracks();
                break;
            case "playlists":
                BuildPlaylists();
                break;
            case "player":
                BuildPlayer();
                break;
            case "upgrade":
                Add<IOSNEWSubChecker>("IOSNEWSubChecker");
                break;
            case "samples":
                BuildSamples();
                break;
        }
    }

    private static void BuildTracks()
    {
        // The editor, the WYSIWYG component, the tracks manager and the finder share one lyrics
        // input field and one panel. Each is assigned before that component's Fill, so Fill does
        // not give it a child of its own. The editor starts inactive.
        LyricsEditor editor = Add<LyricsEditor>("LyricsEditor");
        MyWysiwyg wysiwyg = editor.gameObject.AddComponent<MyWysiwyg>();
        wysiwyg.inputField = editor.lyricsInputField;
        Fill(wysiwyg);
        editor.gameObject.SetActive(false);
        TracksManager tracks = new GameObject("TracksManager").AddComponent<TracksManager>();
        tracks.lyricsPanel = editor.gameObject;
        Fill(tracks);
        LyricsFinder finder = new GameObject("LyricsFinder").AddComponent<LyricsFinder>();
        finder.actualLyricsField = editor.lyricsInputField;
        finder.loadingGif = Child<Image>(finder.gameObject, "loadingGif").gameObject;
        GIFAnimator gif = finder.loadingGif.AddComponent<GIFAnimator>();
        gif.frames = Enumerable.Range(1, 4).Select(i => Named(new Sprite(), "frame " + i)).ToArray();
        finder.loadingGif.SetActive(false);
        Fill(finder);
        Add<AudioImporter>("AudioImporter").unzippingPanel.SetActive(false);
        Add<ImportManager>("ImportManager");
    }

    private static void BuildPlaylists()
    {
        // The three list fields are set before Fill, so each is the Content of a reorderable
        // scroll view rather than a bare child. The popup, a CanvasGroup that Fill creates, starts
        // see-through, not interactable and not blocking raycasts.
        PlaylistManager manager = new GameObject("PlaylistManager").AddComponent<PlaylistManager>();
        manager.playlistPanel = List(manager.gameObject, "playlistPanel", true);
        manager.availableList = List(manager.gameObject, "availableList", false);
        manager.actualPlaylist = List(manager.gameObject, "actualPlaylist", false);
        Fill(manager);
        manager.popup.alpha = 0;
        manager.popup.interactable = false;
        manager.popup.blocksRaycasts = false;
        Add<PresentIist>("PresentIist").gameObject.SetActive(false);
    }

    /// <summary>The Content of its own ScrollRect + ReorderableList, whose DropHandler listens to
    /// its OnElementDropped.</summary>
    private static GameObject List(GameObject parent, string name, bool playlists)
    {
        ScrollRect scroll = Child<ScrollRect>(parent, name + " Scroll View");
        Decorate(scroll);
        // The Content is named after the field so a command can reach it by that name, e.g. "drag
        // x availableList 2", whose GetComponentInParent then finds the list on the scroll view.
        scroll.content.gameObject.name = name;
        ReorderableList list = scroll.gameObject.AddComponent<ReorderableList>();
        DropHandler drop = scroll.gameObject.AddComponent<DropHandler>();
        // The playlist panel accepts playlist items, and the two track lists accept playlist
        // tracks.
        drop.allowPlayListItem = playlists;
        drop.allowPlayListTrack = !playlists;
        // Drops the list reports reach the handler only through this listener.
        list.OnElementDropped.AddListener(drop.HandleOnElementDropped);
        return scroll.content.gameObject;
    }

    private static void BuildPlayer()
    {
        // Built by hand so the audio source, beat bar, lyrics display with its CanvasGroup,
        // settings panel and auto-play counter are in place before Fill fills the rest. The font
        // size slider gets its 10 to 100 range only after Fill.
        GameObject go = new GameObject("Player");
        AudioSource source = go.AddComponent<AudioSource>();
        Player player = go.AddComponent<Player>();
        player.audioPlayer = source;
        player.beatBarImage = (RectTransform)Child<Image>(go, "beatBarImage").transform;
        player.lyricsDisplay = Child<TMP_InputField>(go, "lyricsDisplay");
        player.lyricsDisplay.gameObject.AddComponent<CanvasGroup>();
        player.settingsPanel = Child<CanvasGroup>(go, "settingsPanel").gameObject;
        player.autoPlayCounter = new GameObject("autoPlayCounter");
        player.autoPlayCounter.transform.SetParent(go.transform, false);
        Child<TextMeshProUGUI>(player.autoPlayCounter, "Text");
        Fill(player);
        Ranged(player.fontSizeSlider, 10, 100);
    }

    private static void BuildSamples()
    {
        Add<CanvasSampleOpenFileText>("Open File Text");
        Add<CanvasSampleOpenFileTextMultiple>("Open File Text Multiple");
        Add<CanvasSampleOpenFileImage>("Open File Image");
        Add<CanvasSampleSaveFileText>("Save File Text");
        Add<CanvasSampleSaveFileImage>("Save File Image");
        DropdownSample sample = Add<DropdownSample>("DropdownSample");
        // The dropdown is a private field, read by reflection, and starts at value -1.
        TMP_Dropdown placeholder = (TMP_Dropdown)typeof(DropdownSample).GetField("dropdownWithPlaceholder", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(sample);
        placeholder.value = -1;
        Decorate(Add<MouseOverButton>("MouseOverButton").gameObject.AddComponent<Button>());
        // Added bare: no Decorate and no Fill.
        new GameObject("Accordion").AddComponent<Accordion>();
    }

    private static T Named<T>(T obj, string name) where T : UnityEngine.Object
    {
        obj.name = name;
        return obj;
    }

    private static void Ranged(Slider slider, float min, float max)
    {
        slider.minValue = min;
        slider.maxValue = max;
    }

    /// <summary>A new object with the component, its required components and its UI fields.</summary>
    private static T Add<T>(string name) where T : Component
    {
        T component = new GameObject(name).AddComponent<T>();
        foreach (Component c in component.gameObject.components.ToList())
        {
            Decorate(c);
        }
        Fill(component);
        return component;
    }

    /// <summary>
    /// The child keeps its local placement under the parent and is decorated but not filled.
    /// </summary>
    private static T Child<T>(GameObject parent, string name) where T : Component
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        T component = go.AddComponent<T>();
        Decorate(component);
        return component;
    }

    /// <summary>What Unity's menu adds to a control: an Image and a text child for buttons and
    /// toggles, the text of an input field, the content of a scroll view.</summary>
    private static void Decorate(Component c)
    {
        // Buttons and toggles keep an Image they already have and always get a new Text child
        // showing the object's name, so a button made for the field upGrade reads "upGrade".
        if (c is Button || c is Toggle)
        {
            if (c.GetComponent<Image>() == null)
            {
                c.gameObject.AddComponent<Image>();
            }
            Child<TextMeshProUGUI>(c.gameObject, "Text").text = c.gameObject.name;
        }
        else if (c is TMP_InputField input && input.textComponent == null)
        {
            input.textComponent = Child<TextMeshProUGUI>(c.gameObject, "Text");
        }
        else if (c is ScrollRect scroll && scroll.content == null)
        {
            c.gameObject.AddComponent<Image>();
            scroll.content = (RectTransform)new GameObject("Content").transform;
            scroll.content.SetParent(c.transform, false);
        }
    }

    /// <summary>Each still-empty serialized field of a UI type gets a child named after it.</summary>
    private static void Fill(Component component)
    {
        foreach (FieldInfo field in Engine.SerializedFields(component.GetType()))
        {
            Type type = field.FieldType;
            object value = field.GetValue(component);
            if (value is UnityEngine.Object obj && obj)
            {
                continue;
            }
            if (type == typeof(GameObject))
            {
                GameObject go = new GameObject(field.Name);
                go.transform.SetParent(component.transform, false);
                field.SetValue(component, go);
            }
            else if (typeof(Transform).IsAssignableFrom(type))
            {
                GameObject go = new GameObject(field.Name);
                go.transform.SetParent(component.transform, false);
                field.SetValue(component, go.transform);
            }
            else if (typeof(Component).IsAssignableFrom(type) && type.Assembly == typeof(GameObject).Assembly)
            {
                GameObject go = new GameObject(field.Name);
                go.transform.SetParent(component.transform, false);
                Component added = go.AddComponent(type);
                Decorate(added);
                field.SetValue(component, added);
            }
        }
    }
}
