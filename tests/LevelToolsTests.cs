/*
 * Builds a small level in code, loads it as a scene and checks the editor-side tools against it.
 * Those tools are the colour schemes, the per-level looks of towers and enemies, the editor
 * refresh of doors, platforms and symbols, the terrain noise, and a few small movement and timer
 * helpers. BuildLevel creates every object and then runs the same refresh the editor would run.
 * LoadLevel registers BuildLevel and loads it, so the scene fields are only set once a test has
 * called LoadLevel. The terrain and helper tests skip the level: they build bare objects and step
 * frames through EngineHost.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class LevelToolsTests : GameTest
    {
        /// <summary>
        /// These are assigned inside BuildLevel while the scene loads, so they stay null until
        /// LoadLevel has run.
        /// </summary>
        LevelColorScheme schemes;
        GameObject floorSingle, floorMulti, hiddenRock;
        Tower tower;
        Enemy enemy;
        Int_SimpleDoor door;
        Int_MovingPlatform platform, triggeredPlatform;
        LevelElement element;
        Switch sw;

        /// <summary>
        /// Makes n new materials named with a running index, e.g. Mats("tower", 3) gives tower0,
        /// tower1 and tower2, so the asserts can tell which array a renderer received by name
        /// alone.
        /// </summary>
        static Material[] Mats(string name, int n) => Enumerable.Range(0, n).Select(i => new Material { name = name + i }).ToArray();
        static Sprite Sprite(string name) => new Sprite { name = name };
        static Image Img(Transform parent, string name, string sprite) => Build.Child<Image>(parent, name, default, i => i.sprite = Sprite(sprite));

        /// <summary>
        /// Gives the object the same string as name and tag, and a MeshRenderer with `slots`
        /// materials named "old" + tag + index. A renderer that was not recoloured therefore still
        /// reads, e.g., "oldRocks0".
        /// </summary>
        static GameObject Tagged(string tag, int slots = 1)
        {
            GameObject go = Build.Obj(tag, null, default, tag);
            go.AddComponent<MeshRenderer>().sharedMaterials = Mats("old" + tag, slots);
            return go;
        }

        /// <summary>A small level as the editor saved it: tagged scenery, schemes, a door with a switch, a platform, a tower, an enemy.</summary>
        void BuildLevel()
        {
            Level.Common(out GameLogic gl);
            Build.Add<LevelElementStart>(Build.Obj("Start", null, default, "StartTile"), s => s.playerSpawnPositions = new[] { s.transform });
            Build.Add<DecoBuilder>(Build.Obj("DecoBuilder"), d => { d.levelBuilder = Find<LevelBuilder>(); d.allDecoPrefabs = new GameObject[0]; });

            // Dawn sits at index 0 and Dusk at index 1. Only Dusk has a fog colour other than
            // white, so applying index 1 changes the fog and camera colour in a way the test can
            // see.
            schemes = Build.Add<LevelColorScheme>(Build.Obj("Schemes"), s => s.allColorSchemes = new[] { "Dawn", "Dusk" }.Select(id =>
                Build.Child<ColorScheme>(s.transform, id, default, c =>
                {
                    c.id = id;
                    c.fogColor = id == "Dusk" ? new Color(0.3f, 0.1f, 0.4f) : Color.white;
                    // Ground and mountains get two materials and the rest get one, which lets the
                    // floor checks tell a one-slot renderer from a two-slot one.
                    c.groundMats = Mats(id + "Ground", 2); c.rocksMats = Mats(id + "Rock", 1); c.mountainsMats = Mats(id + "Mountain", 2);
                    c.crystalMats = Mats(id + "Crystal", 1); c.plantMats = Mats(id + "Plant", 1);
                    c.crystalParticlePrefab = Build.Obj(id + "Shards", c.transform);
                })).ToArray());
            Tagged("Rocks"); Tagged("MountainsBG"); Tagged("Plants");
            // floorSingle has one material slot and floorMulti has two. The test expects the
            // single-slot floor to receive only groundMats[0].
            floorSingle = Tagged("Floor"); floorMulti = Tagged("Floor", 2);
            Build.Add<Destructible>(Tagged("Destructible"), d => d.coins = new Coin[0]);
            // A second Rocks object, switched off, checks that inactive scenery keeps its old
            // materials. GameObject.Find only returns active objects, so Find("Rocks") in the test
            // reaches the first one.
            hiddenRock = Tagged("Rocks");
            hiddenRock.SetActive(false);

            element = Build.Add<LevelElement>(Build.Obj("Room"));
            door = Build.Add<Int_SimpleDoor>(Build.Obj("SimpleDoor", element.transform), d =>
            {
                d.centerFillImage = Img(d.transform, "Center", "center_hex");
                d.blueFillSpriteQuad = Sprite("blue_quad"); d.yellowFillSpriteQuad = Sprite("yellow_quad");
                d.blueFillSpriteHex = Sprite("blue_hex"); d.yellowFillSpriteHex = Sprite("yellow_hex");
                // The Door/DoorParent nesting is the path the long-sides check looks up with
                // Transform.Find.
                Transform sides = Build.Obj("DoorParent", Build.Obj("Door", d.transform).transform).transform;
                Build.Obj("Door_sidesLong", sides); Build.Obj("Door_sides", sides);
                // Three symbols but only two distinct names: the refresh is expected to keep all
                // three symbols and list "Circle" once.
                foreach (string s in new[] { "Circle", "Circle", "Square" }) Build.Child<Symbol>(d.transform, s);
            });
            // The switch is the door's only activator. Its fullHP of 10 is what the test expects
            // as the door's totalActivatorHP.
            sw = Build.Child<Switch>(door.transform, "Switch", default, s =>
            {
                s.intScript = door; s.fullHP = 10;
                s.fillImage = Img(s.transform, "Fill_quad", "blue_quad");
                // onMats starts as the very same array as onMatsBlue, the untimed look.
                s.offMats = Mats("off", 1); s.onMatsBlue = s.onMats = Mats("blue", 1); s.onMatsYellow = Mats("yellow", 1);
            });
            Build.Add<IntBuilder>(door.gameObject, b => { b.intScript = door; b.activatorPrefabs = new GameObject[0]; });
            // An inactive spare door under the same room: the refresh must leave it out of
            // element.interactiveElements.
            Build.Add<Int_SimpleDoor>(Build.Obj("Spare", element.transform)).gameObject.SetActive(false);

            // One platform without any activator and one driven by a MultiTrigger, to compare how
            // the refresh marks each.
            platform = Platform("Platform", false);
            triggeredPlatform = Platform("TriggeredPlatform", true);
            Build.Add<particleColorChanger>(Build.Obj("Sparks"), c => c.colorChangeList = new[] { new particleColorChanger.colorChange {
                colored_ParticleSystem = new[] { Build.Obj("Spark").AddComponent<ParticleSystem>() }, customer_Gradient = new Gradient() } });

            GameObject t = Build.Obj("Tower", null, new Vector3(40, 0, 40));
            tower = Build.Add<Tower>(t, w =>
            {
                w.lifebarScalers = new[] { Build.Obj("Lifebar", t.transform).transform };
                Build.Obj("Bar", w.lifebarScalers[0]).AddComponent<MeshRenderer>();
                w.meshRenderersToRecolor = new[] { Build.Obj("Body", t.transform).AddComponent<MeshRenderer>() };
                // Three materials per tower level, so ApplyLevel(2) should pick the ones named
                // "lifebar2" and "tower2".
                w.lifebarMatsPerTowerLevel = Mats("lifebar", 3); w.matsPerTowerLevel = Mats("tower", 3);
                w.deathParticles = new GameObject[0]; w.maxDist = 20;
                w.intScript = Build.Add<Int_Tower>(t, i => i.tower = w);
            });

            GameObject e = Build.Obj("Enemy", null, new Vector3(-40, 0, 40));
            enemy = Build.Add<Enemy>(e, en =>
            {
                en.hpDisplayParents = Enumerable.Range(0, 3).Select(i => Build.Obj("Hp" + i, e.transform).transform).ToArray();
                foreach (Transform p in en.hpDisplayParents) Build.Obj("Pip", p).AddComponent<MeshRenderer>();
                // Starts empty. ApplyEnemyLevel is expected to fill it with the renderer under the
                // one hp parent it leaves active.
                en.hpDisplayRenderers = new MeshRenderer[0];
                en.glow = Build.Obj("Glow", e.transform); en.glow.AddComponent<SpriteRenderer>();
                Build.Obj("Skin", e.transform).AddComponent<SkinnedMeshRenderer>();
                en.enemyMatsPerEnemyLevel = Mats("enemy", 3);
                en.glowColorsPerLevel = new[] { Color.green, Color.yellow, Color.red };
                en.meleeTrails = new[] { Build.Obj("Trail", e.transform).AddComponent<SpriteRenderer>() };
                // Per-level scale, so enemy level 1 should give a uniform scale of 1.5.
                en.enemyScalePerLevel = new[] { 1f, 1.5f, 2f };
                en.deadColliders = new Collider[0];
            });

            // The editor's refresh before the scene was saved.
            foreach (A_InteractiveElement i in Object.FindObjectsOfType<A_InteractiveElement>()) i.UpdateInEditor();
            // The room's refresh runs after every interactive element has run its own refresh.
            element.UpdateInEditor();
        }

        static Int_MovingPlatform Platform(string name, bool triggered)
        {
            // Each platform gets one Circle symbol, and its far end is placed 5 units along local
            // z.
            Int_MovingPlatform p = Build.Add<Int_MovingPlatform>(Build.Obj(name), x => Build.Child<Symbol>(x.transform, "Circle"));
            p.max.localPosition = new Vector3(0, 0, 5);
            if (triggered) Build.Child<MultiTrigger>(p.transform, "MultiTrigger", default, t => t.intScript = p);
            return p;
        }

        void LoadLevel()
        {
            // The half-second waits before and after loading let pending frames run, so the scene
            // and its components are in place before the test reads the fields.
            SceneManager.RegisterScene("ToolsLevel", 20, BuildLevel);
            Wait(0.5f);
            SceneManager.LoadNow("ToolsLevel");
            Wait(0.5f);
        }

        [Fact]
        public void ColorSchemeAndLevelsRecolourTheLevel()
        {
            LoadLevel();
            // Index 1 is Dusk.
            schemes.ApplyColorScheme(1);
            ColorScheme dusk = schemes.allColorSchemes[1];
            Assert.Same(dusk, schemes.selectedColorScheme);
            Assert.Equal(dusk.rocksMats, GameObject.Find("Rocks").GetComponent<MeshRenderer>().sharedMaterials);
            // The inactive rock still holds its own material.
            Assert.Equal("oldRocks0", hiddenRock.GetComponent<MeshRenderer>().sharedMaterial.name);
            Assert.Equal(dusk.groundMats, floorMulti.GetComponent<MeshRenderer>().sharedMaterials);
            // A one-slot floor takes only the first ground material, not the whole two-material
            // array.
            Assert.Equal(new[] { dusk.groundMats[0] }, floorSingle.GetComponent<MeshRenderer>().sharedMaterials);
            Assert.Equal(dusk.mountainsMats, GameObject.Find("MountainsBG").GetComponent<MeshRenderer>().sharedMaterials);
            Assert.Equal(dusk.plantMats, GameObject.Find("Plants").GetComponent<MeshRenderer>().sharedMaterials);
            GameObject crystal = GameObject.Find("Destructible");
            Assert.Equal(dusk.crystalMats, crystal.GetComponent<MeshRenderer>().sharedMaterials);
            Assert.Same(dusk.crystalParticlePrefab, crystal.GetComponent<Destructible>().deathParticlePrefab);
            Assert.Equal(dusk.fogColor, RenderSettings.fogColor);
            Assert.Equal(dusk.fogColor, Camera.main.backgroundColor);
            var sparks = Find<particleColorChanger>().colorChangeList[0];
            // The colour changer writes its gradient into each listed particle system's colour
            // over lifetime.
            Assert.Same(sparks.customer_Gradient, sparks.colored_ParticleSystem[0].colorOverLifetime.color.gradient);

            // Tower level 2 selects the index-2 entry of both material arrays.
            tower.ApplyLevel(2);
            Assert.Equal("lifebar2", tower.lifebarScalers[0].GetChild(0).GetComponent<MeshRenderer>().sharedMaterials.Single().name);
            Assert.Equal("tower2", tower.meshRenderersToRecolor[0].sharedMaterials.Single().name);

            enemy.ApplyEnemyLevel(1);
            Assert.Equal("enemy1", enemy.GetComponentInChildren<SkinnedMeshRenderer>().sharedMaterials.Single().name);
            // Enemy level 1 leaves only the second hp parent active.
            Assert.Equal(new[] { false, true, false }, enemy.hpDisplayParents.Select(p => p.gameObject.activeSelf));
            Assert.Equal(new[] { enemy.hpDisplayParents[1].GetChild(0).GetComponent<MeshRenderer>() }, enemy.hpDisplayRenderers);
            Assert.Equal(Color.yellow, enemy.glow.GetComponent<SpriteRenderer>().color);
            Assert.Same(enemy.meleeTrailPerLevel[1], enemy.meleeTrails[0].sprite);
            Assert.Equal(new Vector3(1.5f, 1.5f, 1.5f), enemy.transform.localScale);
            Wait(1);
            // The one-second wait lets later frames run, so exceptions thrown after the calls are
            // also caught.
            Assert.Equal(0, Debug.exceptionCount);
        }

        [Fact]
        public void EditorRefreshFillsSymbolsActivatorsAndTheTimedLook()
        {
            LoadLevel();
            // The refresh gathered the child switch as the door's only activator.
            Assert.Equal(new A_Activator[] { sw }, door.allActivators);
            Assert.Equal(3, door.symbols.Length);
            // The names are distinct and listed in the order they first appear among the symbols.
            Assert.Equal(new[] { "Circle", "Square" }, door.symbolNames);
            // A switch alone does not make the door depend on how many players there are.
            Assert.False(door.playerNumberDependent);
            Assert.Equal(10, door.totalActivatorHP);
            Assert.Equal(new A_InteractiveElement[] { door }, element.interactiveElements);
            Assert.Same(Find<GameLogic>(), tower.gl);

            // ApplySymbol shows every symbol whose name matches and hides the rest, so both
            // Circles appear together.
            door.ApplySymbol("Square");
            Assert.Equal(new[] { false, false, true }, door.symbols.Select(s => s.gameObject.activeSelf));
            door.ApplySymbol("Circle");
            Assert.Equal(new[] { true, true, false }, door.symbols.Select(s => s.gameObject.activeSelf));
            door.HideSymbol();
            Assert.All(door.symbols, s => Assert.False(s.gameObject.activeSelf));
            // Refreshing again after hiding keeps three symbols, not a duplicated or shrunk list.
            door.UpdateInEditor();
            Assert.Equal(3, door.symbols.Length);

            // A platform without activators moves by itself and shows no symbol; a multi trigger
            // first makes the element depend on the player count.
            Assert.False(platform.requiresActivation || platform.playerNumberDependent);
            Assert.False(platform.symbols.Single().gameObject.activeSelf);
            Assert.True(triggeredPlatform.requiresActivation && triggeredPlatform.playerNumberDependent);
            Assert.True(triggeredPlatform.symbols.Single().gameObject.activeSelf);

            // Long sides show the long door piece and hide the short one.
            door.UseLongSides(true);
            Transform sides = door.transform.Find("Door/DoorParent");
            Assert.True(sides.Find("Door_sidesLong").gameObject.activeSelf);
            Assert.False(sides.Find("Door_sides").gameObject.activeSelf);

            // The timed look: yellow sprites of the same shape, the switch lights yellow.
            door.UseTimedSwitch(true);
            Assert.True(door.isTimed);
            // The centre image started with a hex sprite and the switch fill with a quad sprite,
            // so each keeps its shape and only turns yellow.
            Assert.Equal("yellow_hex", door.centerFillImage.sprite.name);
            Assert.Equal("yellow_quad", sw.fillImage.sprite.name);
            Assert.Same(sw.onMatsYellow, sw.onMats);
            // Switching back restores the blue sprites and the blue "on" materials.
            door.UseTimedSwitch(false);
            Assert.Equal("blue_hex", door.centerFillImage.sprite.name);
            Assert.Equal("blue_quad", sw.fillImage.sprite.name);
            Assert.Same(sw.onMatsBlue, sw.onMats);
            Assert.Equal(0, Debug.exceptionCount);
        }
    
        /// <summary>
        /// Lays out columns × rows vertices on a 1.3-unit grid, with vertex i at column i % columns
        /// and row i / columns. With 31 columns, vertex 33 sits at x 2.6 and z 1.3. The mesh is
        /// returned so the test can read it after TerrainTest has run.
        /// </summary>
        static Mesh Grid(int columns, int rows)
        {
            GameObject go = Build.Obj("Terrain");
            Mesh mesh = go.AddComponent<MeshFilter>().mesh;
            mesh.vertices = Enumerable.Range(0, columns * rows).Select(i => new Vector3(i % columns * 1.3f, 0, i / columns * 1.3f)).ToArray();
            go.AddComponent<TerrainTest>();
            return mesh;
        }

        /// <summary>
        /// The expected base height of a vertex is Perlin noise sampled at a third of x and z and
        /// scaled by 3, so it lies between 0 and 3.
        /// </summary>
        static float Noise(Vector3 v) => Mathf.PerlinNoise(v.x / 3, v.z / 3) * 3;

        [Fact]
        public void TerrainFollowsPerlinNoiseAndVertexColoursFollowHeight()
        {
            // A fixed seed makes the raised spots land on the same vertices in every run.
            Random.InitState(7);
            Mesh terrain = Grid(31, 31);
            Mesh strip = Grid(32, 1);  // every seed is too close to the edge
            GameObject shaded = Build.Obj("Shaded");
            Mesh heights = shaded.AddComponent<MeshFilter>().mesh;
            // Heights -1, 0.5 and 2 should map to red, to the half blend (0.5, 0.5, 0) and to
            // green.
            heights.vertices = new[] { new Vector3(0, -1, 0), new Vector3(0, 0.5f, 0), new Vector3(0, 2, 0) };
            shaded.AddComponent<meshColorsByUnity>();
            // One frame lets the added components run and rewrite the meshes.
            EngineHost.Frame();

            Assert.Equal(new[] { Color.red, new Color(0.5f, 0.5f, 0), Color.green }, heights.colors);
            Assert.All(strip.vertices, v => Assert.Equal(Noise(v), v.y, 4));

            Vector3[] vs = terrain.vertices;
            // A vertex counts as raised when its height differs from the plain noise by more than
            // 1e-4.
            var raised = Enumerable.Range(0, vs.Length).Where(i => System.Math.Abs(vs[i].y - Noise(vs[i])) > 1e-4f).ToList();
            // Each raised spot is four vertices, so 4 to 20 vertices means one to five spots.
            Assert.InRange(raised.Count, 4, 20);
            // Raised spots are squares of four: a seed, its left neighbour and the two below, at three times the seed's noise.
            Assert.All(raised, i => Assert.Contains(raised, s => new[] { s, s - 1, s - 31, s - 32 }.Contains(i)
                && System.Math.Abs(vs[s].y - 3 * Noise(vs[s])) < 1e-3f && vs[i].y == vs[s].y));
            // Only heights change: every vertex keeps its x and z on the 1.3 grid.
            Assert.All(vs.Select((v, i) => (v, i)), p => Assert.Equal(new Vector2(p.i % 31 * 1.3f, p.i / 31 * 1.3f), new Vector2(p.v.x, p.v.z)));
            Assert.Equal(0, Debug.exceptionCount);
        }

        [Fact]
        public void HelpersSpinBobFollowAndDestroyAfterTheirTime()
        {
            // The wait lets earlier frames settle before the helpers are created.
            Wait(0.5f);
            // The speed is applied per frame: 45 frames at 3 degrees give the 135 degrees checked
            // below.
            Transform spinner = Build.Add<Rotate>(Build.Obj("Spinner"), r => r.speed = new Vector3(0, 3, 0)).transform;
            // It bobs around y = 2 with amplitude 0.5, so its height must stay within 1.5 to 2.5
            // while x and z stay at 1 and 3.
            Transform hover = Build.Add<HoverObject>(Build.Obj("Hover", null, new Vector3(1, 2, 3)), h => { h.verticalSpeed = 4; h.amplitude = 0.5f; }).transform;
            Transform target = Build.Obj("Target", null, new Vector3(5, 0, 5)).transform;
            Transform follower = Build.Add<StickToTransform>(Build.Obj("Follower"), s => { s.stickTo = target; s.includeRotation = true; }).transform;
            // A follower with no target must run its frames without throwing.
            Build.Add<StickToTransform>(Build.Obj("Loose"));
            // The checks below expect the 45 frames to outlast the 0.5 s of Puff but not the 1 s
            // of Shard, and Shard to be gone 0.2 s later.
            GameObject shard = Build.Add<SelfDestruct>(Build.Obj("Shard"), s => s.lifetime = 1).gameObject;
            GameObject puff = Build.Add<destroyMe>(Build.Obj("Puff"), d => d.deathtimer = 0.5f).gameObject;

            var heights = new System.Collections.Generic.List<float>();
            for (int i = 0; i < 45; i++)
            {
                target.position += new Vector3(0.1f, 0, 0);
                target.rotation = Quaternion.Euler(0, i * 2, 0);
                EngineHost.Frame();
                heights.Add(hover.position.y);
                // The follower copies the target's position and, with includeRotation set, its
                // rotation in the same frame.
                Assert.Equal(target.position, follower.position);
                Assert.Equal(target.rotation, follower.rotation);
            }
            Assert.Equal(135, spinner.eulerAngles.y, 1);
            Assert.All(heights, y => Assert.InRange(y, 1.5f, 2.5f));
            // Low and high extremes show the object really bobs rather than sitting still within
            // the range.
            Assert.True(heights.Min() < 1.7f && heights.Max() > 2.3f);
            Assert.Equal(new Vector2(1, 3), new Vector2(hover.position.x, hover.position.z));
            Assert.True(puff == null);
            Assert.True(shard != null);
            Wait(0.2f);
            Assert.True(shard == null);
            Assert.Equal(0, Debug.exceptionCount);
        }
    }
}
