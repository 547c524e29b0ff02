/*
 * The world of each scene: World with its gameplay components, modes, upgrades and themes, and
 * the critter, nut and powerup prefabs they instantiate.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

public static partial class Scenes
{
    // The field runs from -size to size in x; critters walk in from the left towards the right
    // edge, and the slingshot at the left fires nuts to the right at play depth 0.4.
    static World BuildWorld(WorldType type, Transform canvas)
    {
        GameObject root = Obj(null, "World");
        root.AddComponent<AudioSource>();
        World world = root.AddComponent<World>();
        Transform t = root.transform;
        world.type = type;
        // With size 10 the field spans x from -10 to 10, so the slingshot that BuildSlingshot
        // places at x -7 stands 3 units inside the left edge.
        world.size = 10;
        world.maxLives = 5;
        // Play starts with 3 lives under a cap of 5, so two lives can be gained before the cap is
        // reached.
        world.startingLives = 3;
        world.timeStopAcceleration = 2f;
        // BlankMaterial makes a new Material on every call. The ground, the clouds and each
        // backdrop, grass and obstacle layer therefore get separate instances, and changing one
        // leaves the others as they are.
        world.groundMaterial = BlankMaterial();

        world.backdrop = BuildBackdrop(t);
        world.clouds = Obj(t, "Clouds").AddComponent<Clouds>();
        world.clouds.xBuffer = 6f;
        world.clouds.zRange = new Vector2(30f, 50f);
        world.clouds.material = BlankMaterial();
        world.clouds.meshes = Many(3, i => new Mesh());
        // Flowers and grass share one builder and differ only in name and depth: flowers at zDepth
        // 6, one unit deeper than the grass at 5.
        world.flowers = BuildGrass(t, "Flowers", 6f);
        world.grass = BuildGrass(t, "Grass", 5f);
        // Order matters here. Obstacles are built before the slingshot because BuildSlingshot
        // stores the Obstacles reference it is handed. Critters and powerups build their prefabs
        // as standalone objects with no parent.
        world.obstacles = BuildObstacles(t);
        world.critters = BuildCritters(t);
        world.powerups = BuildPowerups(t);
        world.slingshot = BuildSlingshot(t, canvas, world.obstacles);

        world.ground = Obj(t, "Ground").AddComponent<MeshRenderer>();
        // The stump is parented to the slingshot rather than to the root, so it sits at the
        // slingshot's position. Its mesh is left empty here, and each theme carries a stumpMesh.
        world.stump = Obj(world.slingshot.transform, "Stump").AddComponent<MeshFilter>();
        GameObject music = Obj(t, "Music");
        music.AddComponent<AudioSource>().clip = new AudioClip();
        // The Music component shares its object with the AudioSource whose clip is set on the line
        // above.
        world.music = music.AddComponent<Music>();
        world.sun = Obj(t, "Sun").AddComponent<Light>();
        world.volume = Obj(t, "Volume").AddComponent<Volume>();
        // The volume gets a fresh profile with a Bloom override added. Each theme carries a bloom
        // flag, and BuildTheme sets it false only for the Park theme.
        world.volume.profile = new VolumeProfile();
        world.volume.profile.Add<Bloom>();

        // Endless is at index 0 and Scavenger at index 1. BuildMode gives both the same nut and
        // powerup tables; they differ only in names, description and the money and rounds flags.
        world.modes = new[] { BuildMode(GameModeType.Endless), BuildMode(GameModeType.Scavenger) };
        // BuildUpgrades fills its array by (int)UpgradeType, so world.upgrades[(int)type] is the
        // entry for that type.
        world.upgrades = BuildUpgrades();
        // Cumulative rarity thresholds: common up to the first, uncommon up to the second.
        world.upgradeProbabilities = new[] { 0.6f, 0.9f };
        // The starter shop uses the same two-threshold form but leans further towards common. It
        // gives 75% common against 60%, and only draws beyond 0.97, the last 3%, fall past the
        // second threshold, against 10% beyond 0.9 above.
        world.starterProbabilities = new[] { 0.75f, 0.97f };
        world.upgradeRerolls = new[] { 1, 2, 3, 5 };
        world.upgradeBonus = new[] { 5, 6, 8, 10, 12 };
        world.upgradeTimeout = 60f;

        // Seven themes, each built from a sky colour, a ground colour and a sun temperature
        // ranging from 5200 for Egypt to 7500 for Canada. BuildTheme derives the gradients and
        // ground shades from the two colours.
        world.themes = new[]
        {
            BuildTheme(ThemeType.Park, "Park", ThemeWeatherType.None, new Color(0.55f, 0.8f, 1f), new Color(0.35f, 0.65f, 0.3f), 6500f),
            BuildTheme(ThemeType.France, "France", ThemeWeatherType.Flower, new Color(0.6f, 0.75f, 0.95f), new Color(0.45f, 0.6f, 0.3f), 6000f),
            BuildTheme(ThemeType.Canada, "Canada", ThemeWeatherType.Snowy, new Color(0.75f, 0.85f, 0.95f), new Color(0.85f, 0.9f, 0.95f), 7500f),
            BuildTheme(ThemeType.Japan, "Japan", ThemeWeatherType.Flower, new Color(0.95f, 0.8f, 0.85f), new Color(0.4f, 0.6f, 0.35f), 6200f),
            BuildTheme(ThemeType.China, "China", ThemeWeatherType.Rainy, new Color(0.6f, 0.65f, 0.7f), new Color(0.35f, 0.5f, 0.3f), 7000f),
            BuildTheme(ThemeType.Taiwan, "Taiwan", ThemeWeatherType.Rainy, new Color(0.5f, 0.75f, 0.85f), new Color(0.3f, 0.6f, 0.35f), 6800f),
            BuildTheme(ThemeType.Egypt, "Egypt", ThemeWeatherType.None, new Color(0.95f, 0.85f, 0.6f), new Color(0.85f, 0.7f, 0.45f), 5200f),
        };
        // There is one particle system for each weather kind the themes use other than None:
        // Flower (France, Japan), Rainy (China, Taiwan) and Snowy (Canada).
        world.flowerWeather = Obj(t, "FlowerWeather").AddComponent<ParticleSystem>();
        world.rainWeather = Obj(t, "RainWeather").AddComponent<ParticleSystem>();
        world.snowWeather = Obj(t, "SnowWeather").AddComponent<ParticleSystem>();

        world.startSound = new AudioClip();
        // lifeSounds and upgradeSound are arrays of two clips each; every other sound here is a
        // single clip.
        world.lifeSounds = Many(2, i => new AudioClip());
        world.upgradeSound = Many(2, i => new AudioClip());
        world.killSound = new AudioClip();
        world.timeStopSound = new AudioClip();
        world.moneySound = new AudioClip();
        world.declineSound = new AudioClip();

        // The fade is opaque black (alpha 1) and takes 0.5.
        world.fadeColor = Color.black;
        world.fadeAlpha = 1f;
        world.fadeTime = 0.5f;
        return world;
    }

    static Material BlankMaterial()
    {
        return new Material(Shader.Find("Standard"));
    }

    /// <summary>
    /// Builds a gradient from one colour to the other, fully opaque at both ends. In the default
    /// blend mode the midpoint is the average of the two ends, so white to (1, 0.8, 0.2), the
    /// critter score colour, gives (1, 0.9, 0.6) at 0.5.
    /// </summary>
    static Gradient TwoColorGradient(Color from, Color to)
    {
        var gradient = new Gradient();
        gradient.SetKeys(new[] { new GradientColorKey(from, 0f), new GradientColorKey(to, 1f) },
            new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });
        return gradient;
    }

    /// <summary>
    /// Each backdrop layer gets its own material: hills, trees, clutter, skyline and skyline glow.
    /// The theme supplies the tree, clutter and skyline meshes and the colours.
    /// </summary>
    static Backdrop BuildBackdrop(Transform parent)
    {
        Backdrop backdrop = Obj(parent, "Backdrop").AddComponent<Backdrop>();
        backdrop.vertexCount = 48;
        backdrop.minimumHeight = -2f;
        backdrop.depthScale = 8f;
        backdrop.hillMaterial = BlankMaterial();
        backdrop.treeOffset = new Vector2(-0.5f, 0f);
        backdrop.treeOffsetMax = 4f;
        backdrop.treeOffsetLayer = 0.5f;
        backdrop.treeScaleLayer = 0.3f;
        backdrop.treeMaterial = BlankMaterial();
        backdrop.clutterDepth = 3f;
        backdrop.clutterMaterial = BlankMaterial();
        backdrop.skylineDepth = 60f;
        backdrop.skylineMaterial = BlankMaterial();
        backdrop.skylineGlowMaterial = BlankMaterial();
        return backdrop;
    }

    static Grass BuildGrass(Transform parent, string name, float depth)
    {
        Grass grass = Obj(parent, name).AddComponent<Grass>();
        grass.width = 11f;
        grass.rotation = new Vector2(-8f, 8f);
        grass.zDepth = depth;
        grass.materialNormal = BlankMaterial();
        grass.materialLow = BlankMaterial();
        grass.mesh = Many(3, i => new Mesh());
        // The four quality arrays hold three entries each and line up index for index. At every
        // index the mobile scale is below the normal one (0.25 vs 0.4, 0.5 vs 0.7, 0.8 vs 1).
        // Cluster radius scale falls as cluster size scale rises.
        grass.qualityScale = new[] { 0.4f, 0.7f, 1f };
        grass.qualityScaleMobile = new[] { 0.25f, 0.5f, 0.8f };
        grass.clusterSizeScale = new[] { 0.5f, 0.75f, 1f };
        grass.clusterRadiusScale = new[] { 1.5f, 1.2f, 1f };
        return grass;
    }

    // Coconuts leave walls and walnuts leave puddles, but only while an upgrade listed here is
    // held; the last held entry sets the obstacle's width and lifetime.
    static Obstacles BuildObstacles(Transform parent)
    {
        Obstacles obstacles = Obj(parent, "Obstacles").AddComponent<Obstacles>();
        // Entry gives every obstacle upgrade its own empty mesh. Its duration and scale are the
        // per-upgrade lifetime and width the comment above refers to.
        ObstacleUpgrade Entry(UpgradeType type, float duration, float scale)
        {
            return new ObstacleUpgrade { type = type, mesh = new Mesh(), duration = duration, scale = scale };
        }
        // Under the last-held rule above, array order decides between held upgrades. Holding both
        // Bubble Tea and Parking Ticket gives Parking Ticket's duration 16 and scale 2.5, not
        // Bubble Tea's scale 3.
        obstacles.puddleUpgrades = new[]
        {
            Entry(UpgradeType.PaperStraw, 6f, 1.5f), Entry(UpgradeType.BananaPeel, 8f, 2f),
            Entry(UpgradeType.BubbleTea, 10f, 3f), Entry(UpgradeType.ParkingTicket, 16f, 2.5f),
        };
        // Every wall entry has scale 0.6 and duration 8, except Spare Boards at 10 and Thorns at
        // 14 with scale 1. Thorns is the last entry, so holding it with any other wall upgrade
        // gives the wider, longer wall.
        obstacles.wallUpgrades = new[]
        {
            Entry(UpgradeType.DartBoard, 8f, 0.6f), Entry(UpgradeType.SpareBoards, 10f, 0.6f),
            Entry(UpgradeType.ElectricFence, 8f, 0.6f), Entry(UpgradeType.SillyPutty, 8f, 0.6f),
            Entry(UpgradeType.Spire, 8f, 0.6f), Entry(UpgradeType.Thorns, 14f, 1f),
        };
        // Obstacle depth 0.4 is the same depth the slingshot, its guide and the powerups are
        // given, so walls and puddles lie in the plane the nuts fly through.
        obstacles.knockbackSpeed = 4f;
        obstacles.knockbackDecay = 8f;
        obstacles.puddleSlow = 0.5f;
        obstacles.puddleMaxSpeed = 1f;
        obstacles.material = BlankMaterial();
        obstacles.depth = 0.4f;
        return obstacles;
    }

    static Critters BuildCritters(Transform parent)
    {
        Critters critters = Obj(parent, "Critters").AddComponent<Critters>();
        // Regular types in the order the spawn generator draws them, then the bonus types.
        critters.critterPrefabs = new[]
        {
            BuildCritter<Critter>(CritterType.Hamster, 1.2f, 1, false, true),
            BuildCritter<Critter>(CritterType.Squirrel, 1.8f, 2, false, true),
            BuildCritter<Critter>(CritterType.Goose, 1.5f, 2, true, true),
            BuildCritter<Critter>(CritterType.Chicken, 1.4f, 1, true, true),
            BuildCritter<Critter>(CritterType.Dog, 2.2f, 3, false, true),
        };
        // Index 4 is the Dog, the fifth entry above; reordering that array would move this slow
        // resistance onto another type.
        critters.critterPrefabs[4].slowResistance = 0.3f;
        // Bonus types are built with falls false, so none gets a parachute. The grasshopper is not
        // a bird, so its box is centred 0.4 up and it gets two boots.
        Jumper jumper = BuildCritter<Jumper>(CritterType.Grasshopper, 1.8f, 5, false, false);
        jumper.jumpSpeed = 7f;
        jumper.jumpDelay = 0.6f;
        jumper.landThreshold = -2f;
        jumper.gravity = -15f;
        Critter mangolin = BuildCritter<Critter>(CritterType.Mangolin, 3f, 6, false, false);
        // The mangolin is built with falls false, which skips BuildCritter's goggles, so they are
        // added here under bodyParts[0], which is the Body object.
        mangolin.goggles = Obj(mangolin.bodyParts[0].transform, "Goggles");
        // The hawk is the only critter that is a bird and cannot fall, which makes it the only one
        // whose box is centred on the root at y 0.
        critters.bonusPrefabs = new[] { jumper, BuildCritter<Flier>(CritterType.Hawk, 2.5f, 5, true, false), mangolin };
        // Prefabs are registered only after every field above is set, including the Dog's slow
        // resistance, the grasshopper's jump values and the mangolin's goggles.
        foreach (Critter prefab in critters.critterPrefabs)
            Engine.MakePrefab(prefab.gameObject);
        foreach (Critter prefab in critters.bonusPrefabs)
            Engine.MakePrefab(prefab.gameObject);

        // The critters share two parachute meshes and a pool size of 4.
        critters.parachutes = Many(2, i => new Mesh());
        critters.poolSize = 4;
        critters.depth = 0.05f;
        critters.fallHeight = new Vector2(6f, 8f);
        critters.fallPosition = new Vector2(-2f, 2f);
        critters.fallPositionGain = new Vector2(-0.1f, 0.2f);
        critters.fallPositionMax = new Vector2(-6f, 6f);
        // In each pair the gain has the sign that moves the base towards its limit. Spawn rate
        // starts at 2.5..4 with negative gains towards 0.8..1.5, and bonus rate starts at 12..20
        // towards 6..10. Fall position instead widens from -2..2 by -0.1 and +0.2 towards -6..6.
        critters.spawnRateBase = new Vector2(2.5f, 4f);
        critters.spawnRateGain = new Vector2(-0.04f, -0.06f);
        critters.spawnRateLimit = new Vector2(0.8f, 1.5f);
        critters.fallProbability = new Vector2(0.1f, 0.4f);
        critters.fallProbabilityGain = 0.01f;
        critters.bonusScoreRange = new Vector2Int(10, 40);
        critters.bonusRateBase = new Vector2(12f, 20f);
        critters.bonusRateGain = new Vector2(-0.5f, -1f);
        critters.bonusRateLimit = new Vector2(6f, 10f);
        critters.bonusFlierHeight = new Vector2(3f, 5f);
        critters.bonusJumperHeight = new Vector2(0.5f, 1.5f);
        critters.dyingTimeout = 1f;
        critters.speedScaleBase = new Vector2(0.8f, 1.2f);
        critters.speedScaleGain = new Vector2(0.01f, 0.015f);
        return critters;
    }

    // A critter: a box collider at the root that nut sweeps and blasts find, a body with its
    // outfit, a parachute for the types that can fall, and a small canvas with the score popup.
    static T BuildCritter<T>(CritterType type, float speed, int points, bool bird, bool falls) where T : Critter
    {
        // Each critter root is created without a parent, so it stands alone as a prefab rather
        // than under World.
        GameObject go = Obj(null, type.ToString());
        go.AddComponent<Animator>();
        go.AddComponent<AudioSource>();
        go.AddComponent<Rigidbody>();
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.size = new Vector3(0.8f, 0.8f, 2f);
        // The centre y of 0.4 is half the 0.8 box height, which puts the bottom of the box at the
        // root's y 0. Only a bird that cannot fall, the hawk, keeps its box centred on the root.
        // The z size of 2 makes the box reach 1 unit to each side of the critter's plane.
        box.center = new Vector3(0f, bird && !falls ? 0f : 0.4f, 0f);
        T critter = go.AddComponent<T>();
        critter.type = type;
        critter.baseSpeed = speed;
        critter.fallSpeed = 1.5f;
        critter.parachuteSpeed = 1f;
        critter.parachuteRotationSpeed = 20f;
        critter.parachuteHeight = new Vector2(0f, 1.5f);
        critter.parachuteAngle = new Vector2(-15f, 15f);
        critter.points = points;
        critter.pointsFalling = 1;
        critter.bird = bird;
        critter.deathSounds = Many(2, i => new AudioClip());
        critter.deathMinimal = new[] { new AudioClip() };

        GameObject body = Obj(go.transform, "Body");
        // There is a single body part, and the mangolin code in BuildCritters reaches the Body
        // through bodyParts[0].
        critter.bodyParts = new[] { body };
        critter.hat = Obj(body.transform, "Hat").AddComponent<MeshFilter>();
        critter.scarf = Obj(body.transform, "Scarf").AddComponent<MeshFilter>();
        // Birds get an empty boots array rather than null, so Goose, Chicken and Hawk have no
        // boots while every other critter has two.
        critter.boots = bird ? new MeshFilter[0] : Many(2, i => Obj(body.transform, "Boot" + i).AddComponent<MeshFilter>());
        // Only the five regular critters fall, so they get a parachute and goggles. Goose and
        // Chicken are both birds and fallers, so they get a parachute but no boots.
        if (falls)
        {
            critter.parachute = Obj(go.transform, "Parachute").AddComponent<MeshFilter>();
            critter.goggles = Obj(body.transform, "Goggles");
        }
        critter.deathParticles = Obj(go.transform, "DeathParticles").AddComponent<ParticleSystem>();

        // The score canvas floats 1.2 above the critter root and is scaled by 0.01, so 100 canvas
        // units span one world unit.
        GameObject score = Ui(go.transform, "Score");
        score.AddComponent<Canvas>();
        score.transform.localPosition = new Vector3(0f, 1.2f, 0f);
        score.transform.localScale = Vector3.one * 0.01f;
        critter.scoreEffect = Img(score.transform, "ScoreEffect");
        critter.scoreText = Text(score.transform, "ScoreText");
        critter.scoreSize = new Vector2(28f, 56f);
        critter.scoreColor = TwoColorGradient(Color.white, new Color(1f, 0.8f, 0.2f));
        critter.scoreSpeed = 60f;
        critter.scoreFade = 1f;
        return critter;
    }

    static Powerups BuildPowerups(Transform parent)
    {
        Powerups powerups = Obj(parent, "Powerups").AddComponent<Powerups>();
        // Builds one prefab per PowerupType value below Count, in enum order, so
        // prefabs[(int)type] has that type. Each is a standalone object with a 0.4 sphere collider
        // for nut sweeps to meet.
        powerups.prefabs = Many((int)PowerupType.Count, i =>
        {
            GameObject go = Obj(null, ((PowerupType)i).ToString());
            go.AddComponent<SphereCollider>().radius = 0.4f;
            Powerup powerup = go.AddComponent<Powerup>();
            powerup.type = (PowerupType)i;
            Engine.MakePrefab(go);
            return powerup;
        });
        powerups.poolSize = 2;
        powerups.depth = 0.4f;
        return powerups;
    }

    static Slingshot BuildSlingshot(Transform parent, Transform canvas, Obstacles obstacles)
    {
        GameObject go = Obj(parent, "Slingshot");
        // x -7 puts the slingshot 3 units in from the left edge at size 10. z 0.4 matches the
        // depth set on the slingshot, guide, obstacles and powerups.
        go.transform.localPosition = new Vector3(-7f, 0f, 0.4f);
        Slingshot slingshot = go.AddComponent<Slingshot>();
        // The action is created with no bindings. The start program's fire command sets its phase
        // to Started, advances the frames, then sets it back to Waiting.
        slingshot.inputAction = new InputAction("Fire");

        // The fire prompt shown to beginners and in the tutorial, hidden until ShowPrompt.
        GameObject prompt = Ui(canvas, "SlingshotPrompt");
        slingshot.canvas = prompt.AddComponent<Canvas>();
        slingshot.promptGamepad = Img(prompt.transform, "PromptGamepad");
        slingshot.promptTouch = Img(prompt.transform, "PromptTouch");
        slingshot.promptDesktop = Img(prompt.transform, "PromptDesktop");
        // Each prompt image is inactive as well as the prompt object itself, so activating the
        // prompt alone reveals none of the three images.
        slingshot.promptGamepad.gameObject.SetActive(false);
        slingshot.promptTouch.gameObject.SetActive(false);
        slingshot.promptDesktop.gameObject.SetActive(false);
        prompt.SetActive(false);
        slingshot.promptBase = Color.white;
        slingshot.promptFade = 1f;

        // A nut leaves at 45 degrees with equal x and y speed: 3 at once, 8 after a 1 s draw
        // (landing near the right edge), 10 at most.
        slingshot.velocityRange = new Vector2(3f, 10f);
        // If the gain is per second, as the 1 s figure implies, 3 + 5 × 1.4 reaches the cap of 10
        // after a 1.4 s draw, and a longer draw fires no faster.
        slingshot.velocityGain = 5f;
        slingshot.depth = 0.4f;
        slingshot.poolSize = 4;
        // Only the pistachio has a non-zero explosion (3). The coconut is paired with walls and
        // the walnut with puddles. The coconut has the lowest loss (0.3 against 0.5) and 2
        // bounces, while the pistachio has only 1.
        slingshot.prefabs = new[]
        {
            BuildNut(NutType.Acorn, 0.5f, 3, ObstacleType.Invalid, 0f),
            BuildNut(NutType.Coconut, 0.3f, 2, ObstacleType.Wall, 0f),
            BuildNut(NutType.Walnut, 0.5f, 3, ObstacleType.Puddle, 0f),
            BuildNut(NutType.Pistachio, 0.5f, 1, ObstacleType.Invalid, 3f),
        };
        // This stores the Obstacles component built earlier in BuildWorld, which is why that call
        // comes first.
        slingshot.obstacles = obstacles;

        slingshot.animationBone = Obj(go.transform, "Arm");
        slingshot.nutBone = Obj(go.transform, "NutBone");
        // The nut bone sits 1.5 above the slingshot root, and the fire offset adds 0.2 along x.
        slingshot.nutBone.transform.localPosition = new Vector3(0f, 1.5f, 0f);
        slingshot.fireOffset = new Vector3(0.2f, 0f, 0f);
        slingshot.baseAngle = 0f;
        slingshot.drawAngleScale = -3f;
        slingshot.fireSpeed = 40f;
        slingshot.fireTimeout = 0.3f;

        slingshot.guide = Obj(go.transform, "Guide").AddComponent<Guide>();
        slingshot.guide.gameObject.AddComponent<LineRenderer>();
        slingshot.guide.resolution = 20;
        slingshot.guide.depth = 0.4f;
        // The guide uses gravity -10 and depth 0.4, the same gravity BuildNut gives every nut and
        // the same depth the slingshot has, and it draws with a resolution of 20.
        slingshot.guide.gravity = -10f;
        slingshot.guide.target = 0.1f;
        slingshot.hat = Obj(slingshot.animationBone.transform, "Hat").AddComponent<MeshFilter>();
        slingshot.scarf = Obj(slingshot.animationBone.transform, "Scarf").AddComponent<MeshFilter>();
        slingshot.goggles = Obj(slingshot.animationBone.transform, "Goggles").AddComponent<MeshFilter>();
        UpgradeType[] shown = { UpgradeType.ExerciseBall, UpgradeType.ExerciseMat, UpgradeType.RubberBand, UpgradeType.RubberGlove };
        // Creates one child object per upgrade in shown, named after its type and placed under the
        // slingshot root rather than the Arm.
        slingshot.upgrades = Many(shown.Length, i => new SlingshotUpgrade { type = shown[i], obj = Obj(go.transform, shown[i].ToString()) });
        return slingshot;
    }

    // A nut: its mesh, fragments and particles, but no collider, so its own sweeps meet only
    // critters and powerups.
    static Nut BuildNut(NutType type, float loss, int bounces, ObstacleType obstacle, float explosion)
    {
        // Each nut root is created without a parent, so it stands alone as a prefab.
        GameObject go = Obj(null, type.ToString());
        Nut nut = go.AddComponent<Nut>();
        nut.type = type;
        nut.nutRadius = 0.25f;
        nut.nutMesh = Obj(go.transform, "Mesh").AddComponent<MeshRenderer>();
        // One fragment renderer is made for each of NutData.MaxFragments, named Fragment0 upward.
        nut.nutFragments = Many(NutData.MaxFragments, i => Obj(go.transform, "Fragment" + i).AddComponent<MeshRenderer>());
        nut.nutFragmentMaterial = BlankMaterial();
        nut.nutParticles = Obj(go.transform, "Particles").AddComponent<ParticleSystem>();
        nut.nutObstacle = obstacle;
        nut.nutExplosion = explosion;
        nut.baseline = 0.1f;
        nut.gravity = -10f;
        // Loss, bounce count, obstacle kind and explosion come from the caller; every other value
        // here is the same for all four nuts.
        nut.loss = loss;
        nut.timeScale = 1f;
        nut.expireTime = 1f;
        nut.expireFadetime = 0.5f;
        nut.expireVelocity = new Vector2(-1.5f, 1.5f);
        nut.angularVelocity = new Vector2(180f, 540f);
        nut.maxBounces = bounces;
        Engine.MakePrefab(go);
        return nut;
    }

    /// <summary>
    /// Both modes share probability tables that each sum to 1: nuts 0.4 + 0.2 + 0.2 + 0.2 and
    /// powerups 0.4 + 0.3 + 0.3. Leaderboard names join the mode name, an underscore and the
    /// AccountType member for each value from 0 to 3.
    /// </summary>
    static GameMode BuildMode(GameModeType type)
    {
        // This one flag sets the mode's name, label, description, money and rounds; every other
        // field is the same for both modes.
        bool scavenger = type == GameModeType.Scavenger;
        return new GameMode
        {
            type = type,
            name = scavenger ? "scavenger" : "endless",
            label = scavenger ? "Scavenger" : "Endless",
            description = scavenger
                ? "Collect coins and spend them on upgrades in the shop after every round."
                : "Hold off the critters for as long as you can.",
            previews = Many(2, i => new Sprite()),
            enableMoney = scavenger,
            enableRounds = scavenger,
            nutProbabilities = new[]
            {
                new NutProbability { type = NutType.Acorn, probability = 0.4f },
                new NutProbability { type = NutType.Coconut, probability = 0.2f },
                new NutProbability { type = NutType.Walnut, probability = 0.2f },
                new NutProbability { type = NutType.Pistachio, probability = 0.2f },
            },
            powerupSpawnX = new Vector2(-4f, 6f),
            powerupSpawnY = new Vector2(5f, 7f),
            powerupSpawnTimeout = new Vector2(8f, 14f),
            powerupSpawnIncrease = new Vector2(0.5f, 1f),
            powerupGoldTimeout = new Vector2(5f, 9f),
            powerupGoldDistribution = 0.6f,
            powerupGoldMaxBonus = 3,
            powerupProbabilities = new[]
            {
                new PowerupProbability { type = PowerupType.Life, probability = 0.4f },
                new PowerupProbability { type = PowerupType.Death, probability = 0.3f },
                new PowerupProbability { type = PowerupType.Clock, probability = 0.3f },
            },
            leaderboardNames = Many(4, i => (scavenger ? "scavenger" : "endless") + "_" + (AccountType)i),
        };
    }

    // One upgrade per UpgradeType, at its own index. Consumables (not unique) are granted once and
    // are only offered by the free starter shop.
    static Upgrade[] BuildUpgrades()
    {
        // The array is sized by UpgradeType.Count and filled by index, so a type with no Add call
        // below would stay null.
        var upgrades = new Upgrade[(int)UpgradeType.Count];
        // coins and lifes are the price, while lives, gain and points are what the upgrade grants.
        // A price side is allowed only when it is above zero, and a non-unique upgrade gets no
        // categories. For example, Aspirin costs 14 coins or 1 life, and both are allowed.
        void Add(UpgradeType type, UpgradeRarity rarity, UpgradeCategory category, string name, string description,
            int coins, int lifes = 0, bool unique = true, int lives = 0, int gain = 0, int points = 0)
        {
            upgrades[(int)type] = new Upgrade
            {
                type = type,
                rarity = rarity,
                categories = unique ? new[] { category } : new UpgradeCategory[0],
                name = name,
                description = description,
                unique = unique,
                price = new UpgradePrice { coins = coins, lifes = lifes, allowCoin = coins > 0, allowLife = lifes > 0 },
                lives = lives,
                coins = gain,
                points = points,
            };
        }
        // Among unique upgrades the coin price follows rarity: 4 for common, 8 for uncommon, 14
        // for rare.
        const UpgradeRarity C = UpgradeRarity.Common, U = UpgradeRarity.Uncommon, R = UpgradeRarity.Rare;
        Add(UpgradeType.Pacemaker, C, UpgradeCategory.Life, "Pacemaker", "Life powerups may give an extra life.", 4);
        // Five upgrades also accept lives: Aspirin and Silly Putty for 1, and Talisman, Electric
        // Fence and Burrito for 2.
        Add(UpgradeType.Aspirin, R, UpgradeCategory.Life, "Aspirin", "Losing a life knocks out every critter.", 14, 1);
        Add(UpgradeType.Stethoscope, U, UpgradeCategory.Life, "Stethoscope", "Lives can go past the maximum.", 8);
        // Heart and Super Heart are consumables with a zero price on both sides, so neither coins
        // nor lives are allowed. They grant 1 and 2 lives through the named lives argument.
        Add(UpgradeType.Heart, C, UpgradeCategory.Life, "Heart", "Gain a life.", 0, 0, false, lives: 1);
        Add(UpgradeType.SuperHeart, U, UpgradeCategory.Life, "Super Heart", "Gain two lives.", 0, 0, false, lives: 2);
        Add(UpgradeType.PocketWatch, U, UpgradeCategory.Clock, "Pocket Watch", "Time stops last a second longer for each critter on the field.", 8);
        Add(UpgradeType.PillBottle, U, UpgradeCategory.Clock, "Pill Bottle", "Losing a life stops time for a second.", 8);
        Add(UpgradeType.LooseChange, C, UpgradeCategory.Coins, "Loose Change", "Knockouts while time is stopped pay a coin.", 4);
        Add(UpgradeType.MovieTicket, C, UpgradeCategory.Clock, "Movie Ticket", "When a time stop ends, the whole field is slowed for 2 seconds.", 4);
        Add(UpgradeType.Rosary, U, UpgradeCategory.Skull, "Rosary", "Critters cleared by skulls and charms score 2 more points.", 8);
        Add(UpgradeType.PaperStraw, C, UpgradeCategory.Skull, "Paper Straw", "Critters cleared by skulls and charms leave a puddle; walnuts leave puddles.", 4);
        Add(UpgradeType.Talisman, R, UpgradeCategory.Skull, "Talisman", "Knocks out a random critter every 7 seconds.", 14, 2);
        Add(UpgradeType.BallCap, R, UpgradeCategory.Skull, "Ball Cap", "Skulls and the talisman also set off every powerup in the air.", 14);
        Add(UpgradeType.DiceBag, U, UpgradeCategory.Coins, "Dice Bag", "The first reroll in each shop is free.", 8);
        Add(UpgradeType.CreditCard, U, UpgradeCategory.Coins, "Credit Card", "Shop prices are 20% off.", 8);
        // Lucky Coin here and Handkerchief below are consumables granting 5 and 3 coins through
        // the gain argument.
        Add(UpgradeType.LuckyCoin, C, UpgradeCategory.Coins, "Lucky Coin", "Gain 5 coins.", 0, 0, false, gain: 5);
        Add(UpgradeType.SafetyPin, U, UpgradeCategory.Life, "Safety Pin", "Upgrades that can be paid with lives cost lives instead of coins.", 8);
        Add(UpgradeType.LotteryTicket, U, UpgradeCategory.Coins, "Lottery Ticket", "Doubles your coins, up to 30 more.", 8);
        // Each of the six wall upgrades has a matching entry in BuildObstacles' wallUpgrades.
        Add(UpgradeType.ElectricFence, R, UpgradeCategory.Walls, "Electric Fence", "Coconuts leave walls, and critters walking into a wall are knocked out.", 14, 2);
        Add(UpgradeType.SillyPutty, U, UpgradeCategory.Walls, "Silly Putty", "Coconuts leave walls, and walls bounce critters back.", 8, 1);
        Add(UpgradeType.SpareBoards, C, UpgradeCategory.Walls, "Spare Boards", "Coconuts leave a wall where they break.", 4);
        Add(UpgradeType.Spire, U, UpgradeCategory.Walls, "Spire", "Coconuts leave walls, and walls also stop hawks and grasshoppers.", 8);
        Add(UpgradeType.Thorns, U, UpgradeCategory.Walls, "Thorns", "Coconuts leave wider walls that last longer.", 8);
        Add(UpgradeType.DartBoard, C, UpgradeCategory.Walls, "Dart Board", "Coconuts leave walls, and a point is scored each time a wall stops a critter.", 4);
        // These three plus Paper Straw are the four types listed in BuildObstacles'
        // puddleUpgrades.
        Add(UpgradeType.BananaPeel, C, UpgradeCategory.Puddles, "Banana Peel", "Walnuts leave puddles, and critters knocked out in a puddle score double.", 4);
        Add(UpgradeType.BubbleTea, U, UpgradeCategory.Puddles, "Bubble Tea", "Walnuts leave wide puddles.", 8);
        Add(UpgradeType.ParkingTicket, U, UpgradeCategory.Puddles, "Parking Ticket", "Walnuts leave puddles that last twice as long.", 8);
        Add(UpgradeType.NutCracker, R, UpgradeCategory.Explosion, "Nut Cracker", "Explosions are 50% larger.", 14);
        Add(UpgradeType.Burrito, R, UpgradeCategory.Explosion, "Burrito", "Pistachios also explode on every critter they hit.", 14, 2);
        Add(UpgradeType.Firecracker, U, UpgradeCategory.Explosion, "Firecracker", "Explosions score a point more for each critter caught.", 8);
        // These four slingshot upgrades are the ones BuildSlingshot gives a visible child object.
        Add(UpgradeType.ExerciseBall, C, UpgradeCategory.Slingshot, "Exercise Ball", "The slingshot draws faster.", 4);
        Add(UpgradeType.ExerciseMat, U, UpgradeCategory.Slingshot, "Exercise Mat", "The slingshot draws faster.", 8);
        Add(UpgradeType.RubberBand, C, UpgradeCategory.Slingshot, "Rubber Band", "The slingshot reloads faster.", 4);
        Add(UpgradeType.RubberGlove, U, UpgradeCategory.Slingshot, "Rubber Glove", "The slingshot reloads faster.", 8);
        Add(UpgradeType.KnittingNeedles, R, UpgradeCategory.Slingshot, "Knitting Needles", "Nuts go straight through critters instead of bouncing off.", 14);
        Add(UpgradeType.RustySpring, U, UpgradeCategory.Slingshot, "Rusty Spring", "Nuts bounce once more and keep more speed.", 8);
        Add(UpgradeType.Handkerchief, C, UpgradeCategory.General, "Handkerchief", "Gain 3 coins.", 0, 0, false, gain: 3);
        Add(UpgradeType.BugSpray, C, UpgradeCategory.General, "Bug Spray", "Parachuting critters fall slower.", 4);
        // Scorecard and Scoreboard grant 5 and 15 points through the named points argument.
        Add(UpgradeType.Scorecard, C, UpgradeCategory.General, "Scorecard", "Score 5 points.", 0, 0, false, points: 5);
        Add(UpgradeType.Scoreboard, U, UpgradeCategory.General, "Scoreboard", "Score 15 points.", 0, 0, false, points: 15);
        // Shown when these clear the field or knock out a critter.
        upgrades[(int)UpgradeType.Aspirin].effect = new Sprite();
        upgrades[(int)UpgradeType.Talisman].effect = new Sprite();
        return upgrades;
    }

    /// <summary>
    /// Derived colours scale or blend the two inputs, and multiplying a Color by a float scales its
    /// alpha too. So skylineColor has alpha 0.8 and groundBottomColor 0.6. For Park, ground (0.35,
    /// 0.65, 0.3) gives groundBottomColor (0.21, 0.39, 0.18), and the hill gradient ends at
    /// Lerp(ground, sky, 0.6) = (0.47, 0.74, 0.72).
    /// </summary>
    static Theme BuildTheme(ThemeType type, string name, ThemeWeatherType weather, Color sky, Color ground, float temperature)
    {
        // Each theme gets seven fresh meshes, split by index: 0 and 1 for hats, 2 and 3 for
        // scarves, 4 for boots, 5 for goggles and 6 for the stump. Park alone gets null skyline
        // meshes and bloom off, and every theme is enabled.
        Mesh[] outfits = Many(7, i => new Mesh());
        return new Theme
        {
            type = type,
            name = name,
            weather = weather,
            covers = Many(2, i => new Sprite()),
            bloom = type != ThemeType.Park,
            enabled = true,
            skyColor = sky,
            skylineColor = sky * 0.8f,
            cloudGradient = TwoColorGradient(Color.white, sky),
            hillGradient = TwoColorGradient(ground, Color.Lerp(ground, sky, 0.6f)),
            treeGradient = TwoColorGradient(ground * 0.7f, Color.Lerp(ground * 0.7f, sky, 0.5f)),
            grassColors = new[] { ground, ground * 0.85f, Color.Lerp(ground, Color.white, 0.2f) },
            flowerColor = new Color(1f, 0.6f, 0.7f),
            groundTopColor = ground,
            groundBottomColor = ground * 0.6f,
            sunTemperature = temperature,
            sunIntensity = 1.1f,
            hillA = new Vector2(0.5f, 1.5f),
            hillB = new Vector2(0.1f, 0.3f),
            hillC = new Vector2(0.5f, 1.5f),
            hillD = new Vector2(-10f, 10f),
            hillE = new Vector2(-0.01f, 0.01f),
            hillScale = 1f,
            hillLayers = 3,
            treeMeshes = Many(3, i => new Mesh()),
            treeCount = new Vector2Int(4, 9),
            treeScale = new Vector2(0.8f, 1.3f),
            treeProbability = 0.15f,
            treeGap = 3,
            treeBlend = 0.3f,
            grassCount = 300,
            grassScale = new Vector2(0.3f, 0.6f),
            grassClusterSize = new Vector2Int(6, 16),
            grassClusterRadius = new Vector2Int(1, 3),
            grassClusterStretch = new Vector2(0.8f, 1.4f),
            flowerCount = 60,
            flowerScale = new Vector2(0.2f, 0.4f),
            flowerClusterSize = new Vector2Int(3, 8),
            flowerClusterRadius = new Vector2(0.5f, 1.5f),
            flowerClusterStretch = new Vector2(0.9f, 1.2f),
            clutterMax = 6,
            clutterBase = 0.1f,
            clutterIncrement = 0.05f,
            clutterGap = 2,
            clutterMeshes = new[]
            {
                new MeshInfo { mesh = new Mesh(), size = 1, classification = 0, minimum = -24f, depth = 0f },
                new MeshInfo { mesh = new Mesh(), size = 2, classification = 1, minimum = -24f, depth = 0.5f },
                new MeshInfo { mesh = new Mesh(), size = 4, classification = 2, minimum = 4f, depth = 1f, unique = true },
            },
            skylineMesh = type == ThemeType.Park ? null : new Mesh(),
            skylineGlowMesh = type == ThemeType.Park ? null : new Mesh(),
            cloudCount = 6,
            cloudSpeed = new Vector2(0.2f, 0.6f),
            cloudScale = new Vector2(1f, 2.5f),
            cloudRange = new Vector2(5f, 9f),
            critterHatMeshes = new[] { outfits[0], outfits[1] },
            critterHatProbability = 0.3f,
            critterScarfMeshes = new[] { outfits[2], outfits[3] },
            critterScarfProbability = 0.2f,
            critterBootMeshes = new[] { outfits[4] },
            critterBootProbability = 0.15f,
            critterGoggleMeshes = new[] { outfits[5] },
            stumpMesh = outfits[6],
        };
    }
}
