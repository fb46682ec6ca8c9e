/*
 * Drives the fishing plug-in end to end and checks what it does to the game: the settings, the rod
 * recipe, the crafting lists, the cast, the bite, the round and the catch. A new instance is built
 * for each test, so the constructor resets the engine, fixes the seed and starts the game again
 * every time. The helpers cast at water, wait for a bite, hook it and play out the round. Most
 * checks then read the centre message and look up the bobber, line and jump objects by name.
 */
using System.Collections.Generic;
using Example;
using MonstrosDoRio;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test loads the plug-in as the loader does, starts the stand-in game and plays it with
    /// the engine's frames, the mouse and the keys, reading what the player sees. Seed 2 makes the
    /// first prize roll land on a fish. The clicks and the reading of the screen are the start
    /// example's.
    /// </summary>
    public class PluginTests
    {
        private const string NoWater = "There is no water there. Look at the water and release the attack.";
        private readonly Plugin plugin;
        private readonly Player player;

        public PluginTests()
        {
            // Reset comes first so that objects, held keys and messages from an earlier test do
            // not leak into this one. The seed is set before the game starts so that its rolls
            // repeat on every run.
            Engine.Reset();
            Random.InitState(2);
            plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
            Game.Start();
            // The local player is read only after Game.Start has run.
            player = Player.m_localPlayer;
        }

        [Fact]
        public void LoadingBindsTheSettingAndPatchesTheGame()
        {
            // Binding again with a default of false still reads true, which shows that the plug-in
            // already bound this key with true.
            Assert.True(plugin.Config.Bind("General", "Enabled", false, "").Value);
            Assert.Contains(Plugin.Receita, ObjectDB.instance.m_recipes);
        }

        [Fact]
        public void TheRodRecipeIsAddedOrTheGameOneIsUsed()
        {
            Recipe rod = Plugin.Receita;
            Assert.True(rod.m_enabled);
            Assert.Equal("FishingRod", rod.m_item.name);
            Assert.Equal("piece_workbench", rod.m_craftingStation.name);
            // The rod costs eight wood and four resin, listed in that order.
            Assert.Equal(new[] { "Wood 8", "Resin 4" }, System.Array.ConvertAll(rod.m_resources, cost => cost.m_resItem.name + " " + cost.m_amount));
            // The database is copied from one that lacks the rod recipe, yet the copy must still
            // end up with a FishingRod recipe.
            ObjectDB copy = Database(new List<Recipe>());
            copy.CopyOtherDB(Database(ObjectDB.instance.m_recipes.FindAll(recipe => recipe != rod)));
            Assert.Contains(copy.m_recipes, recipe => recipe.m_item.name == "FishingRod");

            // When the game already has a rod recipe that is switched off, waking the database has
            // to enable it and adopt that same object instead of adding a second recipe.
            Recipe given = ScriptableObject.CreateInstance<Recipe>();
            given.m_item = rod.m_item;
            given.m_enabled = false;
            ObjectDB withRod = Database(new List<Recipe> { given });
            // Activating the holder is what first wakes this database.
            withRod.gameObject.SetActive(true);
            Assert.True(given.m_enabled);
            Assert.Same(given, Plugin.Receita);
            Assert.Single(withRod.m_recipes);
        }

        [Fact]
        public void CraftingPutsTheRodFirstForTheLocalPlayerOnly()
        {
            List<Recipe> mine = new List<Recipe>();
            player.GetAvailableRecipes(ref mine);
            // The local player gets the rod first, while any other player gets it last.
            Assert.Same(Plugin.Receita, mine[0]);
            List<Recipe> theirs = new List<Recipe>();
            new GameObject("Other").AddComponent<Player>().GetAvailableRecipes(ref theirs);
            Assert.Same(Plugin.Receita, theirs[theirs.Count - 1]);

            CraftingStation forge = new GameObject("forge").AddComponent<CraftingStation>();
            // A list without the rod gets it put in front, and the rod takes the forge as its
            // station, the one used by the recipe passed in.
            InventoryGui.instance.UpdateRecipeList(new List<Recipe> { MakeRecipe("Torch", forge) });
            Assert.Same(Plugin.Receita, InventoryGui.instance.m_recipeList[0]);
            Assert.Same(forge, Plugin.Receita.m_craftingStation);
            // When the rod is already in the list, it is neither moved nor duplicated.
            InventoryGui.instance.UpdateRecipeList(new List<Recipe> { MakeRecipe("Chitin", forge), Plugin.Receita });
            Assert.Same(Plugin.Receita, InventoryGui.instance.m_recipeList[1]);
        }

        [Fact]
        public void ACastNeedsWaterAndStaminaAndPutsOutTheBobber()
        {
            Program.Click();
            Assert.Equal(NoWater, Center());
            TurnToWater();
            // Four stamina is not enough for a cast. Going from 100 to 95 shows that a cast costs
            // five.
            player.m_stamina = 4f;
            Program.Click();
            Assert.Equal("Not enough stamina to cast.", Center());
            player.m_stamina = 100f;
            Program.Click();
            Assert.Equal(95f, player.m_stamina);
            Assert.NotNull(GameObject.Find("BoiaMonstros"));
            Assert.NotNull(GameObject.Find("LinhaMonstros"));
        }

        [Fact]
        public void ABiteLeftAloneGetsAway()
        {
            Cast();
            WaitForBite();
            Assert.Equal("Bite! Hold the left button.", Center());
            // Over a hundred frames with no button held, the bite runs out.
            for (int i = 0; i < 100; i++) Engine.RunFrame(Program.Step);
            Assert.Equal("Too slow. It got away.", Center());
            AssertSceneCleared();
        }

        [Fact]
        public void AWonRoundPutsTheCatchInTheBag()
        {
            Play(true);
            Assert.Equal("You caught: Pike.", Center());
            // Index 0 holds an item the player already had, so the catch is the next entry.
            Assert.Equal("Fish2", player.GetInventory().GetAllItems()[1].m_dropPrefab.name);
            // A won round raises the skill factor to 0.0115, which is 0.01 more than a lost round
            // gives.
            Assert.Equal(0.0115f, player.GetSkillFactor(Skills.SkillType.Fishing), 5);
            AssertSceneCleared();
        }

        [Fact]
        public void ALostRoundGivesTheSmallRaise()
        {
            Play(false);
            Assert.Equal("Pike got away.", Center());
            Assert.Equal(0.0015f, player.GetSkillFactor(Skills.SkillType.Fishing), 5);
            AssertSceneCleared();
        }

        [Fact]
        public void AFullBagLosesTheCatch()
        {
            // Together with the item already held, these three fill the bag, which is why the
            // count stays at 4 after the catch is lost.
            foreach (string item in new[] { "Wood", "Resin", "Hammer" }) player.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab(item), 1);
            Play(true);
            Assert.Equal("Bag is full. It got away with the catch.", Center());
            Assert.Equal(4, player.GetInventory().GetAllItems().Count);
            // A catch lost to a full bag gives no raise at all, not even the small one.
            Assert.Equal(0f, player.GetSkillFactor(Skills.SkillType.Fishing));
        }

        [Theory]
        [InlineData("Escape", "You reeled the line in.")]
        [InlineData("Inventory", "The line went slack.")]
        [InlineData("Console", "The line went slack.")]
        [InlineData("Rod away", "Put the rod away.")]
        [InlineData("Disabled", null)]
        public void EndingARoundClearsTheScene(string how, string message)
        {
            Cast();
            string before = Center();
            if (how == "Escape") Engine.Held.Add(KeyCode.Escape);
            if (how == "Inventory") InventoryGui.instance.Show();
            if (how == "Console") Console.m_visible = true;
            if (how == "Rod away") player.RightItem = null;
            // When the plug-in is disabled, the message stays as it was, but the scene must still
            // be cleared.
            if (how == "Disabled") plugin.Config.Bind("General", "Enabled", true, "").Value = false;
            Engine.RunFrame(Program.Step);
            Assert.Equal(message ?? before, Center());
            AssertSceneCleared();
        }

        [Fact]
        public void TheRodDoesNotAttackForTheLocalPlayer()
        {
            Attack attack = new Attack();
            attack.m_character = player;
            // With the rod in hand, every attack path fails for the local player, while another
            // player holding the same item still attacks.
            Assert.False(player.StartAttack());
            Assert.False(attack.Start());
            Assert.False(attack.HaveAmmo());
            Player other = new GameObject("Other").AddComponent<Player>();
            other.RightItem = player.RightItem;
            Assert.True(other.StartAttack());
            player.RightItem = ObjectDB.instance.GetItemPrefab("Hammer").GetComponent<ItemDrop>().m_itemData;
            Assert.True(player.StartAttack());
        }

        [Fact]
        public void WithNoFishAndNoSerpentNothingBites()
        {
            // With every fish and every serpent drop removed, the cast ends at once with no bite.
            RemoveItems("Fish1", "Fish2", "Fish3", "Chitin", "NeckTail", "Bloodbag", "Leech", "SerpentMeat");
            Cast();
            Assert.Equal("Nothing bit.", Center());
        }

        [Fact]
        public void WithNoFishTheSerpentBites()
        {
            // With SerpentMeat kept, the serpent is the only thing left to bite.
            RemoveItems("Fish1", "Fish2", "Fish3", "Chitin", "NeckTail", "Bloodbag", "Leech");
            Cast();
            WaitForBite();
            Engine.Held.Add(KeyCode.Mouse0);
            Engine.RunFrame(Program.Step);
            Assert.True(Program.Shows("Sea serpent"));
        }

        [Fact]
        public void TheWaterSearchKeepsTheFarthestWaterOnly()
        {
            TurnToWater();
            // A liquid other than water counts as no water.
            ZoneSystem.instance.m_water.m_liquidType = LiquidType.Tar;
            Program.Click();
            Assert.Equal(NoWater, Center());
            ZoneSystem.instance.m_water.m_liquidType = LiquidType.Water;
            // Standing at 20 or at -7, the player gets no water, and the message is cleared before
            // each try so that each failure is checked on its own.
            foreach (float height in new[] { 20f, -7f })
            {
                player.transform.position = new Vector3(0f, height, 0f);
                MessageHud.instance.m_centerText = "";
                Program.Click();
                Assert.Equal(NoWater, Center());
            }
            player.transform.position = new Vector3(0f, 1f, 0f);
            Program.Click();
            // The player faces +X after the 90° turn, so the bobber's x gives the cast distance,
            // checked to three decimals.
            Assert.Equal(14.6f, GameObject.Find("BoiaMonstros").transform.position.x, 3);
        }

        [Fact]
        public void TheRodIsKnownByItsSharedNameOrItsPrefab()
        {
            ItemDrop.ItemData item = new ItemDrop.ItemData();
            item.m_shared.m_name = "$item_fishingrod";
            player.RightItem = item;
            Assert.True(Plugin.ComVara(player));
            // The shared data is replaced with fresh data, so the rod can only be recognized by
            // its drop prefab.
            item.m_shared = new ItemDrop.ItemData.SharedData();
            item.m_dropPrefab = ObjectDB.instance.GetItemPrefab("FishingRod");
            Assert.True(Plugin.ComVara(player));
            item.m_dropPrefab = ObjectDB.instance.GetItemPrefab("Hammer");
            Assert.False(Plugin.ComVara(player));
        }

        /// <summary>
        /// Casts, hooks and plays the round to its end, to win or to lose.
        /// </summary>
        private void Play(bool win)
        {
            Cast();
            WaitForBite();
            // Holding the button for a single frame after the bite is what hooks the fish.
            Engine.Held.Add(KeyCode.Mouse0);
            Engine.RunFrame(Program.Step);
            Program.PlayRound(win);
        }

        private void TurnToWater()
        {
            // A 90° turn about the vertical axis points the player along +X, the direction the
            // water tests check.
            player.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        }

        private void Cast()
        {
            TurnToWater();
            Program.Click();
        }

        private static void WaitForBite()
        {
            Program.WaitForBite();
            // The exclamation mark is the sign that a bite has come.
            Assert.True(Program.Shows("!"));
        }

        private static string Center()
        {
            return MessageHud.instance.m_centerText;
        }

        private static void AssertSceneCleared()
        {
            Assert.Null(GameObject.Find("BoiaMonstros"));
            Assert.Null(GameObject.Find("LinhaMonstros"));
            Assert.Null(GameObject.Find("PuloMonstros"));
        }

        private static void RemoveItems(params string[] names)
        {
            // The registers are rebuilt afterwards so that they match the shortened item list.
            ObjectDB.instance.m_items.RemoveAll(item => System.Array.IndexOf(names, item.name) >= 0);
            ObjectDB.instance.UpdateRegisters();
        }

        /// <summary>
        /// An ObjectDB not yet awake, with the game's items and the recipes given.
        /// </summary>
        private static ObjectDB Database(List<Recipe> recipes)
        {
            GameObject holder = new GameObject("ObjectDB");
            // Components added to an inactive object do not wake until it is activated, so the
            // caller can set items and recipes before the database runs.
            holder.SetActive(false);
            ObjectDB db = holder.AddComponent<ObjectDB>();
            // The new database shares the game's item list itself, not a copy of it.
            db.m_items = ObjectDB.instance.m_items;
            db.m_recipes = recipes;
            return db;
        }

        private static Recipe MakeRecipe(string item, CraftingStation station)
        {
            Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.m_item = ObjectDB.instance.GetItemPrefab(item).GetComponent<ItemDrop>();
            recipe.m_craftingStation = station;
            return recipe;
        }
    }
}
