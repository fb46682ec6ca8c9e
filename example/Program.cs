using System.Collections.Generic;
using MonstrosDoRio;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Does the host's part: the loader starts the plug-in, the game starts, and the engine runs
    /// frames while a player crafts, casts and plays a round. It prints what the player sees.
    /// Optional argument: a seed for the engine's Random.
    /// </summary>
    public static class Program
    {
        public const float Step = 0.02f;

        public static void Main(string[] args)
        {
            if (args.Length > 0) Random.InitState(int.Parse(args[0]));
            new GameObject("BepInEx_Manager").AddComponent<Plugin>();
            Game.Start();
            Player player = Player.m_localPlayer;
            Engine.RunFrame(Step);

            InventoryGui.instance.Show();
            List<string> shown = new List<string>();
            foreach (Recipe recipe in InventoryGui.instance.m_recipeList) shown.Add(Localization.instance.Localize(recipe.m_item.m_itemData.m_shared.m_name));
            Print("Crafting: " + string.Join(", ", shown));
            InventoryGui.instance.Hide();

            Print("Facing land, click.");
            Click();
            Print("Turn to the water, click.");
            player.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            Click();
            PrintScreen();
            WaitForBite();
            PrintScreen();
            Print("Hold the left button to hook.");
            Engine.Held.Add(KeyCode.Mouse0);
            Engine.RunFrame(Step);
            PrintScreen();
            PlayRound(true);

            Print("Messages: " + string.Join(" | ", MessageHud.instance.m_feed));
            foreach (ItemDrop.ItemData item in player.GetInventory().GetAllItems())
                Print("Bag: " + Localization.instance.Localize(item.m_shared.m_name) + " x" + item.m_stack);
            Print("Fishing skill: " + player.GetSkillFactor(Skills.SkillType.Fishing));
            List<string> left = new List<string>();
            foreach (string name in new[] { "BoiaMonstros", "LinhaMonstros", "PuloMonstros" })
                if (GameObject.Find(name) != null) left.Add(name);
            Print("Left in the scene: " + (left.Count == 0 ? "nothing" : string.Join(", ", left)));
        }

        public static void Click()
        {
            Engine.Held.Add(KeyCode.Mouse0);
            Engine.RunFrame(Step);
            Engine.Held.Remove(KeyCode.Mouse0);
            Engine.RunFrame(Step);
        }

        /// <summary>
        /// Prints the texts that the last OnGUI drew.
        /// </summary>
        private static void PrintScreen()
        {
            List<string> texts = new List<string>();
            foreach (Drawing drawing in Engine.Drawn)
                if (drawing.text != null) texts.Add(drawing.text);
            Print("On screen: " + string.Join(" | ", texts));
        }

        public static bool Shows(string text)
        {
            return Engine.Drawn.Exists(drawing => drawing.text == text);
        }

        /// <summary>
        /// Runs frames until the bite's "!" is drawn, for up to 10 seconds.
        /// </summary>
        public static void WaitForBite()
        {
            for (int i = 0; i < 500 && !Shows("!"); i++) Engine.RunFrame(Step);
        }

        /// <summary>
        /// Plays the minigame while its help is drawn, for up to 100 seconds. To win it holds while
        /// the fish is above the green bar's middle and releases otherwise; to lose it does the
        /// opposite.
        /// </summary>
        public static void PlayRound(bool win)
        {
            for (int i = 0; i < 5000 && Shows("Hold the left button to rise. Release to fall."); i++)
            {
                if (FishAboveBar() == win) Engine.Held.Add(KeyCode.Mouse0);
                else Engine.Held.Remove(KeyCode.Mouse0);
                Engine.RunFrame(Step);
            }
            Engine.Held.Remove(KeyCode.Mouse0);
        }

        /// <summary>
        /// True when the fish's square, the last box drawn, is above the green bar's middle.
        /// </summary>
        private static bool FishAboveBar()
        {
            List<Drawing> boxes = Engine.Drawn.FindAll(drawing => drawing.text == null);
            Rect fish = boxes[boxes.Count - 1].rect;
            Rect green = boxes.Find(box => box.color.r == 0.45f && box.color.g == 0.78f).rect;
            return fish.y + fish.height * 0.5f < green.y + green.height * 0.5f;
        }

        private static void Print(string line)
        {
            System.Console.WriteLine(line);
        }
    }
}
