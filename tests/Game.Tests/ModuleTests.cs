/*
 * Tests the module manager that runs hot-update code. LoadDynamicCode writes the bytes as
 * belterio_dyn.bytes, enables dynamic code, sets the platform and only then initialises, so the
 * init sees all three. Module reads the private m_module field to see which backend was chosen.
 * The theory feeds this test assembly's own bytes and calls HotCalc through the manager. The
 * second test checks the fallback to CModuleNative. The third attaches a loaded script to page
 * copies through UIMonoInvoker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;
using ZaldaDor.Framework;
using ZaldaDor.Net;

// Loaded as hot-update code from the bytes of this test assembly.
public class HotCalc
{
    /// <summary>
    /// Add returns m_base + a + b. On a new instance, Add(1, 1) gives 40 + 1 + 1 = 42, which also
    /// shows that CreateInstance ran the field initializer.
    /// </summary>
    public int m_base = 40;
    public static string Seven() { return "hot 7"; }
    public int Add(int a, int b) { return m_base + a + b; }
}

/// <summary>
/// One public field of each kind the invoker stores: int, float, Vector3, string, bool, a
/// GameObject reference and a component reference.
/// </summary>
public class HotScript : MonoBehaviour
{
    public int m_int;
    public float m_float;
    public Vector3 m_v3;
    public string m_text;
    public bool m_on;
    public GameObject m_go;
    public UILabel m_label;
}

public class ModuleTests
{
    static CModuleManager Modules { get { return CModuleManager.GetInstance(); } }

    static IModuleBase Module()
    {
        // The field is read by reflection, so renaming m_module breaks every test in this class.
        return (IModuleBase)typeof(CModuleManager).GetField("m_module", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Modules);
    }

    static void LoadDynamicCode(byte[] bytes, RuntimePlatform platform)
    {
        File.WriteAllBytes(CModuleManager.GetBelterioResPath() + "/belterio_dyn.bytes", bytes);
        CModuleManager.DoEnableDynamicCode();
        Host.Platform = platform;
        Modules.OnInitDynamicDllSrc();
    }

    [Theory]
    [InlineData(RuntimePlatform.Android, "CModuleAssembly")]
    [InlineData(RuntimePlatform.IPhonePlayer, "CModuleLSharp")]
    public void HotUpdateCodeIsLoadedFromItsBytesAndCalled(RuntimePlatform platform, string module)
    {
        TestHost.Fresh();
        LoadDynamicCode(File.ReadAllBytes(typeof(HotCalc).Assembly.Location), platform);

        // The platform picks the backend: Android gives CModuleAssembly and iPhone gives
        // CModuleLSharp.
        Assert.Equal(module, Module().GetType().Name);
        Type type = Modules.GetScriptType("HotCalc");
        // The type comes from the loaded bytes, not the copy already in the test run. It differs
        // from typeof(HotCalc), and its assembly has an empty Location.
        Assert.NotEqual(typeof(HotCalc), type);
        Assert.Equal(string.Empty, type.Assembly.Location);
        Assert.Equal("hot 7", Modules.CallStaticFun("HotCalc", "Seven"));
        object calc = Module().CreateInstance("HotCalc");
        Assert.Same(type, calc.GetType());
        Assert.Equal(42, Module().CallInstFun(calc, "HotCalc", "Add", 1, 1));

        // Missing methods and classes return null instead of throwing. The expected count of 2
        // covers the Eight and Sub calls; any line logged for NoSuchClass lacks "HotCalc." and is
        // not counted.
        Assert.Null(Modules.CallStaticFun("HotCalc", "Eight"));
        Assert.Null(Module().CallInstFun(calc, "HotCalc", "Sub", 1, 1));
        Assert.Null(Modules.CallStaticFun("NoSuchClass", "Seven"));
        Assert.Null(Module().CreateInstance("NoSuchClass"));
        Assert.Equal(2, Host.Logs.FindAll(l => l.StartsWith("Error: [Error] : Call") && l.Contains("HotCalc.")).Count);
    }

    [Fact]
    public void TheBuiltInCodeServesWhenDynamicCodeIsOffMissingOrBroken()
    {
        TestHost.Fresh();
        // Without DoEnableDynamicCode the native module stays. It also stays when dynamic code is
        // enabled but no bytes file exists.
        Modules.OnInitDynamicDllSrc();
        Assert.IsType<CModuleNative>(Module());
        CModuleManager.DoEnableDynamicCode();
        Modules.OnInitDynamicDllSrc();
        Assert.IsType<CModuleNative>(Module());
        // Three bytes that are not an assembly fail on both platforms. The test expects two
        // OnInitDynamicDllSrc errors across these four inits.
        LoadDynamicCode(new byte[] { 1, 2, 3 }, RuntimePlatform.Android);
        Assert.IsType<CModuleNative>(Module());
        LoadDynamicCode(new byte[] { 1, 2, 3 }, RuntimePlatform.IPhonePlayer);
        Assert.IsType<CModuleNative>(Module());
        Assert.Equal(2, Host.Logs.FindAll(l => l.StartsWith("Error: [Error OnInitDynamicDllSrc]")).Count);

        // Native lookup finds game types by short name or full name. It gives null for HotCalc,
        // which lives in the test assembly.
        Assert.Same(typeof(UIAnim), Modules.GetScriptType("UIAnim"));
        Assert.Null(Modules.GetScriptType("HotCalc"));
        Assert.Same(CNetServerConfig.GetInstance(), Modules.CallStaticFun("ZaldaDor.Net.CNetServerConfig", "GetInstance"));
        Assert.Null(Modules.CallStaticFun("HotCalc", "Seven"));
        Assert.Null(Modules.CallStaticFun("UIAnim", "Nothing"));
        Assert.Contains("Error: [Error] : CallStaticFunEx : UIAnim.Nothing", Host.Logs);
    }

    [Fact]
    public void TheInvokerAttachesLoadedScriptsToEachCopyOfItsPageAndFillsTheirFields()
    {
        TestHost.Fresh();
        LoadDynamicCode(File.ReadAllBytes(typeof(HotScript).Assembly.Location), RuntimePlatform.Android);
        GameObject page = new GameObject("page");
        GameObject dancer = TestHost.Child(page, "Dancer");
        HotScript model = new GameObject("model").AddComponent<HotScript>();
        model.m_int = 3;
        model.m_float = 1.5f;
        model.m_v3 = new Vector3(1, 2, 3);
        model.m_text = "hi";
        model.m_on = true;
        // These references point into the source page. Each copy must get its own Stage and Title
        // instead.
        model.m_go = TestHost.Child(page, "Stage");
        model.m_label = TestHost.Child(page, "Title").AddComponent<UILabel>();
        UIMonoInvoker.MonoInvokData data = new UIMonoInvoker.MonoInvokData();
        data.m_monoScriptName = "HotScript";
        data.m_monoTarget = dancer;
        data.m_paramList = new List<UIMonoInvoker.MonoStoredParamData>();
        // Each public field declared on HotScript is saved from the model. Save has to succeed for
        // every field kind.
        foreach (FieldInfo f in typeof(HotScript).GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
        {
            UIMonoInvoker.MonoStoredParamData param = new UIMonoInvoker.MonoStoredParamData();
            Assert.True(param.Save(model, f));
            data.m_paramList.Add(param);
        }
        UIMonoInvoker invoker = page.AddComponent<UIMonoInvoker>();
        invoker.invokDataList.Add(data);
        // This entry's script name does not resolve. Each of the two instantiations logs one Invok
        // Script error and one Invok Params error for it, so both counts are 2.
        invoker.invokDataList.Add(new UIMonoInvoker.MonoInvokData { m_monoScriptName = "NoScript", m_monoTarget = dancer, m_paramList = data.m_paramList });
        Host.RegisterResource("Pages/hot/ui", page);

        // Two instantiations show that every copy gets its own filled script, not just the first
        // copy.
        for (int i = 0; i < 2; i++)
        {
            GameObject copy = (GameObject)DMMiscInterface.Instantiate("Pages/hot/ui");
            // The script is looked up by name, and dynamic is used below, because the loaded type
            // has no compile-time name.
            Component script = copy.transform.Find("Dancer").GetComponent("HotScript");
            Assert.Same(Modules.GetScriptType("HotScript"), script.GetType());
            dynamic s = script;
            Assert.Equal(3, s.m_int);
            Assert.Equal(1.5f, s.m_float);
            Assert.Equal(new Vector3(1, 2, 3), s.m_v3);
            Assert.Equal("hi", s.m_text);
            Assert.True(s.m_on);
            Assert.Same(copy.transform.Find("Stage").gameObject, s.m_go);
            Assert.Same(copy.transform.Find("Title").GetComponent<UILabel>(), s.m_label);
            UIMonoInvoker copied = copy.GetComponent<UIMonoInvoker>();
            Assert.Equal(3, copied.GetParamVal("HotScript", "m_int"));
            Assert.Equal("hi", copied.GetParamVal("HotScript", "m_text"));
            // For a component field, GetParamVal returns the component's GameObject (Title), not
            // the UILabel. An unknown field name gives null.
            Assert.Same(copy.transform.Find("Title").gameObject, copied.GetParamVal("HotScript", "m_label"));
            Assert.Null(copied.GetParamVal("HotScript", "m_none"));
        }
        // The source page's Dancer never gets the script; only the instantiated copies do.
        Assert.Null(dancer.GetComponent("HotScript"));
        Assert.Equal(2, Host.Logs.FindAll(l => l == "[Error] Invok Script:NoScript").Count);
        Assert.Equal(2, Host.Logs.FindAll(l => l == "[Error] Invok Params:NoScript").Count);
    }
}
