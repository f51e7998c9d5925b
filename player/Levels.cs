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
            { "Splash", () => Root("SplashController").AddComponent<SplashController>() },
        };

        public static void Register()
        {
            Host.Prefabs["Prefabs/Background"] = () =>
            {
                GameObject background = new GameObject("Background");
                background.AddComponent<OpeningBackground>().Egg = Child(background, "Egg").AddComponent<PackedSprite>();
                return background;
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
            Console.WriteLine("player: no debug menu button \"" + label + "\"");
        }

        static GameObject Root(string name) { return new GameObject(name); }

        static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.parent = parent.transform;
            return child;
        }
    }
}
