/*
 * These tests exercise scene components that act on DMRole dancers by their point index, moving
 * time with the host's frame and step calls. Dancer makes a role at a point, with a sex flag and
 * with or without an Animation, so each test can mix matching, non-matching, disabled and invalid
 * dancers. The components cover playing one clip, playing clips in turn, parenting dancers to a
 * point, showing a target by a dancer's sex, building a trail mesh behind a bone, and moving a
 * touch effect. Each test starts from TestHost.Fresh so dancers from earlier tests are gone.
 */
using UnityEngine;
using Xunit;

public class DancerTests
{
    /// <summary>
    /// With valid false no Animation is added, so the components must skip such a role.
    /// </summary>
    static DMRole Dancer(int pos, bool male = false, bool valid = true)
    {
        GameObject go = new GameObject("dancer" + pos);
        if (valid)
            go.AddComponent<Animation>();
        DMRole role = go.AddComponent<DMRole>();
        role.m_posIndex = pos;
        role.m_bMale = male;
        return role;
    }

    static bool Playing(DMRole r, string name) { return r.GetComponent<Animation>().IsPlaying(name); }

    [Fact]
    public void AnimPlayGivesTheClipToEveryValidEnabledDancerAtThePoint()
    {
        TestHost.Fresh();
        Dancer(1, false, false); // no Animation: skipped, or PlayAnim throws and ends the walk
        DMRole a = Dancer(1), b = Dancer(1), other = Dancer(2), off = Dancer(1);
        // A disabled role at the right point must not get the clip.
        off.enabled = false;
        SceneAnimPlay p = new GameObject("p").AddComponent<SceneAnimPlay>();
        p.SceneAnim = new AnimationClip { length = 1f };
        p.AnimName = "wave";
        p.ScenePointIndex = 1;
        // One frame lets the component find the dancers and start the clip.
        TestHost.Frames(1);
        Assert.True(Playing(a, "wave") && Playing(b, "wave"));
        Assert.False(Playing(other, "wave") || Playing(off, "wave"));
        // Not looping: it stops after the clip's length.
        TestHost.Frames(31);
        Assert.False(a.GetComponent<Animation>().isPlaying);
    }

    [Fact]
    public void SequencePlaysClipsInTurnSkippingEmptyOnes()
    {
        TestHost.Fresh();
        DMRole r = Dancer(0);
        SceneAnimSequence s = new GameObject("s").AddComponent<SceneAnimSequence>();
        // The middle entry is null; the names seq_1 and seq_3 show clips are named by their
        // 1-based place in the list, and the null still counts.
        s.m_list = new[] { new AnimationClip { length = 1f }, null, new AnimationClip { length = 0.5f } };
        Host.Step(0.1f);
        Assert.True(Playing(r, "seq_1"));
        // 0.1 plus 1 second passes the first clip's length, so the next step starts the third
        // clip.
        Host.Step(1f);
        Host.Step(0.1f);
        Assert.True(Playing(r, "seq_3"));
        // Five steps of 0.2 seconds give 1 second, past the last clip's 0.5.
        TestHost.Frames(5, 0.2f);
        Assert.False(r.GetComponent<Animation>().isPlaying);
    }

    [Fact]
    public void PosPlayAttachesDancersAtThePoint()
    {
        TestHost.Fresh();
        DMRole a = Dancer(3), b = Dancer(0);
        ScenePosPlay p = new GameObject("p").AddComponent<ScenePosPlay>();
        p.ScenePointTrans = TestHost.Child(p.gameObject, "point").transform;
        p.ScenePointTrans.position = new Vector3(1, 2, 3);
        p.ScenePointIndex = 3;
        TestHost.Frames(1);
        Assert.Same(p.ScenePointTrans, a.transform.parent);
        Assert.Equal(new Vector3(1, 2, 3), a.transform.position);
        // The dancer at point 0 does not match point 3 and stays unparented.
        Assert.Null(b.transform.parent);
    }

    /// <summary>
    /// SexTarget makes a SceneSexPlay at point 4 with a target child and returns that target after
    /// one frame, so its activeSelf shows the choice.
    /// </summary>
    static GameObject SexTarget(bool asMale)
    {
        SceneSexPlay s = new GameObject("s").AddComponent<SceneSexPlay>();
        s.SceneTarget = TestHost.Child(s.gameObject, "target").transform;
        s.ScenePointIndex = 4;
        s.AsMale = asMale;
        TestHost.Frames(1);
        return s.SceneTarget.gameObject;
    }

    [Fact]
    public void SexPlayShowsTheTargetByTheFirstDancerAtThePoint()
    {
        TestHost.Fresh();
        Dancer(0, true);
        Dancer(4, false);
        // The male dancer is at point 0, so only the female at point 4 counts: shown when AsMale
        // is false, hidden when true.
        Assert.True(SexTarget(false).activeSelf);
        Assert.False(SexTarget(true).activeSelf);
        // The first dancer at the point has no Animation: the valid male after it is not asked.
        TestHost.Fresh();
        Dancer(4, true, false);
        Dancer(4, true);
        Assert.False(SexTarget(true).activeSelf);
    }

    [Fact]
    public void TrailFollowsTheBoneAndResetsOnAJumpOrAClear()
    {
        TestHost.Fresh();
        GameObject dancer = new GameObject("dancer");
        GameObject t = TestHost.Child(dancer, "trail");
        t.transform.localPosition = new Vector3(0, 0, 1);
        SkinedTrail trail = t.AddComponent<SkinedTrail>();
        // SkinedTrail provides the MeshFilter, so the mesh can be read right after adding it.
        Mesh mesh = t.GetComponent<MeshFilter>().mesh;
        trail.watchBonePath = "Hips/Hand";
        trail.fadeOutCount = 3;
        TestHost.Frames(2); // the bone is looked for again each frame until found
        Transform hand = TestHost.Child(TestHost.Child(dancer, "Hips"), "Hand").transform;
        // Five samples move the hand 0.5 in x and z each time.
        for (int i = 0; i < 5; i++)
        {
            hand.position = new Vector3(i * 0.5f, 0, i * 0.5f);
            Host.Step(0.05f);
        }
        // 3 nodes at most; the newest is 0.2 wide across its XY motion, in the trail's space.
        Assert.Equal(6, mesh.vertices.Length);
        // The newest sample is the hand at world (2, 0, 2); the trail sits at local z 1 under the
        // dancer, giving (2, 0, 1) in its space, and the 0.2 width puts its two vertices at y
        // ±0.1.
        Assert.Equal(new Vector3(2f, 0.1f, 1f), mesh.vertices[0]);
        Assert.Equal(new Vector3(2f, -0.1f, 1f), mesh.vertices[1]);
        hand.position = new Vector3(5f, 0, 0);
        // Moving from (2, 0, 2) to (5, 0, 0) is a jump, so the trail restarts and one node alone
        // yields no vertices.
        Host.Step(0.05f);
        Assert.Empty(mesh.vertices);
        hand.position = new Vector3(5.5f, 0, 0);
        Host.Step(0.05f);
        // A second node after the restart gives two nodes and four vertices.
        Assert.Equal(4, mesh.vertices.Length);
        // After a clear the next sample starts a new trail.
        trail.ClearTail();
        hand.position = new Vector3(6f, 0, 0);
        Host.Step(0.05f);
        Assert.Empty(mesh.vertices);
    }

    [Fact]
    public void TouchEffectFollowsThePressAndLingersASecond()
    {
        TestHost.Fresh();
        GameObject fx = new GameObject("touch");
        ParticleSystem[] ps = new ParticleSystem[3];
        for (int i = 0; i < 3; i++)
            ps[i] = TestHost.Child(fx, i.ToString()).AddComponent<ParticleSystem>();
        fx.AddComponent<TouchEffect>();
        // A press at screen (500, 400) must leave the effect at local (20, 80, 0).
        Host.SetMouse(true, new Vector3(500, 400, 0));
        Host.Step(0.1f);
        Assert.Equal(new Vector3(20, 80, 0), fx.transform.localPosition);
        Host.SetMouse(false, Vector3.zero);
        Host.Step(0.9f);
        // 0.9 seconds after release the particles still show and emit.
        Assert.True(ps[0].gameObject.activeSelf && ps[2].enableEmission);
        Host.Step(0.2f);
        // After 1.1 seconds in all they are hidden and no longer emit.
        Assert.False(ps[0].gameObject.activeSelf || ps[2].enableEmission);
    }
}
