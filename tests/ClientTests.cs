/*
 * Tests for the project's components, run on the stub engine. The constructor gives each test a
 * fresh scene through Host.NewScene. Each test builds objects in code, then drives them in one of
 * these ways: advancing frames with Engine.Step, delivering engine and UI callbacks with
 * SendMessage, or calling the component's own methods. Host.Log captures console output so that
 * tests can check what was logged. Some components keep static handlers, counters or light
 * references that outlive the scene, so tests that set them reset them in a finally block.
 */
using System.Reflection;
using MobileGameDemo;
using UnityEngine;
using Xunit;

public class ClientTests
{
    /// <summary>
    /// xUnit builds a new instance of this class for every test, so each test starts from an empty
    /// scene.
    /// </summary>
    public ClientTests()
    {
        Host.NewScene();
    }

    /// <summary>
    /// The new object first becomes a root, and the parent setter then moves it under the parent
    /// while keeping its world position. A new object is at zero, so its local position ends up as
    /// the parent's position negated.
    /// </summary>
    static GameObject Child(string name, GameObject parent)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go;
    }

    [Fact]
    public void ActiveOtherComponetSwitchesEachBehaviourAfterItsDelay()
    {
        Light first = new GameObject("First").AddComponent<Light>();
        Light second = new GameObject("Second").AddComponent<Light>();
        second.enabled = false;
        ActiveOtherComponet switcher = new GameObject("Switcher").AddComponent<ActiveOtherComponet>();
        switcher.NeedActiveBehaviours = new Behaviour[] { first, second };
        switcher.mActived = new bool[] { false, true };
        switcher.DelayTime = new float[] { 0.15f, 0.35f };

        // With delays of 0.15 and 0.35, the first frame (0.1 s in) is too early for either switch.
        // The second frame (0.2 s) applies the first entry, which turns first off. The third frame
        // (0.4 s) applies the second entry, which turns second on.
        Engine.Step(0.1f);
        Assert.True(first.enabled);
        Engine.Step(0.1f);
        Assert.False(first.enabled);
        Assert.False(second.enabled);
        Engine.Step(0.2f);
        Assert.True(second.enabled);
    }

    [Fact]
    public void ActiveOtherGameObjectSwitchesObjectsOrLogsItsPathAndStaysInert()
    {
        GameObject root = new GameObject("Root");
        GameObject target = new GameObject("Target");
        // Good has matching arrays, so it hides its target once 0.05 s has passed.
        ActiveOtherGameObject good = Child("Good", root).AddComponent<ActiveOtherGameObject>();
        good.NeedActiveObjects = new GameObject[] { target };
        good.mActived = new bool[] { false };
        good.DelayTime = new float[] { 0.05f };

        GameObject untouched = new GameObject("Untouched");
        ActiveOtherGameObject bad = Child("Bad", root).AddComponent<ActiveOtherGameObject>();
        bad.NeedActiveObjects = new GameObject[] { untouched };
        // Bad has two switch states but only one delay. Its path, joined with "|-|" from the root
        // down, must appear in the log, and its target must stay active.
        bad.mActived = new bool[] { false, false };
        bad.DelayTime = new float[] { 0f };

        GameObject alsoUntouched = new GameObject("AlsoUntouched");
        ActiveOtherGameObject nullArray = Child("NullArray", root).AddComponent<ActiveOtherGameObject>();
        nullArray.NeedActiveObjects = new GameObject[] { alsoUntouched };
        // No mActived array is set here. The asserts expect the path to be logged and the target
        // left alone.
        nullArray.DelayTime = new float[] { 0f };

        // Two frames give every component time to act or to report, and Host.Log returns
        // everything written to the console while the delegate runs.
        string log = Host.Log(delegate { Engine.Step(0.1f); Engine.Step(0.1f); });
        Assert.False(target.activeSelf);
        Assert.Contains("Root|-|Bad|-|", log);
        Assert.Contains("节点信息是: Root|-|NullArray|-|", log);
        Assert.DoesNotContain("Root|-|Good|-|", log);
        Assert.True(untouched.activeSelf);
        Assert.True(alsoUntouched.activeSelf);
    }

    [Fact]
    public void AutoGrowSliderStepsTowardTheQueuedValueAndWrapsPastOne()
    {
        GameObject go = new GameObject("Bar");
        UISlider slider = go.AddComponent<UISlider>();
        AutoGrowSlider grow = go.AddComponent<AutoGrowSlider>();
        grow.mUISlider = slider;
        int finished = 0;
        grow.mValueFinishHandel = delegate { finished++; };
        slider.value = 0.8f;
        // Queued from 0.8, the asserts trace the value as 0.9, then 0 (the wrap, which calls the
        // finish handler once), and then 0.15, which is 0.8 + 0.35 − 1.
        grow.AddValue(0.35f);

        Engine.Step(0.02f);
        Assert.Equal(0.9f, slider.value, 3);
        Engine.Step(0.02f);
        Assert.Equal(0f, slider.value, 3);
        Assert.Equal(1, finished);
        Engine.Step(0.02f);
        Engine.Step(0.02f);
        Assert.Equal(0.15f, slider.value, 3);
        // After the remaining 0.15 has been applied, isOver reports that the queue is drained.
        Assert.True(grow.isOver());

        // Without the reset, a sprite that lands exactly on full stays full.
        UISprite sprite = new GameObject("Sprite").AddComponent<UISprite>();
        AutoGrowSlider fill = sprite.gameObject.AddComponent<AutoGrowSlider>();
        fill.mUISprite = sprite;
        fill.mLastZeroValueInTopNeedReset = false;
        fill.mValueFinishHandel = delegate { finished++; };
        sprite.fillAmount = 0.8f;
        fill.AddValue(0.2f);
        Engine.Step(0.02f);
        Engine.Step(0.02f);
        Engine.Step(0.02f);
        Assert.Equal(1f, sprite.fillAmount, 3);
        // The counter is shared with the slider above, so a value of 1 means that filling the
        // sprite to exactly 1 did not call its handler during these three frames.
        Assert.Equal(1, finished);
    }

    [Fact]
    public void SpriteAmountPlacesAndScalesTheMarkerAlongTheFill()
    {
        UISprite sprite = new GameObject("Circle").AddComponent<UISprite>();
        sprite.fillAmount = 0f;
        SpriteAmount amount = sprite.gameObject.AddComponent<SpriteAmount>();
        amount.mUISprite = sprite;
        Transform marker = new GameObject("Fuwen").transform;
        amount.FuwenTrans = marker;

        // These asserts pin the marker's local y and its scale at a fill of 0.1, and then at 0.5.
        amount.AddValue(0.1f);
        Engine.Step(0.02f);
        Assert.Equal(0.1f, sprite.fillAmount, 3);
        Assert.True(marker.gameObject.activeSelf);
        Assert.Equal(11f, marker.localPosition.y, 2);
        Assert.Equal(198f, marker.localScale.x, 1);
        Assert.Equal(87.02f, marker.localScale.y, 2);

        amount.AddValue(0.4f);
        // Four frames are enough for the queued 0.4 to be fully applied.
        for (int i = 0; i < 4; i++) Engine.Step(0.02f);
        Assert.Equal(0.5f, sprite.fillAmount, 3);
        Assert.Equal(85f, marker.localPosition.y, 2);
        Assert.Equal(330f, marker.localScale.x, 1);
        Assert.Equal(270f, marker.localScale.y, 2);
    }

    [Fact]
    public void CollisionScriptForwardsContactsAndIgnoresCollisions()
    {
        GameObject go = new GameObject("Body");
        BoxCollider own = go.AddComponent<BoxCollider>();
        CollisionScript script = go.AddComponent<CollisionScript>();
        Collider other = new GameObject("Other").AddComponent<BoxCollider>();
        Collision hit = new Collision();
        object collided = null, entered = null, exited = null;
        script.CollisionEnterEvent += delegate(Collision c) { collided = c; };
        script.TriggerEnterEvent += delegate(Collider c) { entered = c; };
        script.TriggerExitEvnet += delegate(Collider c) { exited = c; };

        // SendMessage reaches private handlers too, which is how the engine's collision and
        // trigger callbacks are imitated here.
        go.SendMessage("OnCollisionEnter", hit);
        go.SendMessage("OnTriggerEnter", other);
        go.SendMessage("OnTriggerExit", other);
        Assert.Same(hit, collided);
        Assert.Same(other, entered);
        Assert.Same(other, exited);

        // SetCollidableWith(other, false) makes the physics layer ignore the pair, and true
        // restores it.
        script.SetCollidableWith(other, false);
        Assert.True(Physics.GetIgnoreCollision(own, other));
        script.SetCollidableWith(other, true);
        Assert.False(Physics.GetIgnoreCollision(own, other));
    }

    [Fact]
    public void RegionTriggerScriptsForwardsEnterStayAndExit()
    {
        GameObject go = new GameObject("Region");
        RegionTriggerScripts region = go.AddComponent<RegionTriggerScripts>();
        Collider other = new GameObject("Other").AddComponent<BoxCollider>();
        string events = "";
        region.TriggerEnterEvent += delegate(Collider c) { events += "enter " + c.gameObject.name + ";"; };
        region.TriggerStayEvent += delegate(Collider c) { events += "stay;"; };
        region.TriggerExitEvent += delegate(Collider c) { events += "exit;"; };

        go.SendMessage("OnTriggerEnter", other);
        go.SendMessage("OnTriggerStay", other);
        go.SendMessage("OnTriggerStay", other);
        go.SendMessage("OnTriggerExit", other);
        // Every callback fires its event once, in order, and each stay is reported separately.
        Assert.Equal("enter Other;stay;stay;exit;", events);
    }

    [Fact]
    public void DelayPlaySoundPlaysAfterItsDelayThenDisablesItself()
    {
        AudioClip clip = new AudioClip();
        DelayPlaySound sound = new GameObject("Sound").AddComponent<DelayPlaySound>();
        sound.audioClip = clip;
        sound.delay = 0.3f;
        sound.volume = 0.5f;

        // At 0.2 s the 0.3 s delay has not passed, so no object named "Audio Listener" exists yet.
        Engine.Step(0.2f);
        Assert.Null(GameObject.Find("Audio Listener"));
        // At 0.4 s the sound has played on an AudioSource found on an object named "Audio
        // Listener", using the set clip and volume. The component has then switched itself off.
        Engine.Step(0.2f);
        AudioSource source = GameObject.Find("Audio Listener").GetComponent<AudioSource>();
        Assert.Same(clip, source.clip);
        Assert.True(source.isPlaying);
        Assert.Equal(0.5f, source.volume);
        Assert.False(sound.enabled);
    }

    [Fact]
    public void EffectSoundScriptPlaysEachClipAtItsTimeAndStartsOverOnReset()
    {
        EffectSoundScript effect = new GameObject("Effect").AddComponent<EffectSoundScript>();
        AudioClip first = new AudioClip(), second = new AudioClip();
        effect.SoundClip = new AudioClip[] { first, second };
        effect.PlayTime = new float[] { 0.1f, 0.5f };

        Engine.Step(0.2f);
        // The sources sit in a private field, so the test reads them by reflection.
        AudioSource[] sources = (AudioSource[])typeof(EffectSoundScript).GetField("SoundSource", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(effect);
        Assert.Same(first, sources[0].clip);
        Assert.Equal(AudioRolloffMode.Linear, sources[0].rolloffMode);
        Assert.True(sources[0].isPlaying);
        Assert.False(sources[1].isPlaying);
        // EditorUpdate drives the script directly, without an engine frame, and starts the second
        // clip, timed at 0.5.
        effect.EditorUpdate(0.4f);
        Assert.True(sources[1].isPlaying);

        // Reset stops both sources and restarts the timing, so a 0.2 s frame starts only the first
        // clip again.
        effect.Reset();
        Assert.False(sources[0].isPlaying);
        Assert.False(sources[1].isPlaying);
        Engine.Step(0.2f);
        Assert.True(sources[0].isPlaying);
        Assert.False(sources[1].isPlaying);
    }

    [Fact]
    public void DestroySelfDestroysItsObjectAtTheEndOfTheFrame()
    {
        GameObject go = new GameObject("Effect");
        go.AddComponent<DestroySelf>().Destory();
        // The object still compares as non-null here, since Destroy waits for the end of the
        // frame.
        Assert.True(go != null);
        Engine.Step(0.02f);
        // Once the frame has run, the destroyed object equals null through the overloaded
        // operator.
        Assert.True(go == null);
    }

    [Fact]
    public void FakeDragEffectDragsTheProxyBetweenRegions()
    {
        GameObject proxy = new GameObject("Proxy");
        proxy.SetActive(false);
        FakeDragEffect a = new GameObject("A").AddComponent<FakeDragEffect>();
        FakeDragEffect b = new GameObject("B").AddComponent<FakeDragEffect>();
        string events = "";
        foreach (FakeDragEffect region in new FakeDragEffect[] { a, b })
        {
            region.DragObject = proxy;
            region.BeginDragHandle = delegate(GameObject c, GameObject d) { events += "begin " + c.name + ";"; d.SetActive(true); };
            region.EndDragHandle = delegate(GameObject c, GameObject d) { events += "end " + c.name + ";"; };
            region.DragFailHandle = delegate(GameObject c, GameObject d) { events += "fail " + c.name + " by " + region.gameObject.name + ";"; };
        }
        // One frame lets the regions run their startup before they get any input.
        Engine.Step(0.02f);

        // Both position asserts below match the pointer's offset from the screen's centre times
        // 8/9: (1280 − 640) · 8/9 ≈ 569 and (720 − 360) · 8/9 = 320.
        Input.mousePosition = new Vector3(Screen.width, Screen.height / 2, 0);
        a.gameObject.SendMessage("OnPress", true);
        Assert.Equal(569f, proxy.transform.localPosition.x, 0);
        Assert.Equal(0f, proxy.transform.localPosition.y, 3);
        Input.mousePosition = new Vector3(Screen.width / 2, Screen.height, 0);
        a.gameObject.SendMessage("OnDrag", new Vector2(0, 5));
        Assert.Equal(0f, proxy.transform.localPosition.x, 3);
        Assert.Equal(320f, proxy.transform.localPosition.y, 3);
        // Releasing over A while B reports a hover drops the proxy on B, so B's end handler runs
        // and the proxy is hidden.
        a.gameObject.SendMessage("OnPress", false);
        b.gameObject.SendMessage("OnHover", true);
        Engine.Step(0.02f);
        Assert.Equal("begin A;end B;", events);
        Assert.False(proxy.activeSelf);

        // Released with no drop: the region it began in fails it a frame later.
        b.gameObject.SendMessage("OnPress", true);
        b.gameObject.SendMessage("OnPress", false);
        Assert.True(proxy.activeSelf);
        Engine.Step(0.02f);
        Assert.Equal("begin A;end B;begin B;fail B by B;", events);
        Assert.False(proxy.activeSelf);
    }

    [Fact]
    public void GreyBackScreenControlShowsOnlyTheNewestBackground()
    {
        // The registry is static and can keep entries from other tests, so counts are measured
        // against this baseline.
        int count = GreyBackScreenControl.AllNeedActiveCount();
        string calls = "";
        GreyBackScreenControl.mOnEnableHandle = delegate(bool open, bool close) { calls += "on " + open + ";"; };
        GreyBackScreenControl.mOnDisableHandle = delegate(bool open, bool close) { calls += "off " + close + ";"; };
        UIWidget[] backs = new UIWidget[2];
        GameObject[] screens = new GameObject[2];
        for (int i = 0; i < 2; i++)
        {
            screens[i] = new GameObject("Screen" + i);
            screens[i].SetActive(false);
            backs[i] = screens[i].AddComponent<UIWidget>();
            GreyBackScreenControl control = screens[i].AddComponent<GreyBackScreenControl>();
            control.mSpecifiedBackSprite = backs[i];
            // Only the first screen asks for the blur, so the blur count expected below is 1.
            control.mUseBackBlurEffect = i == 0;
            control.mGrayEffect = true;
            control.mOpenAudio = i == 0;
            control.mCloseAudio = i == 1;
        }
        try
        {
            screens[0].SetActive(true);
            Assert.True(GreyBackScreenControl.GrayEffect);
            // Opening a second screen hides the first screen's background and shows only its own.
            screens[1].SetActive(true);
            Assert.False(backs[0].enabled);
            Assert.True(backs[1].enabled);
            Assert.Equal(count + 2, GreyBackScreenControl.AllNeedActiveCount());
            Assert.Equal(1, GreyBackScreenControl.AllNeedActiveUsedBackBlurCount());
            Assert.True(GreyBackScreenControl.GrayEffect);

            // Closing the newest screen shows the older background again. The recorded calls pass
            // the open flag when a screen opens and the close flag when it closes.
            screens[1].SetActive(false);
            Assert.True(backs[0].enabled);
            Assert.False(backs[1].enabled);
            Assert.Equal(count + 1, GreyBackScreenControl.AllNeedActiveCount());
            Assert.Equal("on True;on False;off True;", calls);
        }
        finally
        {
            GreyBackScreenControl.mOnEnableHandle = null;
            GreyBackScreenControl.mOnDisableHandle = null;
            // Clearing the scene must remove both screens from the static registry, which the
            // final assert checks against the baseline.
            Engine.Clear();
        }
        Assert.Equal(count, GreyBackScreenControl.AllNeedActiveCount());
    }

    [Fact]
    public void GuidePressAreaCutsTheAreasIntoTheGuideMaterial()
    {
        UITexture back = new GameObject("Guide").AddComponent<UITexture>();
        back.material = new Material(Shader.Find("Unlit/Transparent Colored"));
        GuidePressArea guide = back.gameObject.AddComponent<GuidePressArea>();
        guide.BackTexture = back;
        UIWidget area = new GameObject("Area").AddComponent<UIWidget>();
        area.width = 200;
        area.height = 100;
        area.transform.localPosition = new Vector3(0, 0, 0);
        guide.PressArea1 = area.gameObject;

        // For a 200 × 100 area at the centre, the asserts equal (640 − 100)/1280, (640 +
        // 100)/1280, (360 − 50)/720 and (360 + 50)/720.
        guide.Reset(720, 1280);
        Vector4 hole = back.material.GetVector("_EmptyFiled1");
        Assert.Equal(0.421875f, hole.x, 5);
        Assert.Equal(0.578125f, hole.y, 5);
        Assert.Equal(0.430556f, hole.z, 5);
        Assert.Equal(0.569444f, hole.w, 5);
        // No second area is set, so its vector stays at zero.
        Assert.Equal(new Vector4(0, 0, 0, 0), back.material.GetVector("_EmptyFiled2"));
        Assert.Equal("Unlit/Transparent Colored Guide", back.material.shader.name);
        Assert.True(back.enabled);
    }

    [Fact]
    public void LifeTimeCountCallsItsHandleOnceAfterItsLifetime()
    {
        LifeTimeCount count = new GameObject("Life").AddComponent<LifeTimeCount>();
        count.lifeTime = 0.5f;
        int calls = 0;
        count.mHandle = delegate { calls++; };
        // After 0.3 s the 0.5 s lifetime has not passed. By 0.6 s the handle has run, and a third
        // frame at 0.9 s does not run it again.
        Engine.Step(0.3f);
        Assert.Equal(0, calls);
        Engine.Step(0.3f);
        Engine.Step(0.3f);
        Assert.Equal(1, calls);
    }

    [Fact]
    public void MyOnClickDropItemFliesACloneToTheTargetThenReleases()
    {
        GameObject bag = new GameObject("Bag");
        GameObject item = Child("Item", bag);
        item.transform.localPosition = new Vector3(100, 0, 0);
        item.AddComponent<UISprite>();
        BoxCollider collider = item.AddComponent<BoxCollider>();
        item.AddComponent<MyOnClickDropItem>();
        GameObject layer = new GameObject("FlyLayer");
        GameObject slot = Child("Slot", new GameObject("Bar"));
        slot.transform.localPosition = new Vector3(400, 200, 0);
        GameObject plane = layer;
        string events = "";
        // The enable handle allows drops only for items whose parent is named Bag. The info handle
        // then supplies the plane to fly on, the target, the duration, the alpha fade and the user
        // data.
        MyOnClickDropItem.OnEnableClickDropHandle = delegate(GameObject parent) { return parent.name == "Bag"; };
        MyOnClickDropItem.OnDropInfoHandle = delegate(GameObject parent, ref GameObject p, ref GameObject target, ref float duration, ref bool alpha, ref string data)
        {
            p = plane;
            target = slot;
            duration = 1f;
            alpha = true;
            data = "potion";
        };
        MyOnClickDropItem.OnClickDropStartHandle = delegate(GameObject parent, GameObject target) { events += "start " + parent.name + " " + target.name + ";"; };
        MyOnClickDropItem.OnClickDropReleaseHandle = delegate(GameObject parent, GameObject target) { events += "release " + parent.name + " " + target.name + ";"; };
        try
        {
            // One frame runs the item's startup before the click.
            Engine.Step(0.02f);
            // The click puts a clone named "Item(Clone)" under FlyLayer. It also disables the
            // item's collider and reports the start with the parent's and the target's parent's
            // names.
            item.SendMessage("OnClick");
            GameObject clone = GameObject.Find("FlyLayer/Item(Clone)");
            Assert.False(collider.enabled);
            Assert.Equal("start Bag Bar;", events);

            Engine.Step(0.25f);
            Engine.Step(0.25f);
            // Halfway through the 1 s flight, the clone is midway from (100, 0) to (400, 200), at
            // (250, 100). Its alpha has faded to 0, while the original item keeps alpha 1.
            Assert.Equal(250f, clone.transform.position.x, 1);
            Assert.Equal(100f, clone.transform.position.y, 1);
            Assert.Equal(0f, clone.GetComponent<UIWidget>().alpha, 3);
            Assert.Equal(1f, item.GetComponent<UIWidget>().alpha);
            Engine.Step(0.25f);
            Engine.Step(0.25f);
            // At 1 s the clone is gone, the collider is enabled again and the release is reported.
            Assert.True(clone == null);
            Assert.True(collider.enabled);
            Assert.Equal("start Bag Bar;release Bag Bar;", events);

            // Bad drop data is logged, and nothing flies.
            plane = null;
            string log = Host.Log(delegate { item.SendMessage("OnClick"); });
            Assert.Contains("True_False_False_UserData : potion", log);
            Assert.Null(GameObject.Find("FlyLayer/Item(Clone)"));
            Assert.True(collider.enabled);
        }
        finally
        {
            MyOnClickDropItem.OnEnableClickDropHandle = null;
            MyOnClickDropItem.OnDropInfoHandle = null;
            MyOnClickDropItem.OnClickDropStartHandle = null;
            MyOnClickDropItem.OnClickDropReleaseHandle = null;
        }
    }

    [Fact]
    public void WJAmbientPushesTheAmbientOnceInPlayAndOnChangeInEditMode()
    {
        GameObject go = new GameObject("Sun");
        Light light = go.AddComponent<Light>();
        WJAmbient ambient = go.AddComponent<WJAmbient>();
        ambient.Ambient = new Color(0.2f, 0.3f, 0.4f, 1f);
        ambient.Indensity = 0.7f;
        Engine.Step(0.02f);
        // The first frame records this light in the static mDirLight and sets the global ambient
        // color and intensity.
        Assert.Same(light, WJAmbient.mDirLight);
        Assert.True(Shader.GetGlobalColor("_AmbientWJ") == ambient.Ambient);
        Assert.Equal(0.7f, Shader.GetGlobalFloat("_AmbientWJIntensity"));

        // In play mode the values are pushed only once, so later changes leave the globals as they
        // were.
        ambient.Indensity = 0.9f;
        Engine.Step(0.02f);
        Assert.Equal(0.7f, Shader.GetGlobalFloat("_AmbientWJIntensity"));

        // isPlaying is static, so the finally block restores it for the other tests. Out of play
        // mode, each frame pushes the current color and intensity.
        Application.isPlaying = false;
        try
        {
            ambient.Ambient = new Color(1f, 0f, 0f, 1f);
            Engine.Step(0.02f);
            Assert.True(Shader.GetGlobalColor("_AmbientWJ") == new Color(1f, 0f, 0f, 1f));
            Assert.Equal(0.9f, Shader.GetGlobalFloat("_AmbientWJIntensity"));
        }
        finally
        {
            Application.isPlaying = true;
        }
    }
}
