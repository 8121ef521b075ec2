/*
 * Tests MaterialSwitcher, which saves a renderer's materials on SetTarget, puts one of
 * m_NewMaterials in the first slot on Switch and restores them on SwitchBack, and MaterialComp,
 * which matches materials by reference, by name or by name without the " (Instance)" suffix.
 * Highlight shows the call order the switcher expects.
 */
using OBDEZA;
using UnityEngine;
using Xunit;

public class MaterialTests : EngineTest
{
    // shows the second new material while Space is held
    class Highlight : MonoBehaviour
    {
        public MaterialSwitcher switcher;
        bool m_on;

        void Update()
        {
            bool want = Input.GetKey(KeyCode.Space);
            // Acts only when the key state changes, so SetTarget is never called twice without a
            // SwitchBack in between.
            if (want == m_on) return;
            m_on = want;
            if (want)
            {
                switcher.SetTarget(GetComponent<Renderer>());
                switcher.Switch(1);
            }
            else
            {
                switcher.SwitchBack();
            }
        }
    }

    static Material Mat(string name) { return new Material(name); }

    static MeshRenderer Rder(params Material[] mats)
    {
        var rder = new GameObject("Rock").AddComponent<MeshRenderer>();
        rder.sharedMaterials = mats;
        return rder;
    }

    [Fact]
    public void ScriptSwitchesTheFirstMaterialAndBack()
    {
        Material stone = Mat("Stone"), moss = Mat("Moss"), red = Mat("Red");
        var rder = Rder(stone, moss);
        var hl = rder.gameObject.AddComponent<Highlight>();
        hl.switcher.m_NewMaterials = new[] { Mat("Glow"), red };
        for (int round = 0; round < 2; ++round)
        {
            Input.SetKey(KeyCode.Space, true);
            Frames(1);
            // Switch(1) puts red, the second new material, into slot 0 and leaves moss; releasing
            // restores stone, and a second round does the same.
            Assert.Equal(new[] { red, moss }, rder.sharedMaterials);
            Input.SetKey(KeyCode.Space, false);
            Frames(1);
            Assert.Equal(new[] { stone, moss }, rder.sharedMaterials);
        }
        Assert.Empty(errors);
    }

    [Fact]
    public void CompareByReferenceByNameOrIgnoringTheInstanceSuffix()
    {
        var stone = Mat("Stone");
        // renderer.material hands back a separate instance, not stone itself.
        var inst = Rder(stone).material;
        var comp = new MaterialComp { Mat = stone };
        Assert.True(comp.IsEqual(stone));
        // The default compares by reference, so neither the instance nor a new material with the
        // same name matches.
        Assert.False(comp.IsEqual(inst));
        Assert.False(comp.IsEqual(Mat("Stone")));

        comp.CompareCondition = MaterialComp.Comp.Name;
        Assert.True(comp.IsEqual(Mat("Stone")));
        // By name the instance no longer matches, since its name carries the instance suffix.
        Assert.False(comp.IsEqual(inst));

        comp.CompareCondition = MaterialComp.Comp.Name_IgnoreInstance;
        Assert.True(comp.IsEqual(inst));
        Assert.True(comp.IsEqual(Mat("Stone")));
        // Only the suffix is dropped: a different base name or a longer one still fails.
        Assert.False(comp.IsEqual(Mat("Slate")));
        Assert.False(comp.IsEqual(Mat("Slate (Instance)")));
        Assert.False(comp.IsEqual(Mat("Stones")));
        comp.Mat = inst;
        // The suffix is dropped from the material passed in, not from Mat, so with Mat set to the
        // instance stone no longer matches.
        Assert.False(comp.IsEqual(stone));

        comp.CompareCondition = (MaterialComp.Comp)7;
        // An out-of-range condition returns false and logs one error.
        Assert.False(comp.IsEqual(inst));
        Assert.Equal(new[] { "MaterialComp.IsEqual: unexpected comp condition: 7" }, errors);
    }

    [Fact]
    public void SwitchToTheSameIndexIsSkippedAndATargetNeedsSwitchBackFirst()
    {
        Material stone = Mat("Stone"), glow = Mat("Glow"), other = Mat("Other");
        var rder = Rder(stone);
        var sw = new MaterialSwitcher { m_NewMaterials = new[] { glow } };
        sw.SetTarget(rder);
        sw.Switch();
        rder.sharedMaterial = other;
        // Switch() already put index 0 in, so Switch(0) does nothing and the hand-set material
        // stays.
        sw.Switch(0);
        Assert.Same(other, rder.sharedMaterial);

        sw.SetTarget(rder);
        // A second SetTarget before SwitchBack logs an assert, and the saved array then reads
        // [other].
        Assert.Equal(new[] { "Assert failed: MaterialSwitcher.SetTarget: non switch-back materials exist" }, errors);
        Assert.Equal(new[] { other }, sw.OriginalMatsArr);
        sw.SwitchBack();
        Assert.Null(sw.OriginalMatsArr);
        // After SwitchBack clears the saved array, SetTarget and Switch(0) apply glow again.
        sw.SetTarget(rder);
        sw.Switch(0);
        Assert.Same(glow, rder.sharedMaterial);
        Assert.Single(errors);
    }
}
