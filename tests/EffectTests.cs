using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Stores the rate only for runtime calls and -1 for any other, so a test that expects the passed
/// rate also proves the call came with bRuntime true.
/// </summary>
public class SpeedProbe : NcEffectBehaviour
{
    public float Rate;

    public override void OnUpdateEffectSpeed(float fSpeedRate, bool bRuntime)
    {
        Rate = bRuntime ? fSpeedRate : -1;
    }
}

public class EffectTests : HostTest
{
    /// <summary>
    /// Parents with worldPositionStays false, so the child keeps its default local values and sits
    /// at the parent's origin.
    /// </summary>
    static GameObject Child(GameObject parent, string name = "child")
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    /// <summary>
    /// Gives the renderer a material with a texture, because the sprite sheet, UV and wrap mode
    /// tests read or change mainTexture and its offset and scale.
    /// </summary>
    static Renderer Textured(GameObject go)
    {
        var renderer = go.AddComponent<Renderer>();
        renderer.sharedMaterial = new Material(new Shader());
        renderer.sharedMaterial.mainTexture = new Texture2D(4, 4, TextureFormat.ARGB32, false);
        return renderer;
    }

    [Fact]
    public void DistanceVisibleSwitchesEveryChildRenderer()
    {
        var go = new GameObject("effect");
        var renderer = Child(go).AddComponent<Renderer>();
        renderer.enabled = false;
        var visible = go.AddComponent<DistanceVisible>();
        Step(1, 0.1f);
        Assert.True(renderer.enabled);
        // No Step follows, so setting IsRender must switch the child renderers at once.
        visible.IsRender = false;
        Assert.False(renderer.enabled);
        go.transform.position = new Vector3(1, 2, 3);
        visible.UpdatePos();
        Near(new Vector3(1, 2, 3), visible.CachePos);
    }

    [Theory]
    [InlineData(0.5f, false)]
    [InlineData(0f, true)]
    public void EffectDelayShowsChildrenAfterTheDelay(float delay, bool shownAtOnce)
    {
        var go = new GameObject("effect");
        go.SetActive(false);
        var child = Child(go);
        go.AddComponent<EffectDelay>().delayTime = delay;
        go.SetActive(true);
        // The child is hidden as soon as the object is switched on, before any Step.
        Assert.False(child.activeSelf);
        // After 0.3 s a 0.5 s delay has not passed, while a zero delay shows the child in the
        // first frame; the next step makes 0.6 s, past both.
        Step(1, 0.3f);
        Assert.Equal(shownAtOnce, child.activeSelf);
        Step(1, 0.3f);
        Assert.True(child.activeSelf);
        // Switching the object off and on hides the child again; two more 0.3 s steps show it for
        // either delay.
        go.SetActive(false);
        go.SetActive(true);
        Assert.False(child.activeSelf);
        Step(2, 0.3f);
        Assert.True(child.activeSelf);
    }

    [Fact]
    public void EffectLifeSwitchesItselfOffAndCountsAgainWhenEnabled()
    {
        var go = new GameObject("effect");
        go.AddComponent<EffectLife>().life = 1f;
        // Life is 1 s: the object is still active after 0.6 s and switched off by 1.2 s.
        Step(1, 0.6f);
        Assert.True(go.activeSelf);
        Step(1, 0.6f);
        Assert.False(go.activeSelf);
        go.SetActive(true);
        // It must count from zero again, since adding this 0.6 s to the earlier 1.2 s would make
        // 1.8 s and switch it off.
        Step(1, 0.6f);
        Assert.True(go.activeSelf);
    }

    [Theory]
    [InlineData(false, 0f, -0.5f)]
    [InlineData(true, 0.5f, 0f)]
    public void EffectMoveMovesPerSecondInItsSpace(bool worldSpace, float x, float z)
    {
        var go = new GameObject("effect");
        // Turned 90 degrees about y, so the object's own x axis points along world -z.
        go.transform.rotation = Quaternion.Euler(0, 90, 0);
        var move = go.AddComponent<EffectMove>();
        move.translationValue = new Vector3(1, 0, 0);
        move.worldSpace = worldSpace;
        // Half a second at one unit per second moves 0.5, along world x in world space and along
        // world -z in the object's own space.
        Step(2, 0.25f);
        Near(new Vector3(x, 0, z), go.transform.position);
    }

    [Theory]
    [InlineData(false, 1f, 0f)]
    [InlineData(true, 0f, -1f)]
    public void EffectRotationTurnsPerSecondInItsSpace(bool worldSpace, float x, float y)
    {
        var go = new GameObject("effect");
        // Pitched 90 degrees about x, so forward points straight down and the object's up lies
        // along world z.
        go.transform.rotation = Quaternion.Euler(90, 0, 0);
        var rotation = go.AddComponent<EffectRotation>();
        rotation.rotationValue = new Vector3(0, 90, 0);
        rotation.worldSpace = worldSpace;
        // One second at 90 degrees per second: a turn about world y leaves the downward forward as
        // it is, while a turn about the object's up, world z, swings it to world x.
        Step(2, 0.5f);
        Near(new Vector3(x, y, 0), go.transform.forward);
    }

    [Fact]
    public void EffectScalerScalesTrailsAndTheObjectByNewOverOld()
    {
        var go = new GameObject("effect");
        var trail = Child(go).AddComponent<TrailRenderer>();
        trail.startWidth = 1f;
        trail.endWidth = 0.5f;
        var scaler = go.AddComponent<EffectScaler>();
        Step(1, 0.1f);
        // A frame passes before the change, so particleScale goes from 1 to 2 and every value
        // doubles: widths 1 to 2 and 0.5 to 1, and a scale of 2 on each axis.
        scaler.particleScale = 2f;
        Step(2, 0.1f);
        Assert.Equal(2f, trail.startWidth);
        Assert.Equal(1f, trail.endWidth);
        Near(new Vector3(2, 2, 2), go.transform.localScale);
    }

    [Theory]
    [InlineData(EffectTS.PLAY_MODE.ONCE, 0.75f)]
    [InlineData(EffectTS.PLAY_MODE.LOOP, 0f)]
    public void EffectTSPlaysTheSpriteSheet(EffectTS.PLAY_MODE mode, float lastX)
    {
        var go = new GameObject("effect");
        var renderer = Textured(go);
        var ts = go.AddComponent<EffectTS>();
        ts.from = 1;
        ts.to = 4;
        ts._PlayMode = mode;
        // After 0.5 s of frames 1 to 4, each cell is a quarter of the texture each way, and the
        // shown cell sits at x 0.25, y 0.75.
        Step(1, 0.5f);
        Assert.Equal(new Vector2(0.25f, 0.75f), renderer.material.mainTextureOffset);
        Assert.Equal(new Vector2(0.25f, 0.25f), renderer.material.mainTextureScale);
        // By 1.5 s a single play holds the last cell at x 0.75, while a loop has come back round
        // to x 0.
        Step(2, 0.5f);
        Assert.Equal(lastX, renderer.material.mainTextureOffset.x);
        go.SetActive(false);
        go.SetActive(true);
        Step(1, 0.01f);
        Assert.Equal(0f, renderer.material.mainTextureOffset.x);
    }

    [Fact]
    public void EffectTSFixedShowsOneFrame()
    {
        var go = new GameObject("effect");
        var renderer = Textured(go);
        var ts = go.AddComponent<EffectTS>();
        ts.from = 3;
        ts.isFixed = true;
        // With isFixed the sheet stays on cell 3, at x 0.5, however long it runs.
        Step(3, 0.5f);
        Assert.Equal(new Vector2(0.5f, 0.75f), renderer.material.mainTextureOffset);
    }

    [Fact]
    public void EffectUVScrollsWrapsAndResets()
    {
        var go = new GameObject("effect");
        go.SetActive(false);
        var renderer = Textured(go);
        var uv = go.AddComponent<EffectUV>();
        uv.TilingStartX = 2f;
        uv.scrollSpeedX = 4f;
        go.SetActive(true);
        // The scale is set from TilingStartX as soon as the object is switched on, with no Step.
        Assert.Equal(new Vector2(2, 1), renderer.material.mainTextureScale);
        Step(3, 1f);
        Assert.Equal(2f, renderer.material.mainTextureOffset.x);
        // Disabling the script puts the offset back to zero at once.
        uv.enabled = false;
        Assert.Equal(Vector2.zero, renderer.material.mainTextureOffset);

        // With no material on the renderer, the script switches itself off as soon as it is added.
        var bare = new GameObject("bare");
        bare.AddComponent<Renderer>();
        Assert.False(bare.AddComponent<EffectUV>().enabled);
    }

    [Fact]
    public void EffectWrapModeSetsAndRestoresTheWrapMode()
    {
        var go = new GameObject("effect");
        var texture = Textured(go).sharedMaterial.mainTexture;
        texture.wrapMode = TextureWrapMode.Clamp;
        go.AddComponent<EffectWrapMode>();
        Step(1, 0.1f);
        Assert.Equal(TextureWrapMode.Repeat, texture.wrapMode);
        // Destroy takes effect at the end of the next Step, and only then is the Clamp the script
        // found put back.
        Object.Destroy(go);
        Step(1, 0.1f);
        Assert.Equal(TextureWrapMode.Clamp, texture.wrapMode);
    }

    [Theory]
    [InlineData(false, 10f, 5f)]
    [InlineData(true, 1f, 0f)]
    public void LookAtMainCameraFacesTheCamera(bool lookMode, float x, float y)
    {
        var cam = new GameObject("camera") { tag = "MainCamera" };
        cam.AddComponent<Camera>();
        cam.transform.position = new Vector3(10, 5, 0);
        var go = new GameObject("effect");
        go.AddComponent<LookAtMainCamera>().LookMode = lookMode;
        Step(1, 0.1f);
        // Facing the camera at (10, 5, 0) from the origin points forward along it; with LookMode
        // the y part is dropped, giving (1, 0, 0). Either is normalised before the compare.
        var expected = new Vector3(x, y, 0);
        Near(expected / (float)System.Math.Sqrt(expected.sqrMagnitude), go.transform.forward);
    }

    [Fact]
    public void LookAtMainCameraWithoutCameraStaysPut()
    {
        var go = new GameObject("effect");
        go.AddComponent<LookAtMainCamera>();
        // With no camera in the scene, forward stays at its starting (0, 0, 1).
        Step(1, 0.1f);
        Near(Vector3.forward, go.transform.forward);
    }

    [Fact]
    public void NcDetachObjectHandsSpeedAndActivityToTheLinkedObject()
    {
        var parent = new GameObject("effect");
        var link = new GameObject("detached");
        var probe = Child(link).AddComponent<SpeedProbe>();
        // Create ties the link to the effect, so the recursive calls below reach the detached
        // object although it is not a child.
        NcDetachObject.Create(parent, link);
        NsEffectManager.SetActiveRecursively(parent, false);
        Assert.False(parent.activeSelf);
        Assert.False(link.activeSelf);
        NsEffectManager.SetActiveRecursively(parent, true);
        Assert.True(link.activeSelf);
        NsEffectManager.AdjustSpeedRuntime(parent, 2f);
        // The probe sits under the linked object, and its rate of 2 shows the speed was passed on
        // as a runtime change.
        Assert.Equal(2f, probe.Rate);
    }

    [Fact]
    public void NcDontActiveDestroysItsObject()
    {
        var go = new GameObject("effect");
        go.AddComponent<NcDontActive>();
        Step(1, 0.1f);
        // After one frame the object is destroyed, and Assert.False relies on a destroyed Object
        // testing as false.
        Assert.False(go);
    }

    [Fact]
    public void TextBgImageAutoSizeFitsTextsAndBackground()
    {
        var bg = new GameObject("bg");
        var text = Child(bg, "text").AddComponent<Text>();
        // A top-left pivot makes the anchored position the text's top-left corner.
        text.rectTransform.pivot = new Vector2(0, 1);
        text.fontSize = 10;
        text.text = "a\nb";
        var autoSize = bg.AddComponent<TextBgImageAutoSize>();
        autoSize.padding = new RectOffset(5, 6, 7, 8);
        autoSize.Targets = new[] { text };
        Step(1, 0.1f);
        Assert.Equal(new Vector2(100, 20), text.rectTransform.sizeDelta);
        // The text is placed at the left padding, 5, and down by the top padding, -7.
        Assert.Equal(new Vector2(5, -7), text.rectTransform.anchoredPosition);
        // The background adds the padding to the text's size: 100 + 5 + 6 = 111 wide and 20 + 7 +
        // 8 = 35 high.
        Assert.Equal(new Vector2(111, 35), ((RectTransform)bg.transform).sizeDelta);
    }

    [Fact]
    public void TiledMapDrawsTilesAndResizesKeepingThoseThatFit()
    {
        var map = new GameObject("map").AddComponent<TiledMap>();
        map.TileCountX = 2;
        map.TileCountZ = 2;
        map.TileSize = 1;
        map.MaxPoint = new Vector3(2, 0, 2);
        map.Tiles = new[] { 1, 1, 1, 0 };
        map.CustomTiles = new[] { 0, 0, 2, 0 };
        Step(1, 0.1f);
        var cubes = StandIn.Gizmos.Where(g => g.Shape == "Cube").ToList();
        // Three of the four cells draw a cube, each centred half a tile in from its corner.
        Assert.Equal(3, cubes.Count);
        Assert.Contains(cubes, g => g.Color.Equals(map.BlockColor) && g.A == new Vector3(0.5f, 0, 1.5f));
        Assert.Contains(cubes, g => g.Color.Equals(map.CustomWalkColor) && g.A == new Vector3(1.5f, 0, 0.5f));
        map.ResetMapSize(3, 3);
        // Resizing keeps each value whose x and z still fit and fills new cells with 0. The arrays
        // index a tile as x times the z count plus z, so the value at x 1, z 0 moves from index 2
        // to index 3.
        Assert.Equal(new[] { 1, 1, 0, 1, 0, 0, 0, 0, 0 }, map.Tiles);
        Step(1, 0.1f);
        Assert.Contains(StandIn.Gizmos, g => g.Color.Equals(map.CustomWalkColor) && g.A == new Vector3(1.5f, 0, 0.5f));
        // The bound gizmo's A is the centre of the resized map and B its size, three tiles of size
        // 1 each way.
        Assert.Contains(StandIn.Gizmos, g => g.Color.Equals(map.BoundColor) && g.A == new Vector3(1.5f, 0, 1.5f) && g.B == new Vector3(3, 0, 3));
    }
}
