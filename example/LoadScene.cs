/*
 * Builds the start-up scene in code and wakes it in the order Unity would. Objects are built while
 * inactive, and their private serialized fields are filled by reflection through Set and Get. Main
 * is woken first, then the start-up screen. The loader prefab is registered before anything is
 * built, and the library is loaded before the ability icons are read from it. Child, Set and
 * OpenCloseAnimator are public, so other builders can reuse them.
 */
using System.Collections.Generic;
using System.Reflection;
using Garmerel.Uniswf;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The first scene, LoadScene, as the Unity player would deserialize it (the scene file is not
    /// in the repository): the Main object with its managers, and the start-up screen. Serialized
    /// fields are set before the objects wake, as Unity does.
    /// </summary>
    public static class LoadScene
    {
        public const string NAME = "LoadScene";

        /// <summary>
        /// Builds the scene and wakes it: Main first, then the start-up screen.
        /// </summary>
        public static Main Build()
        {
            // Registered first, so GUI/Loader already exists when any object below wakes.
            AddLoaderPrefab();

            var mainObject = new GameObject("Main");
            // Main stays inactive until every field is set. Children that Child creates under it
            // are then inactive in the hierarchy too, so no Awake runs before the line that
            // activates Main.
            mainObject.SetActive(false);
            var main = mainObject.AddComponent<Main>();

            var libraryManager = Child<LibraryManager>(mainObject, "LibraryManager");
            // The platform is a private field, so it is set through reflection like the other
            // serialized fields.
            Set(libraryManager, "platform", LibraryManager.PlatformType.and);
            // The library the scene holds in jsonContainer, fetched from the library server.
            libraryManager.Load();

            var sound = Child<SoundView>(mainObject, "Sound");
            // Both audio sources sit on child objects of Sound, not on Sound itself.
            Set(sound, "MusicSource", Child<AudioSource>(sound.gameObject, "Music"));
            Set(sound, "EffectSource", Child<AudioSource>(sound.gameObject, "Effects"));

            var fade = Child<FadingScene>(mainObject, "Fade");
            Set(fade, "canvas", fade.gameObject.AddComponent<Canvas>());
            // The new GameObject starts at the root, so it is read back from the field on the next
            // line to parent it under Fade.
            Set(fade, "loaderBg", new GameObject("LoaderBg"));
            ((GameObject)Get(fade, "loaderBg")).transform.SetParent(fade.transform, false);

            Set(main, "logManager", Child<Log.LogManager>(mainObject, "LogManager"));
            Set(main, "debugLogger", Child<DebugLogger>(mainObject, "DebugLogger"));
            var sprites = Child<SpriteManager>(mainObject, "SpriteManager");
            // The ability icons the scene holds, as blank sprites (the art is not in the repository).
            var icons = new List<Sprite>();
            // This needs libraryManager.Load to have filled jsonContainer; an empty container
            // throws here. Each icon becomes a blank Sprite named after its title, in the
            // library's order.
            foreach (var icon in libraryManager.jsonContainer[0].response.modificatorIcon)
                icons.Add(new Sprite { name = icon.title });
            Set(sprites, "specialIcon", icons.ToArray());
            Set(main, "sprites", sprites);
            Set(main, "prefabs", Child<PrefabManager>(mainObject, "PrefabManager"));
            Set(main, "libraryManager", libraryManager);
            Set(main, "sound", sound);
            Set(main, "fade", fade);
            // Activating Main wakes Main and all its children, with every field already set.
            mainObject.SetActive(true);

            // The screen is built inactive and switched on only after Main, so its Awake runs once
            // Main is awake.
            BuildLoadScreen().SetActive(true);
            return main;
        }

        /// <summary>
        /// The start-up screen: its views, buttons, texts and bars are blank objects.
        /// </summary>
        private static GameObject BuildLoadScreen()
        {
            var screen = new GameObject("LoadSceneGUIManager");
            screen.SetActive(false);
            screen.AddComponent<Canvas>();
            var manager = screen.AddComponent<LoadSceneGUIManager>();
            Set(manager, "openAnimator", OpenCloseAnimator(screen));
            Set(manager, "topCanvasTransform", Child<Canvas>(screen, "TopCanvas").transform);

            var slots = new List<LoadSceneGUIManager.LoadSavePanel>();
            // Three save slots, SavePanel0 to SavePanel2. Each gets a Title text plus Load and
            // Delete buttons; only the panel and the buttons are stored in the slot.
            for (int i = 0; i < 3; i++)
            {
                var slot = new LoadSceneGUIManager.LoadSavePanel();
                var panel = new GameObject("SavePanel" + i);
                panel.transform.SetParent(screen.transform, false);
                Child<Text>(panel, "Title");
                Set(slot, "panel", panel);
                Set(slot, "loadBtn", Child<Button>(panel, "Load"));
                Set(slot, "deleteBtn", Child<Button>(panel, "Delete"));
                slots.Add(slot);
            }
            // The whole list is assigned at once, so the field's type must accept a List of
            // LoadSavePanel.
            Set(manager, "loadSavePanelList", slots);

            var playView = new GameObject("PlayView");
            playView.transform.SetParent(screen.transform, false);
            var loadView = new GameObject("LoadView");
            loadView.transform.SetParent(screen.transform, false);
            Set(manager, "playView", playView);
            Set(manager, "loadView", loadView);
            Set(manager, "newGameBtn", Child<Button>(playView, "NewGame"));
            Set(manager, "settingsBtn", Child<Button>(playView, "Settings"));
            Set(manager, "loadText", Child<Text>(loadView, "LoadText"));
            Set(manager, "progressBar", Child<Slider>(loadView, "ProgressBar"));
            Set(manager, "switchViewAnim", Child<Animator>(screen, "SwitchView"));
            var disclaimerPanel = new GameObject("Disclaimer");
            disclaimerPanel.transform.SetParent(screen.transform, false);
            Set(manager, "disclaimer", Child<Text>(disclaimerPanel, "Text"));
            return screen;
        }

        /// <summary>
        /// The screens' animator: the Open and Close clips end with the events that tell the
        /// screen its animation finished.
        /// </summary>
        public static Animator OpenCloseAnimator(GameObject screen)
        {
            // The controller maps each state name to a clip; the animator plays these clips for
            // Open and Close.
            var controller = new RuntimeAnimatorController();
            controller.states["Open"] = Clip("OnOpenAnimFinish");
            controller.states["Close"] = Clip("OnCloseAnimFinish");
            var animator = screen.AddComponent<Animator>();
            animator.runtimeAnimatorController = controller;
            return animator;
        }

        private static AnimationClip Clip(string finishEvent)
        {
            // Each clip lasts 0.25 s. Its event sits at the clip's own length, so the named method
            // is called as the clip ends.
            var clip = new AnimationClip { length = 0.25f };
            clip.AddEvent(new AnimationEvent { functionName = finishEvent, time = clip.length });
            return clip;
        }

        /// <summary>
        /// GUI/Loader, the spinner that FadingScene shows while a scene loads.
        /// </summary>
        private static void AddLoaderPrefab()
        {
            var prefab = Resources.CreatePrefab("GUI/Loader");
            var animator = prefab.AddComponent<SimpleUIAnimator>();
            var unitAnimator = prefab.AddComponent<UnitAnimator>();
            // The MovieClipBehaviour goes on the prefab itself and is handed to UnitAnimator,
            // which SimpleUIAnimator then uses as its animator2D.
            Set(unitAnimator, "_movieClipBehaviour", prefab.AddComponent<pumpkin.display.MovieClipBehaviour>());
            Set(animator, "animator2D", unitAnimator);
        }

        public static T Child<T>(GameObject parent, string name) where T : Component
        {
            var child = new GameObject(name);
            // Passing false keeps the child's local position at zero under the parent. Under an
            // inactive parent, the added component's Awake waits until the parent is activated.
            child.transform.SetParent(parent.transform, false);
            return child.AddComponent<T>();
        }

        private static FieldInfo Field(object target, string name)
        {
            // Each type up the chain is searched, because GetField on the derived type does not
            // return private fields declared in base classes.
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null)
                    return field;
            }
            // This fails loudly, naming the type and the field, instead of silently skipping a
            // field whose name does not match.
            throw new System.MissingFieldException(target.GetType().Name, name);
        }

        public static void Set(object target, string name, object value)
        {
            Field(target, name).SetValue(target, value);
        }

        public static object Get(object target, string name)
        {
            return Field(target, name).GetValue(target);
        }
    }
}
