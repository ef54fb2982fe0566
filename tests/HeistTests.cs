using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GTA;
using GTA.Math;
using Name;
using ScriptHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class HeistTests
{
    // A game folder holding the given settings (null: no ini at all), the world new, the script created in it as the host does.
    private static Main Start(string ini)
    {
        // A random folder per test means scripts/Vangelico.ini under the current directory holds
        // only this test's settings, or does not exist at all.
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(Path.Combine(folder, "scripts"));
        // Semicolons become line breaks, so "CopTimerSeconds=10;WantedLevel=3" gives two keys
        // under [settings].
        if (ini != null) File.WriteAllText(Path.Combine(folder, "scripts", "Vangelico.ini"), "[settings]\n" + ini.Replace(";", "\n"));
        Directory.SetCurrentDirectory(folder);
        StandIn.Scripts.Clear();
        StandIn.Natives.Clear();
        StandIn.Events.Clear();
        World.Entities.Clear();
        World.Blips.Clear();
        World.RenderingCamera = null;
        // A new Player starts with no money, wanted level 0 and a fresh Franklin character.
        Game.Player = new Player();
        return new Main();
    }

    private static void Run(string command, Vector3 point)
    {
        // Invariant formatting keeps a dot as the decimal mark, e.g. -617.937, whatever the
        // machine's culture.
        Host.Run(FormattableString.Invariant($"{command} {point.X} {point.Y} {point.Z}"));
    }

    // Walks in, shoots out the cameras but the ones to leave standing, then fires in the store.
    private static void Robbery(int camerasLeft = 0)
    {
        Host.Run("at -622 -232 37");
        // ToList copies the matching cameras first, because shooting them can remove entities from
        // World.Entities while the loop runs; Skip leaves the first camerasLeft cameras in list
        // order standing.
        foreach (Entity camera in World.Entities.Where(entity => entity.Model.Name == "prop_cctv_cam_05a").Skip(camerasLeft).ToList()) Run("shoot", camera.Position);
        Host.Run("shoot -620 -236 37");
    }

    private static void PressContextAt(string position)
    {
        Host.Run("at " + position);
        Host.Run("press Context");
    }

    private static int Count(string model)
    {
        return World.Entities.Count(entity => entity.Model.Name == model);
    }

    [Fact]
    public void StartUpOpensTheStoreAndPutsItsBlip()
    {
        // With no ini the script runs on its defaults, and these asserts check only what
        // construction does before any command.
        Start(null);
        Blip blip = Assert.Single(World.Blips);
        Assert.Equal("Vangelico Fine Jewellery", blip.Name);
        Assert.True(blip.IsShortRange);
        Assert.Contains("REMOVE_IPL(jewel2fake)", StandIn.Natives);
        Assert.Contains("REQUEST_IPL(post_hiest_unload)", StandIn.Natives);
    }

    [Theory]
    [InlineData(null, 4, 20)]
    [InlineData("ShootCameras=false;ShowCabinetMarkers=false", 0, 0)]
    public void TheStoreIsSetOnceOnApproach(string ini, int cameras, int markers)
    {
        Start(ini);
        // Far from the store nothing is spawned; near it the store is set, and the wait afterwards
        // checks that staying near does not spawn it a second time.
        Host.Run("at 0 0 0");
        Assert.Empty(World.Entities);
        Host.Run("at -622 -230 37");
        Assert.Equal(4, World.Entities.OfType<Ped>().Count());
        Assert.Equal(cameras, Count("prop_cctv_cam_05a"));
        Assert.Equal(1, Count("h4_prop_h4_glass_disp_01b"));
        Assert.Equal(1, Count("prop_jewel_02a"));
        Assert.Equal(markers, StandIn.Natives.Count(native => native.StartsWith("DRAW_MARKER")));
        int entities = World.Entities.Count;
        Host.Run("wait 500");
        Assert.Equal(entities, World.Entities.Count);
    }

    [Fact]
    public void AShotInTheStoreWithTheCamerasShotOutStartsTheCountdown()
    {
        Start("CopTimerSeconds=10;WantedLevel=3");
        // A shot away from the store with its cameras still up must start neither the countdown
        // nor any sound.
        Host.Run("at -640 -250 37");
        Host.Run("shoot -645 -255 37");
        Assert.Empty(StandIn.Screen);
        Assert.DoesNotContain(StandIn.Natives, native => native.StartsWith("PLAY_SOUND_FROM_COORD"));
        Robbery();
        Assert.Equal(0, Count("prop_cctv_cam_05a"));
        // The countdown is drawn through ADD_TEXT_COMPONENT_SUBSTRING_TIME, so 10 seconds, 10000
        // ms, shows as 0:10.
        Assert.Contains("text: 0:10", StandIn.Screen);
        Assert.Equal(3, StandIn.Natives.Count(native => native.StartsWith("TASK_COWER")));
        Assert.Contains(StandIn.Natives, native => native.StartsWith("PLAY_SOUND_FROM_COORD"));
        Assert.Equal(21, World.Blips.Count);
        Host.Run("wait 9900");
        Assert.Contains("text: 0:01", StandIn.Screen);
        // The wanted level from the ini is applied only after the countdown runs out, and the
        // timer text is gone a frame later.
        Assert.Equal(0, Game.Player.WantedLevel);
        Host.Run("wait 100");
        Assert.Equal(3, Game.Player.WantedLevel);
        Host.Run("wait 100");
        Assert.Empty(StandIn.Screen);
    }

    [Fact]
    public void ACameraLeftStandingCallsThePoliceAtOnce()
    {
        Start("WantedLevel=3");
        // Leaving one camera up makes the wanted level apply straight away, with no countdown on
        // screen.
        Robbery(1);
        Assert.Equal(1, Count("prop_cctv_cam_05a"));
        Assert.Equal(3, Game.Player.WantedLevel);
        Assert.Empty(StandIn.Screen);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void SmashingACabinetAddsItsValueOnce(bool customCamera)
    {
        // The bool becomes "True" or "False", which Convert.ChangeType parses back to a bool; the
        // rifle name's case is mixed on purpose.
        Start("JewelryValuePerCabinet=1000;AnimationRifle=assaultRIFLE;CustomCameraEnabled=" + customCamera);
        // Before the robbery, pressing Context at a cabinet gives no prompt and no take.
        PressContextAt("-617.937 -230.731 37.0856");
        Assert.Empty(StandIn.Screen);
        Robbery();
        Host.Run("at -617.937 -230.731 37.0856");
        Assert.Contains("help: Press ~INPUT_CONTEXT~ to smash the cabinet", StandIn.Screen);
        Host.Run("press Context");
        Assert.Contains("text: $1000", StandIn.Screen);
        // The weapon is checked through the recorded native text, whose arguments end in the hash
        // as a uint and a bool printed as "True".
        Assert.Contains(StandIn.Natives, native => native.StartsWith("SET_CURRENT_PED_WEAPON") && native.EndsWith(", " + (uint)GTA.Native.WeaponHash.AssaultRifle + ", True)"));
        // With the custom camera, two camera events are expected: the switch to the scripted
        // camera and the switch back to gameplay.
        Assert.Equal(customCamera ? 2 : 0, StandIn.Events.Count(happened => happened.StartsWith("camera")));
        PressContextAt("-618.679 -229.704 37.0946");
        // The second cabinet raises the take to $2000, but pressing at the first one again adds
        // nothing and shows no prompt; each smashed cabinet also takes one blip away, 21 down to
        // 19.
        PressContextAt("-617.937 -230.731 37.0856");
        Assert.Contains("text: $2000", StandIn.Screen);
        Assert.DoesNotContain("help: Press ~INPUT_CONTEXT~ to smash the cabinet", StandIn.Screen);
        Assert.Equal(19, World.Blips.Count);
    }

    [Theory]
    [InlineData(5000, 5000)]
    [InlineData(1000, 2000)]
    public void CuttingTheDisplayTakesItsPieceOnce(int min, int max)
    {
        // Equal min and max pin the take, e.g. 5000 to 5000 must show exactly $5000.
        Start("DisplayMinValue=" + min + ";DisplayMaxValue=" + max);
        PressContextAt("-622.3 -230.4 37.1");
        Assert.Empty(StandIn.Screen);
        Robbery();
        Host.Run("at -622.3 -230.4 37.1");
        Assert.Contains("help: Press ~INPUT_CONTEXT~ to cut the glass", StandIn.Screen);
        Host.Run("press Context");
        Host.Run("wait 2500");
        // The white timer bar background is expected 2500 ms into the cut.
        Assert.Contains("sprite: timerbars/all_white_bg at 0.920, 0.200 size 0.040 x 0.020 colour 255 255 255", StandIn.Screen);
        Host.Run("wait 2500");
        string take = StandIn.Screen.Single(line => line.StartsWith("text: $"));
        // Substring(7) skips "text: $", so "text: $1500" gives 1500.
        Assert.InRange(int.Parse(take.Substring(7)), min, max);
        Assert.Contains(StandIn.Natives, native => native.StartsWith("CLEAR_PED_TASKS("));
        Assert.Equal(0, Count("h4_prop_h4_art_pant_01a") + Count("h4_prop_h4_diamond_01a") + Count("h4_prop_h4_necklace_01a"));
        // Pressing again at the cut display brings no prompt, and the take shown stays the same.
        Host.Run("press Context");
        Assert.DoesNotContain("help: Press ~INPUT_CONTEXT~ to cut the glass", StandIn.Screen);
        Assert.Contains(take, StandIn.Screen);
    }

    private static void Type(string digits)
    {
        foreach (char digit in digits) Host.Run("key NumPad" + digit);
    }

    [Fact]
    public void TheCodeTypedOnTheKeypadOpensTheOfficeForTheManagersJewels()
    {
        Start("ManagerJewelsValueMin=7000;ManagerJewelsValueMax=7000");
        Robbery();
        PressContextAt("-631.2 -228.6 37.1");
        // Before the hack, pressing Context in the office leaves the manager's jewels in place.
        Assert.Equal(1, Count("prop_jewel_02a"));
        Host.Run("at -629.4 -230 37.1");
        Assert.Contains("help: Press ~INPUT_CONTEXT~ to hack the door", StandIn.Screen);
        Host.Run("press Context");
        // The code is the single four-digit text line on screen, with "text: " cut off.
        string code = StandIn.Screen.First(line => Regex.IsMatch(line, @"^text: \d{4}$")).Substring(6);
        // The last digit is swapped for one that cannot match: 1 when it is 0, else 0.
        Type(code.Substring(0, 3) + (code[3] == '0' ? '1' : '0'));
        Assert.Contains("notification: Hack failed", StandIn.Events);
        Host.Run("wait 100");
        Assert.DoesNotContain(StandIn.Screen, line => line.StartsWith("sprite"));
        Host.Run("press Context");
        code = StandIn.Screen.First(line => Regex.IsMatch(line, @"^text: \d{4}$")).Substring(6);
        // After two correct digits a third digit, 5, is typed and the green sprite is expected;
        // Back then erases that digit, leaving only the first two digits on screen.
        Type(code.Substring(0, 2) + "5");
        Assert.Contains("sprite: commonmenu/gradient_nav at 0.560, 0.510 size 0.050 x 0.050 colour 0 255 0", StandIn.Screen);
        Host.Run("key Back");
        Assert.Contains("text: " + code.Substring(0, 2), StandIn.Screen);
        Type(code.Substring(2));
        Assert.Contains("notification: Door unlocked", StandIn.Events);
        PressContextAt("-631.2 -228.6 37.1");
        Assert.Equal(0, Count("prop_jewel_02a"));
        Assert.Contains("text: $7000", StandIn.Screen);
    }

    [Fact]
    public void TheTakeSellsAtTheDeliveryPointOnceTheCopsAreLost()
    {
        Start("JewelryValuePerCabinet=1000;WantedLevel=3");
        Robbery(1);
        PressContextAt("-617.937 -230.731 37.0856");
        Host.Run("at -700 -300 37");
        // The delivery point is taken to be the one blip that shows a route.
        Run("at", World.Blips.Single(blip => blip.ShowRoute).Position);
        Assert.Contains("help: Lose the cops before you meet the buyers", StandIn.Screen);
        Assert.Equal(0, Game.Player.Money);
        // Payment waits until the wanted level is 0; after the sale, all entities and every blip
        // but the store's are gone, and another frame does not pay twice.
        Host.Run("wanted 0");
        Assert.Equal(1000, Game.Player.Money);
        Assert.Contains("notification: The jewels sold for $1000", StandIn.Events);
        Assert.Empty(World.Entities);
        Assert.Single(World.Blips);
        Host.Run("wait 100");
        Assert.Equal(1000, Game.Player.Money);
    }

    [Fact]
    public void DyingLosesTheTakeAndTheStoreIsSetAgain()
    {
        Start("JewelryValuePerCabinet=1000");
        Robbery();
        PressContextAt("-617.937 -230.731 37.0856");
        // Dying drops the take and stops the alarm sound; near the store again the four peds are
        // back and the money stays 0.
        Host.Run("die");
        Assert.Contains("notification: Heist failed", StandIn.Events);
        Assert.Contains(StandIn.Natives, native => native.StartsWith("STOP_SOUND("));
        Host.Run("at -622 -232 37");
        Assert.Empty(StandIn.Screen);
        Assert.Equal(4, World.Entities.OfType<Ped>().Count());
        Assert.Single(World.Blips);
        Assert.Equal(0, Game.Player.Money);
        Robbery();
        // No CopTimerSeconds is set here, and the countdown shows 2:00, so 120000 ms is the
        // default.
        Assert.Contains("text: 2:00", StandIn.Screen);
    }
}
