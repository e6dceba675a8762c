/*
 * Drives the pieces of a started level through GameTest commands and checks the physics, rendering
 * and component state that result. The pieces are the bumper, the breakable wall, the kill zone,
 * mob parts, the threat cooldown, secrets, polygon terrain meshes and camera setup. Most tests
 * begin with StartLevel or Start, then pass commands such as throw, touch, press and wait to Do
 * and read back velocities, alpha values, mesh areas and pixel rects. Where no command reaches a
 * code path, a test sends an engine message with SendMessage or advances time with EngineHost.Step
 * or Run. Beast, SteppedGround and Area supply shared fixtures and measurements.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class LevelPieceTests : GameTest
{
    /// <summary>
    /// Expression-bodied, so the lookup runs again on every access and follows whatever Ball the
    /// current scene holds.
    /// </summary>
    static Rigidbody2D Ball => Find("Ball").GetComponent<Rigidbody2D>();

    [Fact]
    public void BumperWallAndKillZoneActOnTheBall()
    {
        StartLevel();
        // Thrown up at 5, the ball touches the bumper and the test expects (0,-10): the vertical
        // speed is reversed and doubled, and the Bounce trigger is set.
        Do("throw 0 5", "touch Bumper");
        Assert.Equal(new Vector2(0, -10), Ball.velocity);
        Assert.True(Find("Bumper").GetComponent<Animator>().IsTriggerSet("Bounce"));
        // Already moving down at -3, the ball is expected to keep its velocity unchanged, so the
        // bumper leaves a ball moving away from it alone.
        Do("throw 0 -3", "touch Bumper");
        Assert.Equal(new Vector2(0, -3), Ball.velocity);

        // A touch with no throw leaves the wall standing. The same touch after a throw at 5
        // reports it gone, so breaking depends on how hard the ball hits.
        Assert.DoesNotContain("Wall is gone", Do("touch Wall"));
        Assert.Contains("Wall is gone", Do("throw 0 4", "touch Wall"));
        // A moving breakable that hits static scenery, which has no rigidbody, breaks by its own mass.
        Breakable vase = new GameObject("Vase", typeof(Rigidbody2D)).AddComponent<Breakable>();
        // The message goes straight to the vase with relativeVelocity 12 and no other body, so
        // only the vase's own mass and speed can decide the break.
        vase.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D { relativeVelocity = new Vector2(0, 12) });
        Assert.False(vase.gameObject.activeSelf);

        Collider2D left = null;
        // The listener stores the collider passed to the kill zone's exit event. Touching the kill
        // zone alone leaves it null; touching Secret afterwards moves the ball out and hands over
        // the ball's own collider.
        Find("KillZone").GetComponent<TriggerEvents>().onTriggerExit2D.AddListener(c => left = c);
        Assert.Contains("Lost in the dark", Do("touch KillZone"));
        Assert.Null(left);
        Do("touch Secret");
        Assert.Same(Ball.GetComponent<Collider2D>(), left);
    }

    // A copy of the level's mob whose parts rest turned by 90 degrees.
    MobPart[] Beast()
    {
        StartLevel();
        // Instantiating a copy named Beast lets commands address it without changing the scene's
        // own Mob.
        GameObject mob = Object.Instantiate(Find("Mob"));
        mob.name = "Beast";
        MobPart[] parts = mob.GetComponentsInChildren<MobPart>();
        foreach (MobPart p in parts)
        {
            // The parts are turned before any throw, so the tests can tell a return to this
            // 90-degree rest from an upright pose.
            p.transform.localRotation = Quaternion.Euler(0, 0, 90);
        }
        return parts;
    }

    [Fact]
    public void MobPartsFlingGlideHomeAndScatterAgainOnlyWhenAllAreHome()
    {
        MobPart[] parts = Beast();
        // The rest position of part 0, against which its glide back is measured.
        Vector3 home = parts[0].transform.localPosition;

        Do("throw 0 5", "touch Beast");
        // Throwing up at 5 and touching the mob flings its parts; part 1 is expected to fly at
        // (0,-5).
        Assert.Equal(new Vector2(0, -5), parts[1].GetComponent<Rigidbody2D>().velocity);
        // What the physics would do: part 0 falls 2 units and turns upright.
        parts[0].transform.localPosition = home + new Vector3(0, -2, 0);
        parts[0].transform.localRotation = Quaternion.identity;

        // After 0.6 seconds part 0 has lost its rigidbody and collider and is gliding back. From 2
        // units below home it should sit between 1.9 and 1.2 below, so it closes only part of the
        // gap rather than snapping.
        EngineHost.Run(0.6f);
        Assert.Null(parts[0].GetComponent<Rigidbody2D>());
        Assert.False(parts[0].GetComponent<Collider2D>().enabled);
        Assert.InRange(parts[0].transform.localPosition.y, home.y - 1.9f, home.y - 1.2f);
        // Turns at maxRotateSpeed (90 a second), not home in one frame.
        Assert.InRange(parts[0].transform.localRotation.eulerAngles.z, 3, 45);

        // This touch does not scatter the parts, because they are not all home. The checks expect
        // part 1 without a rigidbody and part 0 at its home position, back at 90 degrees (to 3
        // decimals) with its collider enabled.
        Do("touch Beast");
        Assert.Null(parts[1].GetComponent<Rigidbody2D>());
        Assert.Equal(home, parts[0].transform.localPosition);
        Assert.Equal(90, parts[0].transform.localRotation.eulerAngles.z, 3);
        Assert.True(parts[0].GetComponent<Collider2D>().enabled);

        // With the parts now home, the next touch scatters them again, and parts 0 and 1 both get
        // rigidbodies back.
        Do("touch Beast");
        Assert.NotNull(parts[0].GetComponent<Rigidbody2D>());
        Assert.NotNull(parts[1].GetComponent<Rigidbody2D>());
    }

    [Fact]
    public void MobPartTurnsHomeAtItsSpeedFromAboveToo()
    {
        MobPart[] parts = Beast();
        Do("throw 0 5", "touch Beast");
        // Part 0 starts at 180, above its 90-degree rest. An angle between 135 and 177 after 0.6
        // seconds means it turned by 3 to 45 degrees, downward and at a limited rate.
        parts[0].transform.localRotation = Quaternion.Euler(0, 0, 180);
        EngineHost.Run(0.6f);
        Assert.InRange(parts[0].transform.localRotation.eulerAngles.z, 135, 177);
    }

    [Fact]
    public void ThreatRecoversInScaledTimeAndNeedsAnAttackForce()
    {
        StartLevel();
        ThreatInfo threat = Find("Mob").GetComponent<ThreatInfo>();
        // With no attackForce set the threat cannot attack; once it is set to 5 it can, and
        // AttackSuccess starts a cooldown.
        Assert.False(threat.CanAttack);
        threat.attackForce = 5;
        Assert.True(threat.CanAttack);
        threat.AttackSuccess();
        Assert.False(threat.CanAttack);
        // Waiting 3 seconds while paused leaves the cooldown running, so recovery counts scaled
        // time. After Resume the test expects the threat able to attack again.
        Do("press Pause", "wait 3");
        Assert.False(threat.CanAttack);
        Do("press Resume");
        Assert.True(threat.CanAttack);
    }
}

public class SecretTests : GameTest
{
    [Fact]
    public void PlayerContactFadesTheCoverAndThePieceBehindItAppears()
    {
        StartLevel();
        GameObject secret = Find("Secret");
        // Renderer.material returns this renderer's own material instance, so the alpha read here
        // belongs to this secret alone.
        Material cover = secret.GetComponent<SpriteRenderer>().material;
        PieceOfLight piece = Find("SecretLight").GetComponent<PieceOfLight>();
        SpriteRenderer halo = piece.transform.Find("Halo").GetComponent<SpriteRenderer>();
        Assert.Equal(1, cover.color.a);
        Assert.Equal(0, halo.color.a);

        GameObject rock = new GameObject("Rock");
        // A collider on an object that is not the player enters the trigger, and the cover is
        // expected to stay opaque even 2 seconds later.
        secret.SendMessage("OnTriggerEnter2D", rock.AddComponent<CircleCollider2D>());
        Do("wait 2");
        Assert.Equal(1, cover.color.a);

        // The player's touch fades the cover to 0 and raises the halo and the piece's image to
        // full alpha.
        Do("touch Secret");
        Assert.Equal(0, cover.color.a);
        Assert.Equal(1, halo.color.a);
        Assert.Equal(1, piece.Image.color.a);

        // Once the ball touches Wall instead, the cover returns and the halo hides again, so the
        // reveal lasts only while the player is in contact.
        Do("touch Wall");
        Assert.Equal(1, cover.color.a);
        Assert.Equal(0, halo.color.a);
    }

    [Fact]
    public void ReverseSecretClosesForGood()
    {
        StartLevel();
        GameObject gate = Find("Gate");
        Material m = gate.GetComponent<SpriteRenderer>().material;
        // The gate starts invisible and passable, with a trigger collider.
        Assert.Equal(0, m.color.a);
        Assert.True(gate.GetComponent<Collider2D>().isTrigger);

        // Touching the gate makes it opaque and solid. Moving away and waiting 2 seconds leaves it
        // that way.
        Do("touch Gate");
        Assert.Equal(1, m.color.a);
        Assert.False(gate.GetComponent<Collider2D>().isTrigger);
        Do("touch Wall", "wait 2");
        Assert.Equal(1, m.color.a);
        Assert.False(gate.GetComponent<Collider2D>().isTrigger);
    }
}

public class TerrainTests : GameTest
{
    // Area of a submesh; every triangle must face the camera (clockwise as seen from -z).
    static float Area(PolygonTerrain t, int submesh)
    {
        Mesh mesh = t.GetComponent<MeshFilter>().sharedMesh;
        Vector3[] v = mesh.vertices;
        int[] i = mesh.GetTriangles(submesh);
        float sum = 0;
        for (int n = 0; n < i.Length; n += 3)
        {
            Vector3 a = v[i[n]], b = v[i[n + 1]], c = v[i[n + 2]];
            // This is the z of (b-a)×(c-a). For a=(0,0), b=(0,1), c=(1,0) it is 0*0 - 1*1 = -1:
            // negative means clockwise, and half its size, 0.5, is the triangle's area.
            float cross = (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
            Assert.True(cross < 0);
            sum -= cross / 2;
        }
        return sum;
    }

    // The ground's top turned into two steps: (-6,0) (-2,0) (-2,1) (6,1) (6,-2) (-6,-2); area 32.
    static PolygonTerrain SteppedGround()
    {
        PolygonTerrain ground = Find("Ground").GetComponent<PolygonTerrain>();
        // Vertex 1 moves first; the two inserts at index 1 then push it to index 3, and the second
        // insert lands ahead of the first, giving (-2,0) before (-2,1).
        ground.Polygon.SetVertexPosition(1, new Vector2(6, 1));
        ground.Polygon.InsertVertex(1, new Vector2(-2, 1));
        ground.Polygon.InsertVertex(1, new Vector2(-2, 0));
        return ground;
    }

    [Fact]
    public void GroundMeshFillsThePolygonWithAStripPerDisplacementAndFollowsEdits()
    {
        StartLevel();
        PolygonTerrain ground = Find("Ground").GetComponent<PolygonTerrain>();
        PolygonCollider2D collider = ground.GetComponent<PolygonCollider2D>();
        // The untouched ground has a fill submesh (index 0, area 24) and one strip for its single
        // displacement.
        Assert.Equal(2, ground.GetComponent<MeshFilter>().sharedMesh.subMeshCount);
        Assert.Equal(24, Area(ground, 0), 3);
        Assert.Equal(4, collider.GetPath(0).Length);

        // The stepped outline plus a second displacement gives a third submesh. After a step the
        // fill covers the new area of 32, and the collider path carries the new vertices, with
        // (-2,1) at index 2.
        SteppedGround().Displacements = new[] { ground.Displacements[0], new PolygonTerrain.Displacement(0, 0.5f, -0.02f) };
        EngineHost.Step(0.1f);
        Assert.Equal(3, ground.GetComponent<MeshFilter>().sharedMesh.subMeshCount);
        Assert.Equal(32, Area(ground, 0), 3);
        Assert.True(Area(ground, 2) > 0);
        Assert.Equal(new Vector2(-2, 1), collider.GetPath(0)[2]);

        // A square path closed by repeating its first point.
        collider.SetPath(0, new[] { new Vector2(-1, 1), new Vector2(1, 1), new Vector2(1, -1), new Vector2(-1, -1), new Vector2(-1, 1) });
        // Importing the five-point path drops the repeated closing point, leaving 4 vertices and a
        // fill of area 4; the collider path written back has four points.
        ground.Polygon.ImportFromCollider(collider);
        EngineHost.Step(0.1f);
        Assert.Equal(4, ground.Polygon.VertexCount);
        Assert.Equal(4, Area(ground, 0), 3);
        Assert.Equal(4, collider.GetPath(0).Length);

        // Wound counterclockwise, it is reversed, so the strip lies under the top edge. With
        // ScaleWidth, V runs from S / E = 0.25 to 1 across the strip.
        collider.SetPath(0, new[] { new Vector2(-1, 1), new Vector2(-1, -1), new Vector2(1, -1), new Vector2(1, 1) });
        ground.Polygon.ImportFromCollider(collider);
        ground.Displacements = new[] { new PolygonTerrain.Displacement(-0.1f, -0.4f, -0.01f, true, true) };
        EngineHost.Step(0.1f);
        Mesh mesh = ground.GetComponent<MeshFilter>().sharedMesh;
        // Every vertex of the strip lies between y 0.5 and 1. Its area of 0.8 fits a 2-unit top
        // edge and a strip 0.4 deep, which is the size of E.
        Assert.All(mesh.GetTriangles(1), i => Assert.InRange(mesh.vertices[i].y, 0.5f, 1f));
        Assert.Equal(0.8f, Area(ground, 1), 3);
        Assert.Contains(0.25f, mesh.uv.Select(uv => uv.y));
    }

    [Fact]
    public void EachRunOfUpperEdgesGetsItsStripOnce()
    {
        StartLevel();
        PolygonTerrain ground = Find("Ground").GetComponent<PolygonTerrain>();
        // The default top is one 12-unit edge with E = -0.25, so its strip covers 12 * 0.25 = 3.
        Assert.Equal(12 * 0.25f, Area(ground, 1), 3);
        SteppedGround();
        EngineHost.Step(0.1f);
        // The stepped top has upper runs of length 4, from (-6,0) to (-2,0), and 8, from (-2,1) to
        // (6,1). The vertical riser gets no strip, so the area is (4 + 8) * 0.25 = 3.
        Assert.Equal((4 + 8) * 0.25f, Area(ground, 1), 3);
    }

    [Fact]
    public void CopyIsIndependentAndAShortOutlineIsReplacedOrKeepsTheLastMesh()
    {
        StartLevel();
        PolygonTerrain ground = Find("Ground").GetComponent<PolygonTerrain>();
        PolygonTerrain copy = new GameObject("Copy").AddComponent<PolygonTerrain>();
        // With true, the copy gets its own polygon and displacements. Vertex 0 raised to (-6,2)
        // gives a trapezoid with sides 4 and 2 over width 12, so its area is 12 * 3 = 36, while
        // the ground keeps (-6,0) and -0.25.
        copy.CopyFrom(ground, true);
        copy.Polygon.SetVertexPosition(0, new Vector2(-6, 2));
        copy.Displacements[0].E = -1;
        EngineHost.Step(0.1f);
        Assert.Equal(36, Area(copy, 0), 3);
        Assert.Equal(new Vector2(-6, 0), ground.Polygon.Vertices[0].Position);
        Assert.Equal(-0.25f, ground.Displacements[0].E);

        PolygonTerrain small = new GameObject("Small").AddComponent<PolygonTerrain>();
        small.Polygon.AppendVertex(new Vector2(5, 5));
        small.Polygon.AppendVertex(new Vector2(6, 5));
        // A terrain given only two points is filled out to three vertices on the next step, here a
        // triangle of area 2.
        EngineHost.Step(0.1f);
        Assert.Equal(3, small.Polygon.VertexCount);
        Assert.Equal(2, Area(small, 0), 3);

        Mesh mesh = small.GetComponent<MeshFilter>().sharedMesh;
        // Removing a vertex leaves too few to fill. After the step the test expects the earlier
        // Mesh object to stay assigned and Modified to be cleared.
        small.Polygon.RemoveVertex(0);
        EngineHost.Step(0.1f);
        Assert.Same(mesh, small.GetComponent<MeshFilter>().sharedMesh);
        Assert.False(small.Polygon.Modified);
    }
}

public class RenderSetupTests : GameTest
{
    [Fact]
    public void TexturesAreSizedByQualityAndLevelMaterialsGetLightAndFog()
    {
        Start();
        // At start-up the color texture is 1024x512 in half floats and the light texture is a
        // quarter of each side, 256x128, in 8-bit channels.
        Assert.Equal(new[] { 1024, 512 }, new[] { Game.ColorTexture.width, Game.ColorTexture.height });
        Assert.Equal(RenderTextureFormat.ARGBHalf, Game.ColorTexture.format);
        Assert.Equal(new[] { 256, 128 }, new[] { Game.LightTexture.width, Game.LightTexture.height });
        Assert.Equal(RenderTextureFormat.ARGB32, Game.LightTexture.format);

        RenderTexture color = new RenderTexture(1, 1, 0), light = new RenderTexture(1, 1, 0);
        GameController.GlobalGameData data = new GameController.GlobalGameData();
        // Quality level 1 is in force only for this call; the finally block restores level 0 even
        // if the call throws, so later tests do not run at level 1.
        QualitySettings.SetQualityLevel(1);
        try
        {
            data.InitializeRenderTextures(new Vector2(1280, 720), color, light);
        }
        finally
        {
            QualitySettings.SetQualityLevel(0);
        }
        // At level 1 both textures take the full 1280x720 size passed in.
        Assert.Equal(new[] { 1280, 720, 1280, 720 }, new[] { color.width, color.height, light.width, light.height });
        // A second call at level 0 with a smaller size leaves the color texture 1280 wide.
        data.InitializeRenderTextures(new Vector2(640, 360), color, light);
        Assert.Equal(1280, color.width);

        // The three presses reach a level. Its ground material should hold the light texture as
        // _LightInfo and the main camera's background color as _FogColor.
        Do("press Play Offline", "press Play", "press Play");
        Material ground = Find("Ground").GetComponent<MeshRenderer>().sharedMaterial;
        Assert.Same(Game.LightTexture, ground.GetTexture("_LightInfo"));
        Assert.Equal(Camera.main.backgroundColor, ground.GetColor("_FogColor"));
    }

    [Fact]
    public void LevelsUseTheTexturesSizedAtStartUp()
    {
        StartLevel();
        // Entering a level keeps the sizes chosen at start-up.
        Assert.Equal(new[] { 1024, 512, 256, 128 }, new[] { Game.ColorTexture.width, Game.ColorTexture.height, Game.LightTexture.width, Game.LightTexture.height });
    }

    [Fact]
    public void CamerasCopySettingsOrFitTheUIRectAndMargins()
    {
        Camera main = new GameObject("Main").AddComponent<Camera>();
        main.fieldOfView = 40;
        main.orthographicSize = 3;
        main.aspect = 2;
        Camera copy = new GameObject("Copy").AddComponent<Camera>();
        SanitizeCamera sane = copy.gameObject.AddComponent<SanitizeCamera>();
        sane.saneCamera = main;
        // The copy is expected to take fieldOfView 40 and orthographicSize 3 from main, but an
        // aspect of 1280/720 rather than main's 2.
        sane.SanitizeAspectRatio = false;

        // A centred panel at (320, 180) on a canvas scaled by 2: its screen rect is centred on (640, 360).
        RectTransform ui = (RectTransform)new GameObject("Panel", typeof(RectTransform)).transform;
        ui.SetParent(new GameObject("UICanvas").transform);
        ui.parent.localScale = new Vector3(2, 2, 1);
        ui.localPosition = new Vector3(320, 180, 0);
        ui.sizeDelta = new Vector2(400, 300);
        Camera fit = new GameObject("Fit").AddComponent<Camera>();
        fit.gameObject.AddComponent<ViewportFromUISize>().referenceUI = ui;

        Camera inner = new GameObject("Inner").AddComponent<Camera>();
        ViewportMargin margin = inner.gameObject.AddComponent<ViewportMargin>();
        margin.referenceCam = main;
        margin.referenceCanvas = new GameObject("Canvas").AddComponent<Canvas>();
        margin.referenceCanvas.scaleFactor = 1.5f;
        // Edges are scaled by the canvas factor 1.5: left 30, bottom 45, right 60, top 15. The
        // rect is therefore (30, 45) with width 1280 - 90 and height 720 - 60.
        margin.edges = new ViewportMargin.Edges { Left = 20, Top = 10, Right = 40, Bottom = 30 };

        EngineHost.Step(0.1f);
        Assert.Equal(new[] { 40f, 3f, 1280f / 720 }, new[] { copy.fieldOfView, copy.orthographicSize, copy.aspect });
        // The panel's 400x300 doubles to 800x600 centred on (640,360), so its corner is (640 -
        // 400, 360 - 300) = (240, 60).
        Assert.Equal(new Rect(240, 60, 800, 600), fit.pixelRect);
        // Pixel y counts from the bottom, so the bottom margin places the rect.
        Assert.Equal(new Rect(30, 45, 1280 - 90, 720 - 60), inner.pixelRect);

        ui.sizeDelta = new Vector2(200, 100);
        main.fieldOfView = 50;
        EngineHost.Step(0.1f);
        // After the edits the panel's 200x100 doubles to 400x200, so the corner is (640 - 200, 360
        // - 100) = (440, 260). The copy takes the new fieldOfView, and the margin rect keeps x =
        // 30.
        Assert.Equal(new Rect(440, 260, 400, 200), fit.pixelRect);
        Assert.Equal(50, copy.fieldOfView);
        Assert.Equal(30, inner.pixelRect.x);
    }
}
