// The levels' root objects, as Unity's scenes hold them: one short entry a level, blank placeholders with the
// components and children that the scripts look up, no art. The prefabs that the scripts load are in the same table.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Player
{
    public static class Levels
    {
        public const string First = "Splash";

        // DragonAcademyController's AutoPlay field, which a scene sets in Unity (--autoplay).
        public static bool AutoPlay;

        static readonly Dictionary<string, Action> s_levels = new Dictionary<string, Action>
        {
            { "Splash", () =>
                {
                    Scene("DragonAcademy", app =>
                    {
                        app.AddComponent<DAConnection>();
                        app.AddComponent<AudioClipRegistry>();
                        app.AddComponent<GlobalAudio>();
                        app.AddComponent<DragonAcademyController>().AutoPlay = AutoPlay;
                    });
                    Root("SplashController").AddComponent<SplashController>();
                } },
            { "Launch", () => Scene("LaunchController", launch =>
                {
                    launch.AddComponent<LaunchController>();
                    Child(launch, "Message").AddComponent<SpriteText>();
                }) },
            { "Transition", () => { } },
        };

        public static void Register()
        {
            Host.Prefabs["Prefabs/Background"] = () =>
            {
                GameObject background = new GameObject("Background");
                background.AddComponent<OpeningBackground>().Egg = Child(background, "Egg").AddComponent<PackedSprite>();
                return background;
            };
            Host.Prefabs["Prefabs/SceneTransition"] = () =>
            {
                GameObject transition = new GameObject("SceneTransition");
                Child(transition, "Camera").AddComponent<Camera>();
                SceneTransition script = transition.AddComponent<SceneTransition>();
                script.EggFrames = new[] { Child(transition, "Egg0"), Child(transition, "Egg1") };
                script.Background = Child(transition, "Background").AddComponent<Sprite>();
                return transition;
            };
        }

        public static bool Build(string level)
        {
            if (!s_levels.TryGetValue(level, out Action build)) return false;
            Console.WriteLine("player: level " + level);
            build();
            return true;
        }

        // The player's "choose LABEL" line: presses the debug menu's button of that label.
        public static void Choose(string label)
        {
            if (!ChaosUnity.ProtoUI.ProtoUIManager.Press(label)) Console.WriteLine("player: no debug menu button \"" + label + "\"");
        }

        static GameObject Root(string name) { return new GameObject(name); }

        // A root object as a scene holds it: its components and fields are set before it wakes.
        static GameObject Scene(string name, Action<GameObject> build)
        {
            var root = new GameObject(name);
            root.SetActive(false);
            build(root);
            root.SetActive(true);
            return root;
        }

        static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.parent = parent.transform;
            return child;
        }
    }
}
