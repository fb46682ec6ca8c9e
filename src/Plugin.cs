/*
 * Runs a fishing minigame for the local player while a fishing rod is held, and stops the rod's
 * normal attack. Update drives a state machine over Fase: a left click casts toward water
 * (Soltar), a single roll picks the catch (Sortear), a random wait leads to a short bite window,
 * and then a bar minigame whose progress decides whether the catch goes into the inventory. A
 * bobber, line and jumping capsule are built from primitives and moved every frame by
 * AtualizarCena, while OnGUI draws the bar from the same fields. Harmony patches register a rod
 * recipe when ObjectDB wakes or copies and move that recipe to the front of the crafting list. The
 * static patches reach all shared state through the single instance Inst.
 */
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace MonstrosDoRio
{
    [BepInPlugin("renrivo.RiverMonsters", "River Monsters", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Phases of a cast that Update and OnGUI branch on. Nada is idle, and every ending path
        /// returns to it through Encerrar or the Aviso timeout.
        /// </summary>
        private enum Fase { Nada, Forca, Espera, Fisgou, Barra, Aviso }

        private const string NomeVara = "VaraMonstrosDoRio";
        /// <summary>
        /// Height of the minigame track in bar units. barraY, barraH and peixeY all live in 0..568,
        /// and OnGUI scales that range to the drawn track height.
        /// </summary>
        private const float Pista = 568f;
        /// <summary>
        /// Set in Awake. Static patches and Registrar reach instance state through it, and they
        /// return early while it is null.
        /// </summary>
        public static Plugin Inst;
        /// <summary>
        /// Recipe found or built by Registrar, and reused by ReceitaDaBancada when the rod has to
        /// be inserted into a crafting list.
        /// </summary>
        public static Recipe Receita;

        /// <summary>
        /// Bound to General/Enabled. When false, Update ends any active cast and every patch falls
        /// through to the game's own behaviour.
        /// </summary>
        private ConfigEntry<bool> Ligado;
        private Fase fase = Fase.Nada;

        /// <summary>
        /// Set after a cast or an ending so that the press still being held does not trigger the
        /// next action. It is cleared only once the button is seen up.
        /// </summary>
        private bool esperandoSoltar;
        /// <summary>
        /// Cast strength from 0 to 1. It scales the search distance in TemAgua and the serpent,
        /// chitin and monster odds in Sortear.
        /// </summary>
        private float forca;
        /// <summary>
        /// Seconds left until the bite. Drawn at cast time in Soltar.
        /// </summary>
        private float espera;
        /// <summary>
        /// Seconds left in the bite window to press or hold the button.
        /// </summary>
        private float janela;
        private string nomePremio = "";
        private string textoAviso = "";
        /// <summary>
        /// Seconds the result stays in the Aviso phase before returning to Nada.
        /// </summary>
        private float aviso;

        /// <summary>
        /// Fishing skill factor read at cast time and clamped to 0..1. It shortens the wait, widens
        /// the bite window, enlarges the bar and speeds up progress.
        /// </summary>
        private float habilidade;
        /// <summary>
        /// Catch difficulty, roughly 0..1, set by Sortear. ComecarBarra lowers it by skill, and it
        /// then sets bar height, fish speed and how fast progress drains.
        /// </summary>
        private float dificuldade;
        /// <summary>
        /// Movement pattern used by MoverPeixe: 1 darts, 2 drifts nearby, 3 stays low, 4 stays
        /// high, and anything else roams the whole track.
        /// </summary>
        private int jeito;

        /// <summary>
        /// Bottom edge of the player's bar in track units. It stays in 0..Pista-barraH.
        /// </summary>
        private float barraY;
        /// <summary>
        /// Height of the player's bar, from 56 to 240 units.
        /// </summary>
        private float barraH;
        private float velBarra;
        /// <summary>
        /// Current height of the fish marker on the track.
        /// </summary>
        private float peixeY;
        /// <summary>
        /// Height the fish marker is moving toward.
        /// </summary>
        private float peixeAlvo;
        /// <summary>
        /// Countdown until MoverPeixe picks a new target.
        /// </summary>
        private float peixeTempo;
        /// <summary>
        /// Catch progress. It starts at 0.32 and the catch is won at 1 or lost at 0.
        /// </summary>
        private float progresso;

        /// <summary>
        /// Main catch prefab. The optional bonuses itemB and itemC are rolled only after this item
        /// goes into the bag.
        /// </summary>
        private string itemA;
        private string itemB;
        private string itemC;
        private int qtdA;
        /// <summary>
        /// Independent chances for the two bonus items, each compared with its own Random.value in
        /// Entregar.
        /// </summary>
        private float chanceB;
        private float chanceC;

        /// <summary>
        /// Fish prefab names, built once by MontarLista from ObjectDB.
        /// </summary>
        private List<string> peixes = new List<string>();
        /// <summary>
        /// Non-fish catches found by name in ObjectDB.
        /// </summary>
        private List<string> monstros = new List<string>();

        /// <summary>
        /// Water surface point chosen by TemAgua. The bobber and the jumping fish are placed at
        /// offsets from it.
        /// </summary>
        private Vector3 boia;
        private Texture2D pixel;
        private GUIStyle estilo;
        private GUIStyle estiloGrande;
        /// <summary>
        /// Makes MontarLista run only once.
        /// </summary>
        private bool listaPronta;
        /// <summary>
        /// Set by Registrar. Until it is true, Update retries registration every frame.
        /// </summary>
        private bool receitaPronta;
        /// <summary>
        /// Makes the how-to hint show only once.
        /// </summary>
        private bool falouOnde;
        /// <summary>
        /// Tracks equip transitions so that the "Rod equipped" log is written once per equip.
        /// </summary>
        private bool viuVara;
        /// <summary>
        /// Makes AvisarLista log only once.
        /// </summary>
        private bool entrouNaLista;

        /// <summary>
        /// Scene objects created for one cast and destroyed by LimparCena.
        /// </summary>
        private GameObject boiaVisivel;
        private GameObject peixePulo;
        private LineRenderer linha;
        private Transform pontaVara;
        /// <summary>
        /// Rod bone bent by tension. ossoOriginal holds its rest rotation so the bend never builds
        /// up across frames.
        /// </summary>
        private Transform ossoVara;
        private Quaternion ossoOriginal;
        /// <summary>
        /// True only while ossoOriginal holds a valid rotation for ossoVara.
        /// </summary>
        private bool ossoGuardado;

        /// <summary>
        /// Binds the config and applies every Harmony patch class in this assembly. It also
        /// registers the recipe at once if ObjectDB already exists; otherwise the ObjectDB patches
        /// or Update do it later.
        /// </summary>
        private void Awake()
        {
            Inst = this;
            Ligado = Config.Bind("General", "Enabled", true, "Turns on the River Monsters rod in this game. Only your own game needs this mod.");
            Harmony harmony = new Harmony("renrivo.RiverMonsters");
            harmony.PatchAll(typeof(Plugin).Assembly);
            if (ObjectDB.instance != null) Registrar(ObjectDB.instance);
            Logger.LogInfo("River Monsters 1.0.8");
        }

        private void Update()
        {
            // Only the component stored in Inst drives the game, so a second copy would stay idle.
            if (Inst != this) return;
            if (!Ligado.Value)
            {
                if (fase != Fase.Nada) Encerrar("", false);
                return;
            }
            // Registration can fail while ObjectDB lacks FishingRod, so it is retried each frame
            // until the recipe is set.
            if (!receitaPronta && ObjectDB.instance != null) Registrar(ObjectDB.instance);
            // Waits for both a ready recipe and a spawned local player before showing the hint
            // once.
            if (!falouOnde && receitaPronta && Player.m_localPlayer != null)
            {
                falouOnde = true;
                Avisar("Fishing rod at the top of Crafting. Left click casts. Hold and the bar rises, release and it falls.", true);
            }

            Player jogador = Player.m_localPlayer;
            if (jogador == null || jogador.IsDead())
            {
                if (fase != Fase.Nada) Encerrar("", false);
                return;
            }

            // Switching away from the rod mid-cast ends the cast with a message. viuVara is reset
            // so the next equip is logged.
            if (!ComVara(jogador))
            {
                viuVara = false;
                if (fase != Fase.Nada) Encerrar("Put the rod away.", true);
                return;
            }
            if (!viuVara)
            {
                viuVara = true;
                Logger.LogInfo("Rod equipped");
            }

            // While the console or inventory is open, no input is read. Wait, bite and bar phases
            // end here, and Aviso is left alone with its timer paused, because the return comes
            // before its countdown.
            if (Console.IsVisible() || InventoryGui.IsVisible())
            {
                if (fase == Fase.Forca) fase = Fase.Nada;
                if (fase == Fase.Espera || fase == Fase.Fisgou || fase == Fase.Barra) Encerrar("The line went slack.", true);
                return;
            }

            // Input is sampled once per frame so that every phase below sees the same button
            // state.
            bool segurando = Segurando();
            bool apertou = Apertou();
            bool soltou = Soltou();
            float dt = Time.deltaTime;

            // Idle: a fresh press casts only after the button has been seen released since the
            // last cast or ending. Holding the button therefore never recasts on its own.
            if (fase == Fase.Nada)
            {
                if (esperandoSoltar)
                {
                    if (!segurando) esperandoSoltar = false;
                }
                else if (apertou)
                {
                    forca = 0.7f;
                    Soltar(jogador);
                }
                return;
            }

            // Escape cancels any active phase, Aviso included, and requires a release before the
            // next cast.
            if (ZInput.GetKeyDown(KeyCode.Escape, true))
            {
                Encerrar("You reeled the line in.", true);
                esperandoSoltar = true;
                return;
            }

            // Bite window example: at skill 0.5 it is 1.35 + 0.35 = 1.7 s. Tension 0.16 keeps the
            // line loose while waiting.
            if (fase == Fase.Espera)
            {
                if (esperandoSoltar)
                {
                    if (!segurando) esperandoSoltar = false;
                }
                espera -= dt;
                if (espera <= 0f)
                {
                    fase = Fase.Fisgou;
                    janela = 1.35f + habilidade * 0.7f;
                    Avisar("Bite! Hold the left button.", false);
                    PularPeixe();
                }
                AtualizarCena(jogador, 0.16f);
            }
            else if (fase == Fase.Fisgou)
            {
                // The click that cast set esperandoSoltar, so it must be released before a new
                // hold or press counts as the response to the bite.
                if (esperandoSoltar)
                {
                    if (!segurando) esperandoSoltar = false;
                }
                else if (segurando || apertou)
                {
                    ComecarBarra();
                }
                janela -= dt;
                // When the bar started this frame, it runs its first step right away instead of
                // waiting a frame. Either step can end the cast, so fase is checked again before
                // drawing.
                if (fase == Fase.Barra)
                {
                    AtualizarBarra(jogador, dt, Segurando());
                    if (fase == Fase.Barra) AtualizarCena(jogador, Segurando() ? 0.9f : 0.25f);
                }
                else if (janela <= 0f)
                {
                    // The window ran out with no response. The catch is lost, and a release is
                    // needed before the next cast.
                    Encerrar("Too slow. It got away.", true);
                    esperandoSoltar = true;
                }
                else AtualizarCena(jogador, 0.7f + Mathf.Abs(Mathf.Sin(Time.time * 16f)) * 0.3f);
            }
            else if (fase == Fase.Barra)
            {
                // AtualizarBarra may hand over the catch or lose it, which changes fase. The scene
                // is only updated while the bar is still running.
                AtualizarBarra(jogador, dt, segurando);
                if (fase == Fase.Barra)
                {
                    // The line tightens to 0.92 while the fish is outside the bar and relaxes to
                    // 0.32 while the bar covers it.
                    bool aquiPeixe = peixeY >= barraY && peixeY <= barraY + barraH;
                    AtualizarCena(jogador, aquiPeixe ? 0.32f : 0.92f);
                }
            }
            else if (fase == Fase.Aviso)
            {
                // Dismissed by timeout or a press. esperandoSoltar copies the held state so that a
                // dismissing press does not also cast.
                aviso -= dt;
                if (aviso <= 0f || apertou)
                {
                    fase = Fase.Nada;
                    esperandoSoltar = segurando;
                }
            }
        }

        /// <summary>
        /// Checks water, then stamina, then whether anything bites, in that order. Each failure
        /// returns to Nada with a message and waits for a release. The 5 stamina is spent only
        /// after all three checks pass.
        /// </summary>
        private void Soltar(Player jogador)
        {
            fase = Fase.Nada;
            if (!TemAgua(jogador, forca, out boia))
            {
                Avisar("There is no water there. Look at the water and release the attack.", true);
                esperandoSoltar = true;
                return;
            }
            if (!jogador.HaveStamina(5f))
            {
                Avisar("Not enough stamina to cast.", true);
                esperandoSoltar = true;
                return;
            }
            MontarLista();
            if (!Sortear(jogador))
            {
                Avisar("Nothing bit.", true);
                esperandoSoltar = true;
                return;
            }
            jogador.UseStamina(5f);
            habilidade = jogador.GetSkillFactor(Skills.SkillType.Fishing);
            if (habilidade < 0f) habilidade = 0f;
            if (habilidade > 1f) habilidade = 1f;
            // Wait range example: skill 0 gives 0.7..2.6 s and skill 1 gives 0.45..1.9 s. The
            // clamps keep the range at least 0.3 s wide with a floor of 0.35 s.
            float minimo = 0.7f - habilidade * 0.25f;
            float maximo = 2.6f - habilidade * 0.7f;
            if (minimo < 0.35f) minimo = 0.35f;
            if (maximo < minimo + 0.3f) maximo = minimo + 0.3f;
            espera = Random.Range(minimo, maximo);
            fase = Fase.Espera;
            // Requires the casting click to be released before the bite response can count.
            esperandoSoltar = true;
            CriarCena(jogador);
            Logger.LogInfo("Cast " + nomePremio);
        }

        /// <summary>
        /// Compares one roll against cumulative thresholds: serpent, then chitin, then monster,
        /// then fish. Ocean at forca 0.7 gives 0.216, 0.304 and 0.566, so a roll of 0.25 is chitin
        /// and 0.8 is a fish. Off the ocean the limits are 0.106, 0.116 and 0.378. If a branch's
        /// prefab is missing, the same roll falls through to later branches.
        /// </summary>
        private bool Sortear(Player jogador)
        {
            // Clears the per-catch slots so that bonus items from the previous cast cannot carry
            // over.
            itemA = null;
            itemB = null;
            itemC = null;
            qtdA = 1;
            chanceB = 0f;
            chanceC = 0f;
            Heightmap.Biome bioma = Heightmap.FindBiome(boia);
            bool mar = bioma == Heightmap.Biome.Ocean;
            float chanceSerpente = (mar ? 0.16f : 0.05f) + forca * 0.08f;
            float chanceQuitina = mar ? 0.06f + forca * 0.04f : 0.01f;
            float chanceMonstro = 0.22f + forca * 0.06f;
            float sorte = Random.value;

            if (sorte < chanceSerpente && Existe("SerpentMeat"))
            {
                nomePremio = "Sea serpent";
                itemA = "SerpentMeat";
                qtdA = 1;
                if (Existe("SerpentScale"))
                {
                    itemB = "SerpentScale";
                    chanceB = 0.55f;
                }
                if (Existe("TrophySerpent"))
                {
                    itemC = "TrophySerpent";
                    chanceC = 0.1f;
                }
                dificuldade = 0.94f;
                jeito = 1;
                return true;
            }
            if (sorte < chanceSerpente + chanceQuitina && Existe("Chitin"))
            {
                itemA = "Chitin";
                nomePremio = NomeDe(itemA);
                dificuldade = 0.8f;
                jeito = 0;
                return true;
            }
            // Bloodbag and Leech dart at 0.68 difficulty. Other monsters stay low on the track at
            // 0.52.
            if (sorte < chanceSerpente + chanceQuitina + chanceMonstro && monstros.Count > 0)
            {
                itemA = monstros[Random.Range(0, monstros.Count)];
                nomePremio = NomeDe(itemA);
                if (itemA == "Bloodbag" || itemA == "Leech")
                {
                    dificuldade = 0.68f;
                    jeito = 1;
                }
                else
                {
                    dificuldade = 0.52f;
                    jeito = 3;
                }
                return true;
            }
            // With no fish available, serpent meat becomes the fallback, without bonus items. If
            // that prefab is also missing, the result is "Nothing bit."
            if (peixes.Count == 0)
            {
                if (!Existe("SerpentMeat")) return false;
                nomePremio = "Sea serpent";
                itemA = "SerpentMeat";
                dificuldade = 0.94f;
                jeito = 1;
                return true;
            }
            // The integer Random.Range excludes its upper bound, so jeito is 0..4, covering every
            // pattern in MoverPeixe.
            itemA = peixes[Random.Range(0, peixes.Count)];
            nomePremio = NomeDe(itemA);
            dificuldade = Random.Range(0.22f, 0.74f);
            jeito = Random.Range(0, 5);
            return true;
        }

        /// <summary>
        /// Skill cuts difficulty by up to 40%, with a floor of 0.15. Bar height goes from 184 at
        /// difficulty 0 to 62 at difficulty 1, plus 52 times skill. Example: serpent 0.94 at skill
        /// 0.5 becomes 0.752, so the bar is about 184 - 91.7 + 26 = 118 units. Progress starts at
        /// 0.32 and the fish starts at a random height.
        /// </summary>
        private void ComecarBarra()
        {
            dificuldade *= 1f - habilidade * 0.4f;
            if (dificuldade < 0.15f) dificuldade = 0.15f;
            barraH = Mathf.Lerp(184f, 62f, dificuldade) + habilidade * 52f;
            if (barraH > 240f) barraH = 240f;
            if (barraH < 56f) barraH = 56f;
            barraY = 0f;
            velBarra = 0f;
            peixeY = Random.Range(40f, 528f);
            peixeAlvo = peixeY;
            peixeTempo = 0.2f;
            progresso = 0.32f;
            fase = Fase.Barra;
        }

        /// <summary>
        /// The bar rises at 980 units/s while held and falls at 760 units/s otherwise, clamped to
        /// the track. Progress fills by 0.2 + 0.05*skill per second while the fish is inside and
        /// drains by 0.11 + 0.2*difficulty otherwise. Example at skill 0 and difficulty 0.5: a win
        /// needs 3.4 s inside, and a loss from the start takes about 1.5 s outside.
        /// </summary>
        private void AtualizarBarra(Player jogador, float dt, bool segura)
        {
            float subida = segura ? 980f : -760f;
            barraY += subida * dt;
            if (barraY < 0f) barraY = 0f;
            float maximo = Pista - barraH;
            if (barraY > maximo) barraY = maximo;

            MoverPeixe(dt);
            // Both edges count as inside. The fish is treated as a point at peixeY.
            bool aquiPeixe = peixeY >= barraY && peixeY <= barraY + barraH;
            if (aquiPeixe) progresso += dt * (0.2f + habilidade * 0.05f);
            else progresso -= dt * (0.11f + dificuldade * 0.2f);
            if (progresso > 1f) progresso = 1f;

            // Entregar and Encerrar both change fase, and callers check fase afterwards. A lost
            // catch still gives a small skill raise.
            if (progresso >= 1f)
            {
                Entregar(jogador);
            }
            else if (progresso <= 0f)
            {
                jogador.RaiseSkill(Skills.SkillType.Fishing, 0.15f);
                Encerrar(nomePremio + " got away.", true);
                esperandoSoltar = true;
            }
        }

        /// <summary>
        /// peixeTempo counts down, and when it runs out a new target and hold time are picked. The
        /// default speed is 80 + 200*difficulty, so difficulty 0.5 gives 180 units/s.
        /// </summary>
        private void MoverPeixe(float dt)
        {
            peixeTempo -= dt;
            float velocidade = 80f + dificuldade * 200f;
            // Darting: the fast speed applies only on the frame the timer expires. On every other
            // frame the fish creeps at 36 units/s, and 38% of the time it keeps its old target.
            if (jeito == 1)
            {
                if (peixeTempo <= 0f)
                {
                    peixeTempo = Random.Range(0.28f, 0.85f);
                    if (Random.value < 0.62f) peixeAlvo = Random.Range(8f, 560f);
                    velocidade = 460f + dificuldade * 80f;
                }
                else velocidade = 36f;
            }
            else
            {
                if (peixeTempo <= 0f)
                {
                    peixeTempo = Random.Range(0.4f, 1.25f);
                    // Pattern 2 nudges the target by up to 90 units within 16..552. Its slower
                    // speed is set only on the frame of the nudge, and other frames use the
                    // default.
                    if (jeito == 2) peixeAlvo = Mathf.Clamp(peixeAlvo + Random.Range(-90f, 90f), 16f, 552f);
                    else if (jeito == 3) peixeAlvo = Random.Range(0f, 150f);
                    else if (jeito == 4) peixeAlvo = Random.Range(400f, 560f);
                    else peixeAlvo = Random.Range(0f, 560f);
                    if (jeito == 2) velocidade = 70f + dificuldade * 40f;
                }
            }
            // MoveTowards never overshoots the target. The clamps keep the fish on the track.
            peixeY = Mathf.MoveTowards(peixeY, peixeAlvo, velocidade * dt);
            if (peixeY < 0f) peixeY = 0f;
            if (peixeY > Pista) peixeY = Pista;
        }

        /// <summary>
        /// The main item goes in first, and each bonus gets its own roll only if the main item was
        /// added. A full bag loses the catch. A success raises the skill, clears the scene and
        /// shows the result for 2.4 s.
        /// </summary>
        private void Entregar(Player jogador)
        {
            string ganhos = "";
            bool principal = Colocar(jogador, itemA, qtdA, ref ganhos);
            if (principal && itemB != null && Random.value < chanceB) Colocar(jogador, itemB, 1, ref ganhos);
            if (principal && itemC != null && Random.value < chanceC) Colocar(jogador, itemC, 1, ref ganhos);
            if (!principal)
            {
                Encerrar("Bag is full. It got away with the catch.", true);
                esperandoSoltar = true;
                return;
            }
            jogador.RaiseSkill(Skills.SkillType.Fishing, 1.15f);
            LimparCena();
            textoAviso = "You caught: " + ganhos + ".";
            Avisar(textoAviso, true);
            fase = Fase.Aviso;
            aviso = 2.4f;
            esperandoSoltar = true;
        }

        /// <summary>
        /// Returns false for an empty name, a quantity of zero or less, an unknown prefab, or an
        /// inventory that cannot take the item. CanAddItem is checked before AddItem. On success it
        /// appends the localized name, with " x3" style counts, joined with " e ".
        /// </summary>
        private bool Colocar(Player jogador, string prefab, int qtd, ref string ganhos)
        {
            if (string.IsNullOrEmpty(prefab) || qtd <= 0) return false;
            GameObject item = ObjectDB.instance.GetItemPrefab(prefab);
            if (item == null) return false;
            Inventory mochila = jogador.GetInventory();
            if (mochila == null || !mochila.CanAddItem(item, qtd)) return false;
            if (!mochila.AddItem(item, qtd)) return false;
            string nome = NomeDe(prefab);
            if (qtd > 1) nome += " x" + qtd;
            if (ganhos.Length == 0) ganhos = nome;
            else ganhos = ganhos + " e " + nome;
            return true;
        }

        /// <summary>
        /// Returns to idle and clears the scene. Callers that need the button released set
        /// esperandoSoltar afterwards themselves.
        /// </summary>
        private void Encerrar(string texto, bool mostrar)
        {
            fase = Fase.Nada;
            LimparCena();
            if (mostrar && !string.IsNullOrEmpty(texto)) Avisar(texto, true);
        }

        /// <summary>
        /// Always writes the text to the log. It shows nothing on screen until the message HUD
        /// exists. With guardar set, the text is also shown in the top-left message list.
        /// </summary>
        private void Avisar(string texto, bool guardar)
        {
            if (string.IsNullOrEmpty(texto)) return;
            Logger.LogInfo(texto);
            if (MessageHud.instance == null) return;
            MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, texto, 0, null, true, guardar);
            if (guardar) MessageHud.instance.ShowMessage(MessageHud.MessageType.TopLeft, texto, 0, null, true, true);
        }

        /// <summary>
        /// Clears any earlier scene first so objects are never duplicated. Colliders are removed so
        /// the bobber takes no part in physics.
        /// </summary>
        private void CriarCena(Player jogador)
        {
            LimparCena();
            boiaVisivel = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            boiaVisivel.name = "BoiaMonstros";
            boiaVisivel.transform.position = boia;
            boiaVisivel.transform.localScale = new Vector3(0.22f, 0.16f, 0.22f);
            Collider bola = boiaVisivel.GetComponent<Collider>();
            if (bola != null) Object.Destroy(bola);
            Renderer desenho = boiaVisivel.GetComponent<Renderer>();
            if (desenho != null) desenho.material.color = new Color(0.82f, 0.12f, 0.1f);

            GameObject novaLinha = new GameObject("LinhaMonstros");
            linha = novaLinha.AddComponent<LineRenderer>();
            // Eight points, matching the loop in AtualizarCena.
            linha.positionCount = 8;
            linha.startWidth = 0.012f;
            linha.endWidth = 0.008f;
            // Tries a second shader if the first is missing. If neither is found, the line keeps
            // its default material.
            Shader shader = Shader.Find("Sprites/Default");
            if (shader == null) shader = Shader.Find("Legacy Shaders/Particles/Alpha Blended");
            if (shader != null) linha.material = new Material(shader);
            linha.startColor = new Color(0.9f, 0.9f, 0.82f);
            linha.endColor = linha.startColor;
            AcharVara(jogador);
        }

        /// <summary>
        /// Created when the bite starts. Its position and rotation are then set each frame by
        /// AtualizarCena.
        /// </summary>
        private void PularPeixe()
        {
            if (peixePulo != null) Object.Destroy(peixePulo);
            peixePulo = GameObject.CreatePrimitive(PrimitiveType.Capsule);
            peixePulo.name = "PuloMonstros";
            peixePulo.transform.localScale = new Vector3(0.16f, 0.34f, 0.16f);
            peixePulo.transform.rotation = Quaternion.Euler(70f, 0f, 0f);
            Collider corpo = peixePulo.GetComponent<Collider>();
            if (corpo != null) Object.Destroy(corpo);
            Renderer desenho = peixePulo.GetComponent<Renderer>();
            if (desenho != null) desenho.material.color = new Color(0.95f, 0.45f, 0.12f);
        }

        /// <summary>
        /// Searches every child transform of the player, inactive ones included, for "_RodTop" to
        /// use as the line start. It then walks up toward the player root for a parent whose name
        /// contains rod, fishing or vara, and falls back to the tip's own parent. That bone's local
        /// rotation is saved for bending and restoring.
        /// </summary>
        private void AcharVara(Player jogador)
        {
            pontaVara = null;
            ossoVara = null;
            ossoGuardado = false;
            if (jogador == null) return;
            Transform[] todos = jogador.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < todos.Length; i++)
            {
                if (todos[i].name == "_RodTop")
                {
                    pontaVara = todos[i];
                    break;
                }
            }
            if (pontaVara == null) return;
            Transform atual = pontaVara.parent;
            while (atual != null && atual != jogador.transform)
            {
                string limpo = atual.name.ToLowerInvariant();
                if (limpo.Contains("rod") || limpo.Contains("fishing") || limpo.Contains("vara"))
                {
                    ossoVara = atual;
                    break;
                }
                atual = atual.parent;
            }
            if (ossoVara == null) ossoVara = pontaVara.parent;
            if (ossoVara != null && ossoVara != jogador.transform)
            {
                ossoOriginal = ossoVara.localRotation;
                ossoGuardado = true;
            }
        }

        /// <summary>
        /// Tension, clamped to 0..1, drives the bobber dip (up to 0.62 down), the fish jump height,
        /// the line sag and the rod bend. Destroyed scene objects or a lost rod tip are rebuilt
        /// here.
        /// </summary>
        private void AtualizarCena(Player jogador, float tencao)
        {
            if (tencao < 0f) tencao = 0f;
            if (tencao > 1f) tencao = 1f;
            if (boiaVisivel == null) CriarCena(jogador);
            if (pontaVara == null) AcharVara(jogador);

            float balanco = Mathf.Sin(Time.time * 3f) * 0.05f;
            Vector3 boiaViva = boia;
            boiaViva.y += balanco - tencao * 0.62f;
            if (boiaVisivel != null) boiaVisivel.transform.position = boiaViva;
            if (peixePulo != null)
            {
                // The sine is cut at zero so the fish only rises above its rest height of 0.25.
                float pulo = Mathf.Sin(Time.time * 9f);
                if (pulo < 0f) pulo = 0f;
                Vector3 localPulo = boia;
                localPulo.y += 0.25f + pulo * (0.35f + tencao * 1.1f);
                peixePulo.transform.position = localPulo;
                peixePulo.transform.rotation = Quaternion.Euler(70f - tencao * 40f, Time.time * 40f, 0f);
            }

            // Without a rod tip, the line starts 1.4 above the player's position.
            Vector3 inicioLinha = jogador.transform.position + Vector3.up * 1.4f;
            if (pontaVara != null) inicioLinha = pontaVara.position;
            if (linha != null)
            {
                // Each of the 8 points is lerped along the line and dropped by sin(pi*t) times the
                // sag. Tension 0.16 gives a sag of 0.714, so the ends stay put and the middle
                // drops the most.
                float flacidez = (1f - tencao) * 0.85f;
                for (int i = 0; i < 8; i++)
                {
                    float parte = i / 7f;
                    Vector3 ponto = Vector3.Lerp(inicioLinha, boiaViva, parte);
                    ponto.y -= Mathf.Sin(parte * Mathf.PI) * flacidez;
                    linha.SetPosition(i, ponto);
                }
            }

            if (ossoGuardado && ossoVara != null)
            {
                // Bends up to 38 degrees about local X, with a tremor of up to ±6*tension above
                // tension 0.5. The bend is composed onto the saved rotation, so it is recomputed
                // each frame rather than accumulated.
                float curva = tencao * 38f;
                float tremor = 0f;
                if (tencao > 0.5f) tremor = Mathf.Sin(Time.time * 22f) * 6f * tencao;
                ossoVara.localRotation = ossoOriginal * Quaternion.Euler(curva + tremor, 0f, 0f);
            }
        }

        /// <summary>
        /// Restores the rod bone before dropping references to it. Every step checks for null, so
        /// calling this with nothing built does nothing.
        /// </summary>
        private void LimparCena()
        {
            if (ossoGuardado && ossoVara != null) ossoVara.localRotation = ossoOriginal;
            ossoGuardado = false;
            ossoVara = null;
            pontaVara = null;
            if (boiaVisivel != null) Object.Destroy(boiaVisivel);
            boiaVisivel = null;
            if (peixePulo != null) Object.Destroy(peixePulo);
            peixePulo = null;
            // The line's material was made for it alone, and destroying the object leaves it behind.
            if (linha != null && linha.sharedMaterial != null) Object.Destroy(linha.sharedMaterial);
            if (linha != null) Object.Destroy(linha.gameObject);
            linha = null;
        }

        /// <summary>
        /// Aims along the flattened camera forward, falling back to the player's forward when the
        /// camera looks almost straight down. Standing in water uses the surface at the player.
        /// Otherwise it samples from 2 + 18*forca metres inward in 1.2 m steps; forca 0.7 samples
        /// 14.6 down to 1.4, twelve points. It keeps the farthest water point lying between 18 m
        /// below and 6 m above the player.
        /// </summary>
        private bool TemAgua(Player jogador, float potencia, out Vector3 ponto)
        {
            ponto = jogador.transform.position;
            Vector3 direcao = jogador.GetLookDir();
            if (GameCamera.instance != null) direcao = GameCamera.instance.transform.forward;
            direcao.y = 0f;
            if (direcao.sqrMagnitude < 0.01f) direcao = jogador.transform.forward;
            direcao.Normalize();

            if (jogador.InWater())
            {
                Vector3 aqui = jogador.transform.position;
                if (Superficie(aqui, out Vector3 aquiAgua))
                {
                    ponto = aquiAgua;
                    return true;
                }
            }

            float inicio = 2f + potencia * 18f;
            float melhor = -1f;
            Vector3 melhorPonto = ponto;
            for (float dist = inicio; dist >= 1.2f; dist -= 1.2f)
            {
                Vector3 teste = jogador.transform.position + direcao * dist;
                if (!Superficie(teste, out Vector3 agua)) continue;
                float diferenca = jogador.transform.position.y - agua.y;
                if (diferenca < 18f && diferenca > -6f && dist > melhor)
                {
                    melhor = dist;
                    melhorPonto = agua;
                }
            }
            if (melhor < 0f) return false;
            ponto = melhorPonto;
            return true;
        }

        /// <summary>
        /// Reads the water level at the point and rejects other liquid types. It also rejects
        /// points where the water level is more than 0.05 below the ground. The returned point sits
        /// on the water level.
        /// </summary>
        private bool Superficie(Vector3 teste, out Vector3 superficie)
        {
            superficie = teste;
            WaterVolume corpo = null;
            float nivel = Floating.GetWaterLevel(teste, ref corpo);
            if (corpo != null && corpo.GetLiquidType() != LiquidType.Water) return false;
            float chao = teste.y;
            if (ZoneSystem.instance != null) chao = ZoneSystem.instance.GetGroundHeight(teste);
            if (nivel < chao - 0.05f) return false;
            superficie = new Vector3(teste.x, nivel, teste.z);
            return true;
        }

        /// <summary>
        /// Runs once when ObjectDB exists. It keeps Fish-type items whose names lack bait, rod,
        /// cooked or grilled, falls back to known fish names that exist, and then adds whichever of
        /// the three monster prefabs exist.
        /// </summary>
        private void MontarLista()
        {
            if (listaPronta || ObjectDB.instance == null) return;
            peixes.Clear();
            monstros.Clear();
            foreach (GameObject item in ObjectDB.instance.m_items)
            {
                if (item == null) continue;
                ItemDrop comp = item.GetComponent<ItemDrop>();
                if (comp == null || comp.m_itemData == null || comp.m_itemData.m_shared == null) continue;
                if (comp.m_itemData.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Fish) continue;
                string limpo = item.name.ToLowerInvariant();
                if (limpo.Contains("bait") || limpo.Contains("rod") || limpo.Contains("cooked") || limpo.Contains("grilled")) continue;
                peixes.Add(item.name);
            }
            if (peixes.Count == 0)
            {
                string[] reserva = {"FishRaw", "Fish1", "Fish2", "Fish3", "Fish4_cave", "Fish5", "Fish6", "Fish7",
                    "Fish8", "Fish9", "Fish10", "Fish11", "Fish12"};
                for (int i = 0; i < reserva.Length; i++)
                    if (Existe(reserva[i])) peixes.Add(reserva[i]);
            }
            string[] outros = {"NeckTail", "Bloodbag", "Leech"};
            for (int i = 0; i < outros.Length; i++)
                if (Existe(outros[i])) monstros.Add(outros[i]);
            listaPronta = true;
            Logger.LogInfo("Fish " + peixes.Count + ", monsters " + monstros.Count);
        }

        private bool Existe(string nome)
        {
            return ObjectDB.instance != null && ObjectDB.instance.GetItemPrefab(nome) != null;
        }

        /// <summary>
        /// Gives the localized display name, falling back to the prefab name when the item or its
        /// shared data is missing.
        /// </summary>
        private string NomeDe(string prefab)
        {
            if (ObjectDB.instance == null) return prefab;
            GameObject item = ObjectDB.instance.GetItemPrefab(prefab);
            if (item == null) return prefab;
            ItemDrop comp = item.GetComponent<ItemDrop>();
            if (comp == null || comp.m_itemData == null || comp.m_itemData.m_shared == null) return prefab;
            string nome = comp.m_itemData.m_shared.m_name;
            if (Localization.instance != null) nome = Localization.instance.Localize(nome);
            return nome;
        }

        /// <summary>
        /// Matches the rod by shared name or by drop prefab name, so both this mod's rod and the
        /// stock FishingRod count.
        /// </summary>
        public static bool ComVara(Player jogador)
        {
            if (jogador == null) return false;
            ItemDrop.ItemData item = jogador.RightItem;
            if (item == null || item.m_shared == null) return false;
            if (item.m_shared.m_name == "River Monsters Rod" || item.m_shared.m_name == "Vara Monstros do Rio") return true;
            if (item.m_shared.m_name == "$item_fishingrod") return true;
            if (item.m_dropPrefab == null) return false;
            string nome = item.m_dropPrefab.name;
            return nome == NomeVara || nome == "FishingRod";
        }

        /// <summary>
        /// Any one of raw Unity mouse, ZInput mouse or the Attack binding counts as held.
        /// </summary>
        private static bool Segurando()
        {
            if (Input.GetMouseButton(0)) return true;
            if (ZInput.GetMouseButton(0)) return true;
            return ZInput.GetButton("Attack");
        }

        private static bool Apertou()
        {
            return ZInput.GetButtonDown("Attack") || ZInput.GetMouseButtonDown(0);
        }

        private static bool Soltou()
        {
            return ZInput.GetButtonUp("Attack") || ZInput.GetMouseButtonUp(0);
        }

        /// <summary>
        /// Finds an existing recipe that produces FishingRod. If there is none, it builds one at
        /// the workbench, level 1, costing 8 Wood and 4 Resin (skipping missing materials), adds
        /// it, and calls UpdateRegisters by reflection. Later calls find that recipe in the list,
        /// so no duplicate is added. The recipe is then enabled and stored in Receita.
        /// </summary>
        public static void Registrar(ObjectDB db)
        {
            if (Inst == null || db == null || db.m_recipes == null) return;
            Recipe vanilla = null;
            for (int i = 0; i < db.m_recipes.Count; i++)
            {
                Recipe r = db.m_recipes[i];
                if (r == null || r.m_item == null || r.m_item.gameObject == null) continue;
                if (r.m_item.gameObject.name == "FishingRod")
                {
                    vanilla = r;
                    break;
                }
            }
            if (vanilla == null)
            {
                GameObject vara = db.GetItemPrefab("FishingRod");
                if (vara == null) return;
                ItemDrop item = vara.GetComponent<ItemDrop>();
                if (item == null) return;
                vanilla = ScriptableObject.CreateInstance<Recipe>();
                vanilla.name = "Recipe_VaraMonstrosDoRio";
                vanilla.m_item = item;
                vanilla.m_amount = 1;
                vanilla.m_craftingStation = AcharBancada(db);
                vanilla.m_minStationLevel = 1;
                List<Piece.Requirement> cust = new List<Piece.Requirement>();
                Piece.Requirement c1 = Custo(db, "Wood", 8);
                if (c1 != null) cust.Add(c1);
                Piece.Requirement c2 = Custo(db, "Resin", 4);
                if (c2 != null) cust.Add(c2);
                vanilla.m_resources = cust.ToArray();
                db.m_recipes.Add(vanilla);
                MethodInfo metodo = typeof(ObjectDB).GetMethod("UpdateRegisters", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (metodo != null) metodo.Invoke(db, null);
            }
            vanilla.m_enabled = true;
            Receita = vanilla;
            Inst.receitaPronta = true;
            string onde = "no station";
            if (vanilla.m_craftingStation != null && vanilla.m_craftingStation.gameObject != null) onde = vanilla.m_craftingStation.gameObject.name;
            Inst.Logger.LogInfo("Rod ready at station " + onde);
        }

        /// <summary>
        /// Returns the first station in any recipe whose name contains "workbench", or null, which
        /// leaves the built recipe without a station.
        /// </summary>
        private static CraftingStation AcharBancada(ObjectDB db)
        {
            for (int i = 0; i < db.m_recipes.Count; i++)
            {
                Recipe r = db.m_recipes[i];
                if (r == null || r.m_craftingStation == null) continue;
                string nome = r.m_craftingStation.gameObject.name.ToLowerInvariant();
                if (nome.Contains("workbench")) return r.m_craftingStation;
            }
            return null;
        }

        /// <summary>
        /// Returns null when the prefab or its ItemDrop is missing, so the caller skips that cost.
        /// </summary>
        private static Piece.Requirement Custo(ObjectDB db, string prefab, int qtd)
        {
            GameObject item = db.GetItemPrefab(prefab);
            if (item == null) return null;
            ItemDrop comp = item.GetComponent<ItemDrop>();
            if (comp == null) return null;
            Piece.Requirement req = new Piece.Requirement();
            req.m_resItem = comp;
            req.m_amount = qtd;
            return req;
        }

        /// <summary>
        /// Draws only while a cast is active. The texture and styles are built on first draw
        /// because GUI.skin is only usable inside OnGUI. Scale follows screen height relative to
        /// 1080, with a floor of 0.7.
        /// </summary>
        private void OnGUI()
        {
            if (fase == Fase.Nada || !Ligado.Value) return;
            if (pixel == null)
            {
                pixel = new Texture2D(1, 1);
                pixel.SetPixel(0, 0, Color.white);
                pixel.Apply();
            }
            if (estilo == null)
            {
                estilo = new GUIStyle(GUI.skin.label);
                estilo.alignment = TextAnchor.MiddleCenter;
                estilo.fontSize = 18;
                estilo.normal.textColor = Color.white;
                estilo.wordWrap = true;
                estiloGrande = new GUIStyle(estilo);
                estiloGrande.fontSize = 64;
                estiloGrande.fontStyle = FontStyle.Bold;
                estiloGrande.normal.textColor = new Color(1f, 0.86f, 0.2f);
            }

            float escala = Screen.height / 1080f;
            if (escala < 0.7f) escala = 0.7f;
            if (fase == Fase.Forca)
            {
                float largura = 280f * escala;
                float alto = 28f * escala;
                float x = (Screen.width - largura) * 0.5f;
                float y = Screen.height - 160f * escala;
                Caixa(new Rect(x, y, largura, alto), new Color(0.05f, 0.08f, 0.1f, 0.85f));
                Caixa(new Rect(x + 3f, y + 3f, (largura - 6f) * forca, alto - 6f), new Color(0.35f, 0.75f, 0.28f, 0.95f));
                GUI.Label(new Rect(x, y - 28f * escala, largura, 24f * escala), "Cast strength", estilo);
                return;
            }

            if (fase == Fase.Espera)
            {
                GUI.Label(new Rect(0f, Screen.height * 0.72f, Screen.width, 40f), "The bobber is in the water. Wait for a bite.", estilo);
                return;
            }

            if (fase == Fase.Fisgou)
            {
                GUI.Label(new Rect(0f, Screen.height * 0.38f, Screen.width, 80f), "!", estiloGrande);
                GUI.Label(new Rect(0f, Screen.height * 0.38f + 70f, Screen.width, 36f), "Hold the left button", estilo);
                return;
            }

            if (fase == Fase.Aviso)
            {
                GUI.Label(new Rect(Screen.width * 0.2f, Screen.height * 0.4f, Screen.width * 0.6f, 80f), textoAviso, estilo);
                return;
            }

            if (fase != Fase.Barra) return;

            // Screen y grows downward, so track value 0 maps to the bottom. Example at scale 1
            // with barraY 0 and barraH 118: the green bar is about 108 px tall and its top sits at
            // y0 + 412.
            float altura = 520f * escala;
            float larguraBarra = 46f * escala;
            float x0 = Screen.width - larguraBarra - 110f * escala;
            float y0 = (Screen.height - altura) * 0.5f;
            float esq = 18f * escala;

            Caixa(new Rect(x0 - 16f * escala, y0 - 36f * escala, larguraBarra + esq + 40f * escala, altura + 78f * escala), new Color(0.08f, 0.12f, 0.1f, 0.55f));
            Caixa(new Rect(x0 - esq - 8f * escala, y0, esq, altura), new Color(0.04f, 0.05f, 0.06f, 0.9f));
            // Progress meter to the left of the track, filled from the bottom and blended from red
            // at 0 to green at 1.
            Color corNivel = Color.Lerp(new Color(0.75f, 0.22f, 0.16f), new Color(0.32f, 0.78f, 0.28f), progresso);
            float nivelAltura = altura * progresso;
            Caixa(new Rect(x0 - esq - 8f * escala, y0 + altura - nivelAltura, esq, nivelAltura), corNivel);
            Caixa(new Rect(x0, y0, larguraBarra, altura), new Color(0.05f, 0.16f, 0.22f, 0.94f));
            float tamanhoVerde = barraH / Pista * altura;
            float yVerde = y0 + altura - barraY / Pista * altura - tamanhoVerde;
            Caixa(new Rect(x0 + 3f, yVerde, larguraBarra - 6f, tamanhoVerde), new Color(0.45f, 0.78f, 0.28f, 0.92f));
            Caixa(new Rect(x0 + 3f, yVerde, larguraBarra - 6f, 4f * escala), new Color(0.75f, 0.95f, 0.55f, 0.95f));
            float yPeixe = y0 + altura - peixeY / Pista * altura;
            float tamanhoPeixe = 16f * escala;
            // The serpent marker is drawn green and every other catch orange.
            Color corPeixe = nomePremio == "Sea serpent" ? new Color(0.15f, 0.72f, 0.32f) : new Color(0.95f, 0.55f, 0.16f);
            Caixa(new Rect(x0 + (larguraBarra - tamanhoPeixe) * 0.5f, yPeixe - tamanhoPeixe * 0.5f, tamanhoPeixe, tamanhoPeixe), corPeixe);
            GUI.Label(new Rect(x0 - 80f * escala, y0 - 32f * escala, larguraBarra + 120f * escala, 28f * escala), nomePremio, estilo);
            GUI.Label(new Rect(x0 - 180f * escala, y0 + altura + 8f * escala, larguraBarra + 280f * escala, 48f * escala), "Hold the left button to rise. Release to fall.", estilo);
        }

        /// <summary>
        /// Tints the white pixel with the colour and restores GUI.color so later GUI calls are
        /// unaffected.
        /// </summary>
        private void Caixa(Rect r, Color c)
        {
            Color antiga = GUI.color;
            GUI.color = c;
            GUI.DrawTexture(r, pixel);
            GUI.color = antiga;
        }

        /// <summary>
        /// Postfix on the recipe query. For the local player only, it reorders or extends the
        /// returned list in place.
        /// </summary>
        [HarmonyPatch(typeof(Player), "GetAvailableRecipes")]
        private static class NoTopo
        {
            private static void Postfix(Player __instance, ref List<Recipe> available)
            {
                if (Inst == null || !Inst.Ligado.Value || available == null) return;
                if (__instance != Player.m_localPlayer) return;
                ColocarNaLista(available);
            }
        }

        /// <summary>
        /// Recipes for these items are used to learn which station the crafting list is showing,
        /// and that station is given to the rod.
        /// </summary>
        private static bool EhBancada(string nome)
        {
            return nome == "Hammer" || nome == "Torch" || nome == "Bow" || nome == "Club" || nome == "ArrowWood" || nome == "ArrowFire" || nome == "ArrowFlint";
        }

        /// <summary>
        /// Scans for the rod recipe's index and for a station taken from a known workbench item,
        /// and stops if no such station appears. A rod found further down is moved to index 0. A
        /// missing rod gets the shared recipe inserted, bound to that station.
        /// </summary>
        public static void ColocarNaLista(List<Recipe> lista)
        {
            if (Inst == null || !Inst.Ligado.Value || lista == null) return;
            CraftingStation bancada = null;
            int minha = -1;
            for (int i = 0; i < lista.Count; i++)
            {
                Recipe r = lista[i];
                if (r == null || r.m_item == null || r.m_item.gameObject == null) continue;
                string nome = r.m_item.gameObject.name;
                if (nome == "FishingRod") minha = i;
                if (bancada == null && EhBancada(nome) && r.m_craftingStation != null) bancada = r.m_craftingStation;
            }
            if (bancada == null) return;

            if (minha > 0)
            {
                Recipe achada = lista[minha];
                lista.RemoveAt(minha);
                lista.Insert(0, achada);
                AvisarLista();
            }
            else if (minha == 0)
            {
                AvisarLista();
            }
            else
            {
                Recipe compartilhada = ReceitaDaBancada(bancada);
                if (compartilhada == null) return;
                lista.Insert(0, compartilhada);
                AvisarLista();
            }
        }

        private static void AvisarLista()
        {
            if (Inst != null && !Inst.entrouNaLista)
            {
                Inst.entrouNaLista = true;
                Inst.Logger.LogInfo("Fishing rod placed at the top of crafting");
            }
        }

        /// <summary>
        /// Binds the shared recipe to the station found in the list at level 1, registering first
        /// when Receita is still null.
        /// </summary>
        private static Recipe ReceitaDaBancada(CraftingStation bancada)
        {
            if (Receita != null)
            {
                Receita.m_craftingStation = bancada;
                Receita.m_enabled = true;
                Receita.m_minStationLevel = 1;
                return Receita;
            }
            if (ObjectDB.instance == null) return null;
            Registrar(ObjectDB.instance);
            if (Receita == null) return null;
            Receita.m_craftingStation = bancada;
            Receita.m_enabled = true;
            Receita.m_minStationLevel = 1;
            return Receita;
        }

        /// <summary>
        /// Runs before the crafting panel builds its list, so the rod is already first when it is
        /// drawn.
        /// </summary>
        [HarmonyPatch(typeof(InventoryGui), "UpdateRecipeList")]
        private static class NaAba
        {
            private static void Prefix(List<Recipe> recipes)
            {
                ColocarNaLista(recipes);
            }
        }

        /// <summary>
        /// Registers as soon as ObjectDB wakes.
        /// </summary>
        [HarmonyPatch(typeof(ObjectDB), "Awake")]
        private static class AoAcordar
        {
            private static void Postfix(ObjectDB __instance)
            {
                Registrar(__instance);
            }
        }

        /// <summary>
        /// Registers again after ObjectDB copies from another database.
        /// </summary>
        [HarmonyPatch(typeof(ObjectDB), "CopyOtherDB")]
        private static class AoCopiar
        {
            private static void Postfix(ObjectDB __instance)
            {
                Registrar(__instance);
            }
        }

        /// <summary>
        /// Skips Attack.Start for the local player holding the rod, so the stock rod attack never
        /// runs and the left click reaches Update.
        /// </summary>
        [HarmonyPatch(typeof(Attack), "Start")]
        private static class SemAtaqueDaVara
        {
            private static bool Prefix(Humanoid ___m_character)
            {
                if (Inst == null || !Inst.Ligado.Value) return true;
                if (___m_character != Player.m_localPlayer) return true;
                if (!ComVara(Player.m_localPlayer)) return true;
                return false;
            }
        }

        /// <summary>
        /// For the local player holding the rod, it forces HaveAmmo to false and skips the original
        /// check.
        /// </summary>
        [HarmonyPatch(typeof(Attack), "HaveAmmo")]
        private static class SemAvisoDeIsca
        {
            private static bool Prefix(Humanoid ___m_character, ref bool __result)
            {
                if (Inst == null || !Inst.Ligado.Value) return true;
                if (___m_character != Player.m_localPlayer) return true;
                if (!ComVara(Player.m_localPlayer)) return true;
                __result = false;
                return false;
            }
        }

        /// <summary>
        /// Makes StartAttack report false and skip the original for the local player holding the
        /// rod. Other characters are unaffected.
        /// </summary>
        [HarmonyPatch(typeof(Humanoid), "StartAttack")]
        private static class SemAtaqueVanilla
        {
            private static bool Prefix(Humanoid __instance, ref bool __result)
            {
                if (Inst == null || !Inst.Ligado.Value) return true;
                Player jogador = __instance as Player;
                if (jogador == null || Player.m_localPlayer != jogador) return true;
                if (!ComVara(jogador)) return true;
                __result = false;
                return false;
            }
        }
    }
}
