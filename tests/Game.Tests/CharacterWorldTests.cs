/*
 * Checks the running character, its outfit and cart, the face animation, outfit powers, the
 * scene's shift back toward the origin and the curved-world shader globals. Each test drives the
 * game through the Host, Scene and Engine helpers and then checks the log text, object paths or
 * component state. StartRun brings the game from the main menu into the Endless state, Press sends
 * a key and then waits, and Own replaces the owned-items setting. Autopilot steers a run until it
 * has covered a given distance. Most scene lookups are built on kAnchor, so a change to the
 * character's hierarchy breaks many of them at once.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class CharacterWorldTests
{
    /// <summary>
    /// Path prefix for the character mesh, the Trolley and the trail objects; it ends in a slash so
    /// child names can be appended directly.
    /// </summary>
    const string kAnchor = "World/Hugo/Body/Animation/Anchor/";

    [Fact]
    public void RunActionsPlaySoundsAndSparksOnAFreshSave()
    {
        StartRun();
        // Press waits after each key, so the gaps decide what state the next key meets: the
        // expected DoubleJump relies on the 0.1 s gap before the second UpArrow, and the final
        // UpArrow followed by DownArrow after 0.2 s is the pair the Slam sound is expected from.
        Press(KeyCode.UpArrow, 0.1f);
        Press(KeyCode.UpArrow, 1.5f);
        Press(KeyCode.DownArrow, 1f);
        Press(KeyCode.RightArrow, 0.5f);
        Press(KeyCode.UpArrow, 0.2f);
        Press(KeyCode.DownArrow, 1f);

        string lLog = Host.Log;
        // Each sound is matched as a substring of the whole log, so only its presence is tested,
        // not its order or how often it plays.
        foreach (string lSound in new string[] { "Jump", "DoubleJump", "Land", "Duck", "LaneSwap", "Slam" })
        {
            Assert.Contains("Sound: hugocharacter_" + lSound, lLog);
        }
        // Exact emit counts per wheel spark system are matched as log text, so changing any of
        // these counts breaks the strings.
        Assert.Contains("Particles: SparksRB emitted 5", lLog);
        Assert.Contains("Particles: SparksLB emitted 3", lLog);
        Assert.Contains("Particles: SparksLF emitted 15", lLog);
    }

    [Fact]
    public void BoughtOutfitAndCartAreWornWithTheirPowers()
    {
        Host.StartToMainMenu();
        // On a fresh save the default outfit and default cart are expected under the anchor before
        // anything is bought.
        Assert.NotNull(Scene.Find(kAnchor + "hugocharacter(Clone)/Mesh/hugocharacter_miderel_outfit/body"));
        Assert.NotNull(Scene.Find(kAnchor + "Trolley/default_cart(Clone)/wheel_front"));

        // What a purchase records (CanAffordPopup.PurchaseSuccess), then the popup's character update.
        Own("hugocharacter_street_outfit,default_cart_Upgrade1");
        // The FrontendCharacterUpdate message and one Host.Step follow the setting change so the
        // new outfit is applied before the scene is inspected.
        User.Instance.SetSettingCloud("Outfit_Outfit", "hugocharacter_street_outfit");
        Scene.Find("UI").SendMessage("FrontendCharacterUpdate");
        Host.Step();

        Assert.NotNull(Scene.Find(kAnchor + "hugocharacter(Clone)/Mesh/hugocharacter_street_outfit/body"));
        Assert.Null(Scene.Find(kAnchor + "hugocharacter(Clone)/Mesh/hugocharacter_miderel_outfit"));
        // The magnet power 1.2, checked to three decimals, matches what the street outfit alone
        // gives in OutfitPowersSumAndSkateboardPowersNeedTwoUpgrades; the owned cart upgrade adds
        // the skateboard trail.
        Assert.Equal(1.2f, OutfitPowerManager.Instance.PickupPower(ePickups.Magnet), 3);
        Assert.NotNull(Scene.Find(kAnchor + "SkateboardTrail1(Clone)"));

        // Going back to basic_cart must remove the old cart clone and its trail and bring back the
        // separate Handle/handle object.
        User.Instance.SetSettingCloud("Outfit_Trolley", "basic_cart");
        Scene.Find("UI").SendMessage("FrontendCharacterUpdate");
        Host.Step();

        Assert.NotNull(Scene.Find(kAnchor + "Trolley/basic_cart(Clone)"));
        Assert.NotNull(Scene.Find(kAnchor + "Trolley/Handle/handle"));
        Assert.Null(Scene.Find(kAnchor + "Trolley/default_cart(Clone)"));
        Assert.Null(Scene.Find(kAnchor + "SkateboardTrail1(Clone)"));
    }

    [Fact]
    public void CartWithoutAHandleIsWornAndLaterReplaced()
    {
        Host.StartToMainMenu();
        ((GameObject)Resources.Load("Trolleys/surf_cart")).transform.Find("handle").name = "grip";
        Trolley lTrolley = Scene.Find(kAnchor + "Trolley").GetComponent<Trolley>();
        // _ChangeTrolley is called directly on the Trolley component, without any setting, and one
        // Host.Step applies it.
        lTrolley._ChangeTrolley("surf_cart");
        Host.Step();
        Assert.NotNull(Scene.Find(kAnchor + "Trolley/surf_cart(Clone)/grip"));

        // Replacing the handle-less cart must still destroy its clone and restore the shared
        // handle under Trolley/Handle.
        lTrolley._ChangeTrolley("basic_cart");
        Host.Step();
        Assert.Null(Scene.Find(kAnchor + "Trolley/surf_cart(Clone)"));
        Assert.NotNull(Scene.Find(kAnchor + "Trolley/Handle/handle"));
    }

    [Fact]
    public void LongRunShiftsTheSceneBackToTheOrigin()
    {
        StartRun();
        HugoController lHugo = HugoController.Instance;
        // 1100 goes past the z of 1000 that WheelsTurnWithTheDirectionMovedAndTheSceneShiftsBack
        // uses to trigger the shift, so the root's local z can stay under 1000 only if a shift
        // happened during the run.
        Autopilot(lHugo, 1100f);

        Assert.True(lHugo.Distance > 1100f);
        Assert.True(lHugo.m_HugoTransformRoot.localPosition.z < 1000f);
        Assert.Contains("Particle relocation count: ", Host.Log);
        // The trail's start speed is expected to track the current velocity plus 2, compared as
        // exact floats.
        Assert.Equal(lHugo.CurrentVelocity + 2f, Scene.Find(kAnchor + "Trolley/Trail").GetComponent<ParticleSystem>().startSpeed);
    }

    [Fact]
    public void FaceFollowsTheFaceBoneWithBlinksAndClampedIndices()
    {
        Host.StartToMainMenu();
        CharacterHandlerHugo lHugo = HugoController.Instance.GetComponentInChildren<CharacterHandlerHugo>();
        // Material index 1 is sampled for the eye texture and index 2 for the mouth in the checks
        // below.
        Material[] lSegments = lHugo.m_SegmentMaterial;

        // The face bone's scale drives the face. With y at 5, the mouth is expected on the last
        // texture, index 2, which the test name treats as a clamp. Over the sampled frames the
        // eyes are expected to show textures 1 and 0, never 2.
        lHugo.m_FaceBoneTransform.localScale = new Vector3(1f, 5f, 0.2f);
        Host.Wait(0.1f);
        List<Texture> lEyes = new List<Texture>();
        // 150 frames are sampled so that at least one change to eye texture 0 is caught alongside
        // the usual texture 1.
        for (int i = 0; i < 150; i++)
        {
            Host.Step();
            lEyes.Add(lSegments[1].mainTexture);
        }
        Assert.Contains(lHugo.m_EyeTexture[1], lEyes);
        Assert.Contains(lHugo.m_EyeTexture[0], lEyes);
        Assert.DoesNotContain(lHugo.m_EyeTexture[2], lEyes);
        Assert.Same(lHugo.m_MouthTexture[2], lSegments[2].mainTexture);

        // A slightly negative y must map to the first mouth texture, the low end of the clamp.
        lHugo.m_FaceBoneTransform.localScale = new Vector3(1f, -0.04f, 0.2f);
        Host.Wait(0.2f);
        Assert.Same(lHugo.m_MouthTexture[0], lSegments[2].mainTexture);

        // A bare CharacterHandler reports index 0; the hugolinacharacter outfit name gives 1, and
        // setting plain hugocharacter gives 0 again.
        CharacterHandler lHandler = new GameObject().AddComponent<CharacterHandler>();
        Assert.Equal(0, lHandler.CharacterIndex);
        lHandler.CharacterName = "hugolinacharacter_ahola_outfit";
        Assert.Equal(1, lHandler.CharacterIndex);
        lHandler.CharacterName = "hugocharacter";
        Assert.Equal(0, lHandler.CharacterIndex);
    }

    [Fact]
    public void OutfitPowersSumAndSkateboardPowersNeedTwoUpgrades()
    {
        Host.StartToMainMenu();
        OutfitPowerManager lPowers = OutfitPowerManager.Instance;
        // An upgrade power keyed on hat_Upgrade1 is added by hand. Once that upgrade is owned, the
        // magnet power rises from 1.2 to 1.5, so the MagnetTimer value 30 adds 0.3 on top of the
        // outfit's own power.
        OutfitPowerManager.OutfitPower lHat = new OutfitPowerManager.OutfitPower("hat_Upgrade1");
        lHat.m_PowerType = eOutfitPower.MagnetTimer;
        lHat.m_Value = 30;
        lPowers.m_OutfitPowers.Add(lHat);
        // Maps slot names to worn item names, the form RegisterOutfit takes.
        Dictionary<string, string> lWorn = new Dictionary<string, string>();
        lWorn.Add("Outfit", "hugocharacter_street_outfit");
        lWorn.Add("Headgear", "hat");

        Own("hugocharacter_street_outfit,hat");
        lPowers.RegisterOutfit(lWorn);
        Assert.Equal(1.2f, lPowers.PickupPower(ePickups.Magnet), 3);
        // A pickup that no worn item boosts stays at the neutral 1.
        Assert.Equal(1f, lPowers.PickupPower(ePickups.Coin));

        Own("hugocharacter_street_outfit,hat_Upgrade1");
        lPowers.RegisterOutfit(lWorn);
        Assert.Equal(1.5f, lPowers.PickupPower(ePickups.Magnet), 3);

        // With only the first cart upgrade owned, RegisterSkateboard returns false but a trail is
        // already given. Owning both upgrades makes it return true and sets the magnet skateboard
        // power to 2.
        Own("default_cart_Upgrade1");
        Assert.False(lPowers.RegisterSkateboard("default_cart"));
        Assert.NotNull(lPowers.SkateboardTrail());
        Own("default_cart_Upgrade1,default_cart_Upgrade2");
        Assert.True(lPowers.RegisterSkateboard("default_cart"));
        Assert.Equal(2, lPowers.SkateboardPowerValue(eSkateboardPower.Magnet));
    }

    [Fact]
    public void WheelsTurnWithTheDirectionMovedAndTheSceneShiftsBack()
    {
        Host.StartToMainMenu();
        Transform lHugo = HugoController.Instance.m_HugoTransformRoot;
        Transform lWheel = Scene.Find(kAnchor + "Trolley/default_cart(Clone)/wheel_front").transform;
        // The wheel is reset to identity and the root moved 1 forward, then 1 back. The rotated
        // forward axis's y times the move must fall below -0.8, so the wheels turn the opposite
        // way for each direction.
        foreach (float lMove in new float[] { 1f, -1f })
        {
            lWheel.localRotation = Quaternion.identity;
            lHugo.position += new Vector3(0f, 0f, lMove);
            Host.Step();
            Assert.True((lWheel.localRotation * Vector3.forward).y * lMove < -0.8f);
        }

        // One spark is emitted before the shift so that the relocation of live particles can be
        // checked afterwards.
        ParticleSystem lSparks = Scene.Find("World/Hugo/TrolleyFloor/WheelSparks/SparksLF").GetComponent<ParticleSystem>();
        lSparks.Emit(1);
        Transform lIntro = Scene.Find("World/IntroRoot").transform;
        Vector3 lIntroAt = lIntro.position;
        // With the root at (2, 0, 1000), one step must return it to zero and move the intro root
        // by the same offset; an intro root at (0, 0, 50), for example, ends at (-2, 0, -950).
        lHugo.localPosition = new Vector3(2f, 0f, 1000f);
        Host.Step();

        Assert.Equal(Vector3.zero, lHugo.localPosition);
        Assert.Equal(lIntroAt - new Vector3(2f, 0f, 1000f), lIntro.position);
        ParticleSystem.Particle[] lParticles = new ParticleSystem.Particle[1];
        lSparks.GetParticles(lParticles);
        // The spark, shifted back by the same 1000 along z, is expected below -999.
        Assert.True(lParticles[0].position.z < -999f);
    }

    [Fact]
    public void ShaderGlobalsFollowTheCameraAndThePerformanceLevel()
    {
        Host.StartToMainMenu();
        // The high-quality shader keyword is expected to be on at startup.
        Assert.True(Shader.IsKeywordEnabled("V_CW_HIGH_QUALITY"));
        foreach (float lHeight in new float[] { 0f, 12.5f, 40f })
        {
            Transform lCamera = CameraController.Instance.mainCamera.transform;
            lCamera.position = new Vector3(0f, lHeight, 0f);
            HugoCurvedWorldController.@get.LateUpdate();
            // The expected fog scale is 0.5 up to camera height 5, 1 from height 20, and linear in
            // between: 12.5 gives (12.5 - 5) / 15 = 0.5, so 0.75. LateUpdate is called directly,
            // so no frame step is needed.
            Assert.Equal(Mathf.Lerp(0.5f, 1f, Mathf.Clamp01((lHeight - 5f) / 15f)), Shader.GetGlobalFloat("CW_GLOBAL_FOGGRADIENT_SCALE"), 4);
        }
    }

    static void StartRun()
    {
        Host.StartToMainMenu();
        // The start button is pressed by message, and the 3 s wait must be enough for the game to
        // reach Endless.
        Scene.Find("UI/MainMenu").SendMessage("OnStartPressed");
        Host.Wait(3f);
        Assert.Equal(GameController.State.Endless, GameController.Instance.state);
    }

    static void Press(KeyCode lKey, float lWait)
    {
        Engine.PressKey(lKey);
        Host.Wait(lWait);
    }

    static void Own(string lItems)
    {
        // Replaces the whole comma-separated list, so each call must name everything owned rather
        // than add an item.
        User.Instance.SetSetting("OwnedItems", lItems);
    }

    /// <summary>
    /// Plays like a careful player: jumps Low obstacles, ducks High ones and steers around Blocks.
    /// </summary>
    static void Autopilot(HugoController lHugo, float lDistance)
    {
        // Only lanes 0 and 1 are used. lLane follows the keys pressed rather than reading the
        // character, and each block flips it to the other lane.
        int lLane = 0;
        // The 6000-frame cap ends the loop even if the distance is never reached, and the caller's
        // distance assertion then fails.
        for (int f = 0; f < 6000 && lHugo.Distance < lDistance; f++)
        {
            Assert.Equal(GameController.State.Endless, GameController.Instance.state);
            float lFront = lHugo.GetHugoCollisionFront().z;
            // Look-ahead grows with speed: at velocity 10, items from 0 to 4 units ahead of the
            // collision front are acted on.
            float lReach = lHugo.CurrentVelocity * 0.3f + 1f;
            foreach (EndlessTrackNode lNode in GameController.Instance.endlessTrackController.GetComponentsInChildren<EndlessTrackNode>())
            {
                foreach (EndlessTrackNode.LaneItem lItem in lNode.laneItems)
                {
                    float lAhead = lItem.transform.position.z - lFront;
                    // Each obstacle is reacted to only while it is active, not yet passed and
                    // within reach in the current lane.
                    if (lItem.passed || lItem.lane != lLane || lAhead < 0f || lAhead > lReach || !lItem.transform.gameObject.activeSelf)
                        continue;
                    // Jumping only on the ground and ducking only when not already ducking stops
                    // the same key from being sent every frame while an item stays in reach.
                    if (lItem.kind == EndlessTrackNode.kLow && lHugo.OnGround)
                        Engine.PressKey(KeyCode.UpArrow);
                    else if (lItem.kind == EndlessTrackNode.kHigh && !lHugo.IsDucking)
                        Engine.PressKey(KeyCode.DownArrow);
                    else if (lItem.kind == EndlessTrackNode.kBlock)
                    {
                        int lNew = lLane == 0 ? 1 : 0;
                        Engine.PressKey(lNew > lLane ? KeyCode.RightArrow : KeyCode.LeftArrow);
                        lLane = lNew;
                    }
                }
            }
            Host.Step();
        }
    }
}
