/*
 * Runs a jewel robbery as a chain of stages driven by onTick, which is called every game frame.
 * When the player comes within 100 m, it spawns the staff, security cameras and display props;
 * firing a weapon nearby starts the robbery. Smash, glass-cut, door-hack and back-room actions
 * then each add to the running take. Progress lives in shared fields and in per-cabinet lists that
 * the constructor fills in matching order. Carrying loot 30 m away marks a random delivery point,
 * and reaching it with no wanted level pays out; resetHeist then clears everything so the next
 * tick can respawn the store.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using GTA;
using GTA.Math;
using GTA.Native;

namespace Name
{
    public partial class Main : Script
    {
        /// <summary>
        /// Loaded once in the constructor; the third argument to each GetValue is the fallback used
        /// when that key is absent.
        /// </summary>
        private ScriptSettings IniSettings;
        /// <summary>
        /// Backing field for MainCamera; a new camera is created for each smash and for the sale
        /// scene and destroyed after each, so it only refers to a live camera during those waits.
        /// </summary>
        private Camera _mainCamera;
        private int sceneindex = -1;
        /// <summary>
        /// The four-digit target shown on the keypad; the hack ends on the tick the typed input
        /// reaches four characters.
        /// </summary>
        private int NumHackNumber;
        /// <summary>
        /// Digits typed so far; it is reset to empty each time the hack is opened.
        /// </summary>
        private string NumHackInput;
        private bool triggerbreak = false;
        private bool CustomCamera = true;
        private bool NumberHackActive = false;
        private int NumHackIndex = -1;
        private int NumHackLoop1;
        private int NumHackLoop2;
        /// <summary>
        /// Keypad highlight flags, one per button in the order drawn (digits 0 to 9, then back);
        /// onTick draws a set flag in green and clears them all every frame, so a highlight lasts
        /// one frame unless it is set again.
        /// </summary>
        private bool ButtonBool = false;
        private bool ButtonBool1 = false;
        private bool ButtonBool2 = false;
        private bool ButtonBool3 = false;
        private bool ButtonBool4 = false;
        private bool ButtonBool5 = false;
        private bool ButtonBool6 = false;
        private bool ButtonBool7 = false;
        private bool ButtonBool8 = false;
        private bool ButtonBool9 = false;
        private bool ButtonBoolBack = false;
        private Vector3 StandPos;
        private Vector3 CabPos;
        private float StandRot;
        private GTA.Model currenmod;
        private int D0;
        private int D1;
        private int D2;
        private int D3;
        private int D4;
        private int D5;
        private int D6;
        private int D7;
        private int D8;
        private int D9;
        private int D10;
        private int D11;
        private int T0;
        private int T1;
        private int T2;
        private int T3;
        private int T4;
        private int T5;
        private int T6;
        private int T7;
        private int T8;
        private int T9;
        private int T10;
        private int T11;
        private Ped cutscenePed2;
        private Ped cutscenePed3;
        private Ped cutscenePed4;
        private int cab = -1;
        private Vector3 cabrot;
        private Vector3 cabrot2;
        private int scene;
        private int Smash_Sound;
        private Prop jewelcab;
        private Vector3 cabpos;
        private Prop jewelfrontglass;
        private Prop jeweltopglass;
        private bool smashingsceneactive = false;
        private int campos = 0;
        private Ped Guard1;
        private bool AlarmTrigger = false;
        /// <summary>
        /// Anchor point for the store: spawning happens within 100 m of it, the markers and the
        /// robbery trigger within 12 m, and the delivery route only starts beyond 30 m; the glass
        /// case is created here too.
        /// </summary>
        private Vector3 alarmpos = new Vector3(-622.2738f, -230.39992f, 37.0771f);
        private Prop grabProp;
        private int Alarm_Sound;
        private float shattertrigger;
        private int choiceanimation;
        private Prop thingo;
        private int newscene;
        private int Scale;
        private int timeamount;
        private int time;
        private string animationrifle;
        private bool deletegrab = false;
        private bool robberyactive = false;
        private int jewelindex = -1;
        private bool creategrabprop = false;
        private int Passed_Index = -1;
        private Prop Cam1;
        private Prop Cam2;
        private Prop Cam3;
        private Prop Cam4;
        private bool timerout = false;
        private Ped counterLady;
        private bool HackDoor;
        private Prop BackLoot;
        private Ped Hostage1;
        private Ped Hostage2;
        private int cabinetvalue;
        private int take;
        private GTA.Native.WeaponHash guns;
        private Vector3 RandomDelivery;
        private Vector3 RandomCutscene;
        private Blip DeliveryBlip;
        private Prop GlassCase;
        private Prop GlassCase2;
        private Prop GlassCircle;
        private Prop GlassCutter;
        private Prop GlassCutter2;
        private Prop GlassBag;
        private Prop CaseLoot;
        private Prop CaseLootHolder;
        /// <summary>
        /// Height above the glass case at which the display loot and the cut-glass circle are
        /// placed, one metre up.
        /// </summary>
        private Vector3 lootoffset;
        private bool SpawnedCutProps;
        private int SyncCutting;
        private int cuttingsound;
        private int overheatsound;
        private int sceneframe;
        private int plasmaeffects;
        private int heateffects;
        private bool SpawnExtra = true;
        /// <summary>
        /// playerstanding, cabinetposition, standingrotation and smashed are parallel lists with
        /// one entry per cabinet, 20 in all; jewelblips is filled in the same order when the
        /// robbery starts, so one index always refers to one cabinet.
        /// </summary>
        private List<Vector3> playerstanding = new List<Vector3>();
        private List<Vector3> cabinetposition = new List<Vector3>();
        private List<float> standingrotation = new List<float>();
        private List<bool> smashed = new List<bool>();
        private List<Blip> jewelblips = new List<Blip>();
        /// <summary>
        /// Four camera positions, used in order for Cam1 to Cam4.
        /// </summary>
        private List<Vector3> CameraPositions = new List<Vector3>();
        /// <summary>
        /// Game time in ms when the robbery started; the countdown is measured from it.
        /// </summary>
        private int coptimer = Game.GameTime;
        private bool begintimer = false;
        /// <summary>
        /// Seconds left before the wanted level is applied; set to timeamount in the constructor
        /// and again in resetHeist.
        /// </summary>
        private int timeleft = 120;
        private bool hacksuccessful = true;
        private bool HackFailed = false;
        private bool spawnedhostage1 = false;
        private bool spawnedhostage2 = false;
        private bool shootcameras = true;
        private bool spawnedcab = false;
        private bool spawnedglass = false;
        private bool counterladycower = false;
        private bool hostage1cower = false;
        private bool hostage2cower = false;
        private int wantedlevel = 4;
        private int notitimer = 0;
        private bool addblips = false;
        private bool run = false;
        private int step = -1;
        private bool ShowCabinetMarkers = true;
        /// <summary>
        /// Parallel lists: a delivery point and the spot where its buyers appear share an index, so
        /// one random index picks a matching pair.
        /// </summary>
        private List<Vector3> DeliveryPositions = new List<Vector3>();
        private List<Vector3> CutscenePositions = new List<Vector3>();
        private string CaseModelID = "h4_prop_h4_glass_disp_01b";
        private string CaseModelID2 = "h4_prop_h4_glass_disp_01a";
        private string CircleModelID = "h4_prop_h4_glass_cut_01a";
        private string CutterModelID = "h4_prop_h4_cutter_01a";
        private string BagModelID = "hei_p_m_bag_var22_arm_s";
        private string LootModelIDPanther = "h4_prop_h4_art_pant_01a";
        private string LootModelIDDia = "h4_prop_h4_diamond_01a";
        private string LootModelIDDiaDisp = "h4_prop_h4_diamond_disp_01a";
        private string LootModelIDNeck = "h4_prop_h4_necklace_01a";
        private string LootModelIDNeckDisp = "h4_prop_h4_neck_disp_01a";
        private bool CutterActive = false;
        private int CutterScene = -1;
        private int CutterTemp = 0;
        private int CutterLoop = 0;
        private int CutterProgress = 0;
        private bool grabbedglass = false;
        /// <summary>
        /// Value ranges for the display piece and the manager's jewels; both bounds are inclusive
        /// because onTick passes Max + 1 as the exclusive upper bound of Random.Next, which throws
        /// if Min is greater than that.
        /// </summary>
        private int displaypieceMin = 300000;
        private int displaypieceMax = 1000000;
        private int ManagerJewelsValueMin = 300000;
        private int ManagerJewelsValueMax = 1000000;
        /// <summary>
        /// One shared generator for the loot choice, the loot values, the keypad code and the
        /// delivery choice.
        /// </summary>
        private System.Random random = new System.Random();

        private Camera MainCamera
        {
            get
            {
                return _mainCamera;
            }
        }

        /// <summary>
        /// Fills the fixed positions, reads the settings, adjusts the loaded map data and registers
        /// the frame and key handlers; no heist objects are spawned here.
        /// </summary>
        public Main()
        {
            CameraPositions.Add(new Vector3(-627.4711f, -239.9839f, 40.6687f));
            CameraPositions.Add(new Vector3(-622.4623f, -236.3448f, 40.6687f));
            CameraPositions.Add(new Vector3(-627.5593f, -229.4437f, 40.669f));
            CameraPositions.Add(new Vector3(-620.2799f, -224.155f, 40.669f));
            // Each cabinet adds one entry to each of the four parallel lists; adding a cabinet
            // needs all four entries, or the index-based loops in onTick read mismatched or
            // missing data.
            playerstanding.Add(new Vector3(-617.937f, -230.731f, 37.0856f));
            cabinetposition.Add(new Vector3(-617.249f, -230.156f, 37.8201f));
            standingrotation.Add(-54f);
            smashed.Add(false);
            playerstanding.Add(new Vector3(-618.679f, -229.704f, 37.0946f));
            cabinetposition.Add(new Vector3(-618.019f, -229.115f, 37.8302f));
            standingrotation.Add(-54f);
            smashed.Add(false);
            playerstanding.Add(new Vector3(-620.055f, -227.817f, 37.0856f));
            cabinetposition.Add(new Vector3(-619.384f, -227.259f, 37.8342f));
            standingrotation.Add(-54f);
            smashed.Add(false);
            playerstanding.Add(new Vector3(-620.797f, -226.79f, 37.0946f));
            cabinetposition.Add(new Vector3(-620.163f, -226.212f, 37.8266f));
            standingrotation.Add(-54f);
            smashed.Add(false);
            playerstanding.Add(new Vector3(-619.39f, -233.32f, 37.0946f));
            cabinetposition.Add(new Vector3(-618.937f, -234.16f, 37.8425f));
            standingrotation.Add(-144f);
            smashed.Add(false);
            playerstanding.Add(new Vector3(-620.44f, -234.084f, 37.0946f));
            cabinetposition.Add(new Vector3(-619.978f, -234.93f, 37.8537f));
            standingrotation.Add(-144f);
            smashed.Add(false);
            playerstanding.Add(new Vector3(-620.184f, -233.729f, 37.0946f));
            cabinetposition.Add(new Vector3(-620.6465f, -232.9308f, 37.8407f));
            standingrotation.Add(36.398f);
            smashed.Add(false);
            playerstanding.Add(new Vector3(-619.408f, -230.1969f, 37.0946f));
            cabinetposition.Add(new Vector3(-620.3262f, -230.829f, 37.8578f));
            standingrotation.Add(126.352f);
            smashed.Add(false);
            playerstanding.Add(new Vector3(-623.3596f, -233.2296f, 37.0946f));
            cabinetposition.Add(new Vector3(-622.7541f, -232.614f, 37.8638f));
            standingrotation.Add(-52.984f);
            smashed.Add(false);
            playerstanding.Add(new Vector3(-620.864f, -228.481f, 37.0946f));
            cabinetposition.Add(new Vector3(-621.7181f, -228.9636f, 37.8425f));
            standingrotation.Add(126.925f);
            smashed.Add(false);
            playerstanding.Add(new Vector3(-624.939f, -231.247f, 37.0946f));
            cabinetposition.Add(new Vector3(-624.1267f, -230.7476f, 37.8618f));
            standingrotation.Add(-54.13f);
            smashed.Add(false);
            playerstanding.Add(new Vector3(-624.293f, -227.831f, 37.0946f));
            cabinetposition.Add(new Vector3(-623.8118f, -228.6336f, 37.8522f));
            standingrotation.Add(-143.511f);
            smashed.Add(false);
            playerstanding.Add(new Vector3(-623.688f, -227.437f, 37.0946f));
            cabinetposition.Add(new Vector3(-624.467f, -226.653f, 37.861f));
            standingrotation.Add(36f);
            smashed.Add(false);
            playerstanding.Add(new Vector3(-624.738f, -228.2f, 37.0946f));
            cabinetposition.Add(new Vector3(-625.517f, -227.421f, 37.86f));
            standingrotation.Add(36f);
            smashed.Add(false);
            playerstanding.Add(new Vector3(-625.867f, -237.458f, 37.0946f));
            cabinetposition.Add(new Vector3(-625.376f, -238.358f, 37.8687f));
            standingrotation.Add(-144f);
            smashed.Add(false);
            playerstanding.Add(new Vector3(-626.894f, -238.2f, 37.0856f));
            cabinetposition.Add(new Vector3(-626.399f, -239.132f, 37.8616f));
            standingrotation.Add(-144f);
            smashed.Add(false);
            playerstanding.Add(new Vector3(-625.57f, -234.962f, 37.0946f));
            cabinetposition.Add(new Vector3(-626.298f, -234.193f, 37.8492f));
            standingrotation.Add(36f);
            smashed.Add(false);
            playerstanding.Add(new Vector3(-626.62f, -235.725f, 37.0946f));
            cabinetposition.Add(new Vector3(-627.35f, -234.947f, 37.8531f));
            standingrotation.Add(36f);
            smashed.Add(false);
            playerstanding.Add(new Vector3(-627.136f, -232.775f, 37.0946f));
            cabinetposition.Add(new Vector3(-626.716f, -233.685f, 37.8583f));
            standingrotation.Add(-144f);
            smashed.Add(false);
            playerstanding.Add(new Vector3(-628.187f, -233.538f, 37.0946f));
            cabinetposition.Add(new Vector3(-627.735f, -234.439f, 37.875f));
            standingrotation.Add(-144f);
            smashed.Add(false);
            // Permanent short-range map icon for the store; it is not kept in a field, so
            // resetHeist never removes it.
            Blip blip = World.CreateBlip(new Vector3(-633.5f, -239f, 38f));
            blip.Sprite = (BlipSprite)617;
            blip.Color = (BlipColor)27;
            blip.IsShortRange = true;
            blip.Name = "Vangelico Fine Jewellery";
            // Six delivery points; CutscenePositions below must keep the same count and order.
            DeliveryPositions.Add(new Vector3(-167.6761f, -2658.951f, 4.995553f));
            DeliveryPositions.Add(new Vector3(-760.8774f, -2588.771f, 12.86672f));
            DeliveryPositions.Add(new Vector3(879.5089f, -2173.52f, 29.51935f));
            DeliveryPositions.Add(new Vector3(964.2203f, -1557.422f, 29.78612f));
            DeliveryPositions.Add(new Vector3(1378.518f, -2076.325f, 50.99397f));
            DeliveryPositions.Add(new Vector3(-1085.892f, -2231.736f, 12.23244f));
            CutscenePositions.Add(new Vector3(-158.4883f, -2672.201f, 5.043783f));
            CutscenePositions.Add(new Vector3(-761.7558f, -2602.151f, 12.82468f));
            CutscenePositions.Add(new Vector3(877.6802f, -2188.969f, 29.51455f));
            CutscenePositions.Add(new Vector3(970.3627f, -1581.354f, 29.62289f));
            CutscenePositions.Add(new Vector3(1398.648f, -2059.737f, 50.99855f));
            CutscenePositions.Add(new Vector3(-1129.162f, -2206.994f, 12.19541f));
            IniSettings = GTA.ScriptSettings.Load("scripts//Vangelico.ini");
            // Defaults apply when a key is missing: a 120 s timer, 245000 per cabinet and wanted
            // level 4.
            timeamount = IniSettings.GetValue("settings", "CopTimerSeconds", 120);
            cabinetvalue = IniSettings.GetValue("settings", "JewelryValuePerCabinet", 245000);
            wantedlevel = IniSettings.GetValue("settings", "WantedLevel", 4);
            shootcameras = IniSettings.GetValue("settings", "ShootCameras", true);
            CustomCamera = IniSettings.GetValue("settings", "CustomCameraEnabled", true);
            // Must name a WeaponHash member, matched case-insensitively at smash time; a name
            // Enum.Parse cannot match throws when a cabinet is smashed.
            animationrifle = IniSettings.GetValue("settings", "AnimationRifle", "carbinerifle");
            ShowCabinetMarkers = IniSettings.GetValue("settings", "ShowCabinetMarkers", true);
            displaypieceMin = IniSettings.GetValue("settings", "DisplayMinValue", 300000);
            displaypieceMax = IniSettings.GetValue("settings", "DisplayMaxValue", 1000000);
            ManagerJewelsValueMin = IniSettings.GetValue("settings", "ManagerJewelsValueMin", 300000);
            ManagerJewelsValueMax = IniSettings.GetValue("settings", "ManagerJewelsValueMax", 1000000);
            // The countdown starts from the configured length rather than the field initializer's
            // 120.
            timeleft = timeamount;
            // Changes which map data sets are loaded before any store objects are created.
            Function.Call(Hash.REMOVE_IPL, new InputArgument[] { "jewel2fake" });
            Function.Call(Hash.REMOVE_IPL, new InputArgument[] { "bh1_16_refurb" });
            Function.Call(Hash.REQUEST_IPL, new InputArgument[] { "post_hiest_unload" });
            // onTick runs every frame and drives the whole heist; onKeyDown receives keyboard
            // input separately.
            Tick += onTick;
            KeyDown += onKeyDown;
        }

        /// <summary>
        /// Runs once per frame, checking its blocks in order; each block is guarded by flags so
        /// only the stage the player has reached acts. The Script.Wait calls inside pause this
        /// script, so the rest of that tick's work waits until they return.
        /// </summary>
        private void onTick(object sender, System.EventArgs e)
        {
            Ped player = Game.Player.Character;
            // spawnedcab makes this run once per heist; resetHeist clears it, so a player still
            // within 100 m after a reset gets a fresh set on the next tick.
            if (!spawnedcab && player.Position.DistanceTo(alarmpos) < 100f)
            {
                counterLady = World.CreatePed(RequestModel(PedHash.ShopHighSFM), new Vector3(-623.1f, -229.2f, 37.06f));
                counterLady.Heading = 300f;
                Hostage1 = World.CreatePed(RequestModel(PedHash.Bevhills01AFY), new Vector3(-626.1f, -236.4f, 37.06f));
                Hostage2 = World.CreatePed(RequestModel(PedHash.Bevhills01AMY), new Vector3(-618.4f, -235.2f, 37.06f));
                Guard1 = World.CreatePed(RequestModel(PedHash.Security01SMM), new Vector3(-628.8f, -237.0f, 37.06f));
                spawnedhostage1 = true;
                spawnedhostage2 = true;
                // Cameras exist only when ShootCameras is on; with it off, Cam1 to Cam4 stay null,
                // cameraseen stays false, and the robbery starts the timer instead of an immediate
                // wanted level.
                if (shootcameras)
                {
                    Cam1 = World.CreateProp(RequestModel("prop_cctv_cam_05a"), CameraPositions[0], false, false);
                    Cam2 = World.CreateProp(RequestModel("prop_cctv_cam_05a"), CameraPositions[1], false, false);
                    Cam3 = World.CreateProp(RequestModel("prop_cctv_cam_05a"), CameraPositions[2], false, false);
                    Cam4 = World.CreateProp(RequestModel("prop_cctv_cam_05a"), CameraPositions[3], false, false);
                }
                lootoffset = new Vector3(0f, 0f, 1f);
                GlassCase = World.CreateProp(RequestModel(CaseModelID), alarmpos, false, false);
                CaseLootHolder = null;
                // Next(3) returns 0, 1 or 2, choosing one display piece; only pieces 1 and 2 have
                // a holder prop, so CaseLootHolder stays null for piece 0, and later code checks
                // for null before deleting it.
                int piece = random.Next(3);
                if (piece == 0)
                {
                    CaseLoot = World.CreateProp(RequestModel(LootModelIDPanther), alarmpos + lootoffset, false, false);
                }
                if (piece == 1)
                {
                    CaseLootHolder = World.CreateProp(RequestModel(LootModelIDDiaDisp), alarmpos + lootoffset, false, false);
                    CaseLoot = World.CreateProp(RequestModel(LootModelIDDia), alarmpos + lootoffset, false, false);
                }
                if (piece == 2)
                {
                    CaseLootHolder = World.CreateProp(RequestModel(LootModelIDNeckDisp), alarmpos + lootoffset, false, false);
                    CaseLoot = World.CreateProp(RequestModel(LootModelIDNeck), alarmpos + lootoffset, false, false);
                }
                // Back-room loot, reachable only after a successful door hack.
                BackLoot = World.CreateProp(RequestModel("prop_jewel_02a"), new Vector3(-631.2f, -228.6f, 37.9f), false, false);
                spawnedglass = true;
                spawnedcab = true;
            }
            // Markers are drawn every frame because a marker shows only for the frame it is drawn
            // in; smashed cabinets are skipped, so the markers show which cabinets remain.
            if (spawnedcab && ShowCabinetMarkers && player.Position.DistanceTo(alarmpos) < 12f)
            {
                for (int i = 0; i < cabinetposition.Count; i++)
                {
                    if (!smashed[i])
                    {
                        Function.Call(Hash.DRAW_MARKER, new InputArgument[] { 2, cabinetposition[i].X, cabinetposition[i].Y, cabinetposition[i].Z + 0.5f, 0f, 0f, 0f, 180f, 0f, 0f, 0.2f, 0.2f, 0.2f, 255, 255, 0, 150, true, true, 2, false, 0, 0, false });
                    }
                }
            }
            // camerashot records that the player destroyed a camera this tick; cameraseen ends
            // true if any camera is still present after that check, so shooting three of four
            // still leaves it true.
            bool camerashot = false;
            bool cameraseen = false;
            foreach (Prop cam in new Prop[] { Cam1, Cam2, Cam3, Cam4 })
            {
                if (cam != null && cam.Exists() && cam.HasBeenDamagedBy(player))
                {
                    cam.Delete();
                    camerashot = true;
                }
                cameraseen = cameraseen || (cam != null && cam.Exists());
            }
            // The robbery starts when the player fires within 12 m of the store; the camerashot
            // check keeps a shot that destroys a camera from starting it on that same tick.
            if (spawnedcab && !robberyactive && !camerashot && player.IsShooting && player.Position.DistanceTo(alarmpos) < 12f)
            {
                robberyactive = true;
                Function.Call(Hash.TASK_COWER, new InputArgument[] { counterLady, -1 });
                counterladycower = true;
                Function.Call(Hash.TASK_COWER, new InputArgument[] { Hostage1, -1 });
                hostage1cower = true;
                Function.Call(Hash.TASK_COWER, new InputArgument[] { Hostage2, -1 });
                hostage2cower = true;
                Function.Call(Hash.TASK_COMBAT_PED, new InputArgument[] { Guard1, player, 0, 16 });
                RequestAmbientAudioBank("ALARM_BELL_01");
                Alarm_Sound = Function.Call<int>(Hash.GET_SOUND_ID);
                Function.Call(Hash.PLAY_SOUND_FROM_COORD, new InputArgument[] { Alarm_Sound, "Bell_01", alarmpos.X, alarmpos.Y, alarmpos.Z, "ALARMS_SOUNDSET", false, 0, false });
                AlarmTrigger = true;
                AddDuffel();
                // One green blip per cabinet in list order, so jewelblips[i] matches cabinet i
                // when that blip is removed after a smash.
                for (int i = 0; i < cabinetposition.Count; i++)
                {
                    Blip jewelblip = World.CreateBlip(cabinetposition[i]);
                    jewelblip.Color = BlipColor.Green;
                    jewelblips.Add(jewelblip);
                }
                addblips = true;
                // If any camera survives when the robbery starts, the wanted level is applied at
                // once and timerout is set, so the countdown below never runs; shooting every
                // camera first gives the player the full timer.
                if (cameraseen)
                {
                    Game.Player.WantedLevel = wantedlevel;
                    timerout = true;
                }
                begintimer = true;
                // Resetting the reference time here makes the countdown start from the tick that
                // triggered the robbery.
                coptimer = Game.GameTime;
            }
            if (begintimer && !timerout)
            {
                // Integer division by 1000 gives whole elapsed seconds; with timeamount 120 and
                // 45500 ms elapsed, timeleft is 120 - 45 = 75 and drawTime receives 75000.
                timeleft = timeamount - (Game.GameTime - coptimer) / 1000;
                drawTime(timeleft * 1000, 0.85f, 0.05f, 1f, 255, 255, 255);
                // Setting timerout ends this block, so the wanted level is applied only once.
                if (timeleft <= 0)
                {
                    Game.Player.WantedLevel = wantedlevel;
                    timerout = true;
                }
            }
            if (robberyactive)
            {
                // Standing within 1 m of an unsmashed cabinet's spot offers the smash; the break
                // after a smash means one press smashes at most one cabinet, even where spots lie
                // close together.
                for (int i = 0; i < playerstanding.Count; i++)
                {
                    if (!smashed[i] && player.Position.DistanceTo(playerstanding[i]) < 1f)
                    {
                        DisplayHelpTextThisFrame("Press ~INPUT_CONTEXT~ to smash the cabinet");
                        if (Game.IsControlJustPressed(2, GTA.Control.Context))
                        {
                            // Parsed on each press; if the player lacks the weapon it is given
                            // with 100 rounds, then equipped for the animation.
                            guns = (WeaponHash)System.Enum.Parse(typeof(WeaponHash), animationrifle, true);
                            if (!Function.Call<bool>(Hash.HAS_PED_GOT_WEAPON, new InputArgument[] { player, (uint)guns, false }))
                            {
                                Function.Call(Hash.GIVE_WEAPON_TO_PED, new InputArgument[] { player, (uint)guns, 100, false, true });
                            }
                            Function.Call(Hash.SET_CURRENT_PED_WEAPON, new InputArgument[] { player, (uint)guns, true });
                            // Snapping the player to the stored spot and heading lines the
                            // animation up with the cabinet.
                            player.Position = playerstanding[i];
                            player.Heading = standingrotation[i];
                            if (CustomCamera)
                            {
                                // Temporary camera 1.2 m above the cabinet and pointed at it, used
                                // only when CustomCamera is on.
                                _mainCamera = World.CreateCamera(cabinetposition[i] + new Vector3(0f, 0f, 1.2f), new Vector3(), 50f);
                                MainCamera.PointAt(cabinetposition[i]);
                                World.RenderingCamera = MainCamera;
                            }
                            Function.Call(Hash.TASK_PLAY_ANIM, new InputArgument[] { player, LoadDict("missheist_jewel"), "smash_case", 8f, -8f, -1, 0, 0f, false, false, false });
                            Smash_Sound = Function.Call<int>(Hash.GET_SOUND_ID);
                            Function.Call(Hash.PLAY_SOUND_FROM_COORD, new InputArgument[] { Smash_Sound, "Glass_Smash", cabinetposition[i].X, cabinetposition[i].Y, cabinetposition[i].Z, 0, false, 0, false });
                            // Pauses this script for 2 s while the animation and sound play; the
                            // normal view is then restored and the camera destroyed.
                            Script.Wait(2000);
                            if (CustomCamera)
                            {
                                World.RenderingCamera = null;
                                MainCamera.Destroy();
                            }
                            smashed[i] = true;
                            jewelblips[i].Remove();
                            // Each cabinet adds a flat cabinetvalue; with the default 245000 and
                            // all 20 cabinets, the smashes total 4900000.
                            take += cabinetvalue;
                            break;
                        }
                    }
                }
                // The glass case can be cut once per heist: grabbedglass blocks it after
                // completion and CutterActive blocks it while cutting.
                if (!grabbedglass && !CutterActive && player.Position.DistanceTo(GlassCase.Position) < 1.5f)
                {
                    DisplayHelpTextThisFrame("Press ~INPUT_CONTEXT~ to cut the glass");
                    if (Game.IsControlJustPressed(2, GTA.Control.Context))
                    {
                        CutterActive = true;
                        // Start time of the cut, measured in game time so the bar fills over 5000
                        // ms.
                        CutterTemp = Game.GameTime;
                        GlassCutter = World.CreateProp(RequestModel(CutterModelID), player.Position, false, false);
                        Function.Call(Hash.ATTACH_ENTITY_TO_ENTITY, new InputArgument[] { GlassCutter, player, Function.Call<int>(Hash.GET_PED_BONE_INDEX, new InputArgument[] { player, 28422 }), 0f, 0f, 0f, 0f, 0f, 0f, false, false, false, false, 2, true });
                        Function.Call(Hash.TASK_PLAY_ANIM, new InputArgument[] { player, LoadDict("anim@scripted@heist@ig16_glass_cut@male@"), "action", 8f, -8f, -1, 1, 0f, false, false, false });
                        cuttingsound = Function.Call<int>(Hash.GET_SOUND_ID);
                        Function.Call(Hash.PLAY_SOUND_FROM_ENTITY, new InputArgument[] { cuttingsound, "Cut", GlassCase, "DLC_H4_anims_glass_cutter_Sounds", false, 0 });
                    }
                }
                if (CutterActive)
                {
                    CutterProgress = Game.GameTime - CutterTemp;
                    // The fraction is elapsed ms over 5000; at 2500 ms, 0.5 is passed to
                    // progressxcoord and progresswidth to place and size the bar.
                    drawSprite("timerbars", "all_white_bg", progressxcoord(CutterProgress / 5000f), 0.2f, progresswidth(CutterProgress / 5000f), 0.02f, 255, 255, 255, 200);
                    // After 5 s the sound, task and cutter are removed, the cut-glass circle
                    // appears, the display piece and any holder are deleted, and a random value
                    // from the display range is added.
                    if (CutterProgress >= 5000)
                    {
                        CutterActive = false;
                        Function.Call(Hash.STOP_SOUND, new InputArgument[] { cuttingsound });
                        Function.Call(Hash.CLEAR_PED_TASKS, new InputArgument[] { player });
                        GlassCutter.Delete();
                        GlassCircle = World.CreateProp(RequestModel(CircleModelID), GlassCase.Position + lootoffset, true, false);
                        CaseLoot.Delete();
                        if (CaseLootHolder != null)
                        {
                            CaseLootHolder.Delete();
                        }
                        take += random.Next(displaypieceMin, displaypieceMax + 1);
                        grabbedglass = true;
                    }
                }
                // Back-room door position, used for the hack prompt and to find the door to lock
                // or unlock.
                Vector3 door = new Vector3(-629.4f, -230f, 37.08f);
                if (!HackDoor && !NumberHackActive && player.Position.DistanceTo(door) < 1.5f)
                {
                    DisplayHelpTextThisFrame("Press ~INPUT_CONTEXT~ to hack the door");
                    if (Game.IsControlJustPressed(2, GTA.Control.Context))
                    {
                        // Next(1000, 10000) gives 1000 to 9999, always four digits, so four typed
                        // characters can match its string exactly.
                        NumHackNumber = random.Next(1000, 10000);
                        NumHackInput = "";
                        HackFailed = false;
                        NumberHackActive = true;
                    }
                }
                if (NumberHackActive)
                {
                    // Draws the keypad panel, the target number and the typed digits on each frame
                    // while the hack is open.
                    drawSprite("commonmenu", "gradient_bgd", 0.5f, 0.5f, 0.3f, 0.6f);
                    drawText(NumHackNumber.ToString(), 0.45f, 0.25f, 1f, 255, 255, 255);
                    drawText(NumHackInput, 0.45f, 0.32f, 1f, 0, 255, 0);
                    bool[] lit = new bool[] { ButtonBool, ButtonBool1, ButtonBool2, ButtonBool3, ButtonBool4, ButtonBool5, ButtonBool6, ButtonBool7, ButtonBool8, ButtonBool9, ButtonBoolBack };
                    for (int k = 0; k < lit.Length; k++)
                    {
                        // Buttons sit three per row, in column k % 3 and row k / 3, so index 4 is
                        // at (0.50, 0.51) and the back button, index 10, at (0.50, 0.63); a lit
                        // button has red and blue set to 0, so it shows green.
                        drawSprite("commonmenu", "gradient_nav", 0.44f + 0.06f * (k % 3), 0.45f + 0.06f * (k / 3), 0.05f, 0.05f, lit[k] ? 0 : 255, 255, lit[k] ? 0 : 255, 255);
                    }
                    ButtonBool = ButtonBool1 = ButtonBool2 = ButtonBool3 = ButtonBool4 = ButtonBool5 = ButtonBool6 = ButtonBool7 = ButtonBool8 = ButtonBool9 = ButtonBoolBack = false;
                    // The hack resolves on the fourth character: a match unlocks the door,
                    // anything else fails, and the panel closes either way. After a failure
                    // HackDoor stays false, so the prompt returns and the next press draws a new
                    // code.
                    if (NumHackInput.Length == 4)
                    {
                        NumberHackActive = false;
                        HackDoor = NumHackInput == NumHackNumber.ToString();
                        HackFailed = !HackDoor;
                        UI.Notify(HackDoor ? "Door unlocked" : "Hack failed");
                        // The lock argument is !HackDoor, so the door is unlocked only on success
                        // and locked again on failure.
                        Function.Call(Hash.SET_STATE_OF_CLOSEST_DOOR_OF_TYPE, new InputArgument[] { new Model("v_ilev_j2_door").Hash, door.X, door.Y, door.Z, !HackDoor, 0f, false });
                    }
                }
                // BackLoot.Exists() turns false once it is taken, so the prompt and payout happen
                // only once.
                if (HackDoor && BackLoot.Exists() && player.Position.DistanceTo(BackLoot.Position) < 1.5f)
                {
                    DisplayHelpTextThisFrame("Press ~INPUT_CONTEXT~ to take the manager's jewels");
                    if (Game.IsControlJustPressed(2, GTA.Control.Context))
                    {
                        BackLoot.Delete();
                        take += random.Next(ManagerJewelsValueMin, ManagerJewelsValueMax + 1);
                    }
                }
            }
            // The take stays on screen whenever anything has been taken, including after leaving
            // the store.
            if (take > 0)
            {
                drawNumber(take, 0.85f, 0.1f, 1f, 255, 255, 255);
            }
            // The DeliveryBlip null check means a destination is picked once per heist; the same
            // random index selects the delivery point and its matching buyer spot.
            if (take > 0 && DeliveryBlip == null && player.Position.DistanceTo(alarmpos) > 30f)
            {
                int delivery = random.Next(DeliveryPositions.Count);
                RandomDelivery = DeliveryPositions[delivery];
                RandomCutscene = CutscenePositions[delivery];
                DeliveryBlip = World.CreateBlip(RandomDelivery);
                DeliveryBlip.ShowRoute = true;
            }
            // Arriving within 5 m pays out only with no wanted level; otherwise a prompt shows
            // each frame until the player has lost the wanted level.
            if (DeliveryBlip != null && player.Position.DistanceTo(RandomDelivery) < 5f)
            {
                if (Game.Player.WantedLevel > 0)
                {
                    DisplayHelpTextThisFrame("Lose the cops before you meet the buyers");
                }
                else
                {
                    // Three buyers appear at the paired spot, spaced 1 m apart on X, and walk to
                    // the player.
                    cutscenePed2 = World.CreatePed(RequestModel(PedHash.ArmGoon01GMM), RandomCutscene);
                    cutscenePed3 = World.CreatePed(RequestModel(PedHash.ArmGoon02GMY), RandomCutscene + new Vector3(1f, 0f, 0f));
                    cutscenePed4 = World.CreatePed(RequestModel(PedHash.ArmBoss01GMM), RandomCutscene + new Vector3(-1f, 0f, 0f));
                    foreach (Ped buyer in new Ped[] { cutscenePed2, cutscenePed3, cutscenePed4 })
                    {
                        Function.Call(Hash.TASK_GO_TO_ENTITY, new InputArgument[] { buyer, player, -1, 2f, 1f, 0, 0 });
                    }
                    if (CustomCamera)
                    {
                        _mainCamera = World.CreateCamera(RandomCutscene + new Vector3(0f, 0f, 3f), new Vector3(), 50f);
                        MainCamera.PointAt(RandomDelivery);
                        World.RenderingCamera = MainCamera;
                    }
                    // Holds the scene for 5 s; the normal view is restored before the payout.
                    Script.Wait(5000);
                    if (CustomCamera)
                    {
                        World.RenderingCamera = null;
                        MainCamera.Destroy();
                    }
                    // The take is paid before resetHeist clears it; that reset also deletes the
                    // buyers.
                    Game.Player.Money += take;
                    DelDuffel();
                    UI.Notify("The jewels sold for $" + take);
                    resetHeist();
                }
            }
            // Dying while the robbery is active or while carrying loot clears everything with no
            // payout.
            if ((robberyactive || take > 0) && player.IsDead)
            {
                UI.Notify("Heist failed");
                DelDuffel();
                resetHeist();
            }
        }

        /// <summary>
        /// Returns the world and every flag to the state before spawning, so the next tick can set
        /// the store up again; it runs after a sale and after the player dies.
        /// </summary>
        private void resetHeist()
        {
            // Null entries are skipped, such as the cameras when ShootCameras is off, the buyers
            // before a sale, the cut circle before cutting, and the holder of a piece that has
            // none.
            foreach (Entity made in new Entity[] { counterLady, Hostage1, Hostage2, Guard1, cutscenePed2, cutscenePed3, cutscenePed4, Cam1, Cam2, Cam3, Cam4, GlassCase, GlassCircle, GlassCutter, CaseLootHolder, CaseLoot, BackLoot })
            {
                if (made != null)
                {
                    made.Delete();
                }
            }
            foreach (Blip jewelblip in jewelblips)
            {
                jewelblip.Remove();
            }
            // Clearing the list matters because the next robbery appends new blips and smashing
            // reads them by cabinet index.
            jewelblips.Clear();
            // Nulling DeliveryBlip lets the next heist choose a new delivery point.
            if (DeliveryBlip != null)
            {
                DeliveryBlip.Remove();
                DeliveryBlip = null;
            }
            // The alarm sound exists only if the robbery started, so it is stopped and its ID
            // released only then.
            if (AlarmTrigger)
            {
                Function.Call(Hash.STOP_SOUND, new InputArgument[] { Alarm_Sound });
                Function.Call(Hash.RELEASE_SOUND_ID, new InputArgument[] { Alarm_Sound });
                ReleaseAmbientAudioBank();
            }
            // Every cabinet becomes smashable again for the next heist.
            for (int i = 0; i < smashed.Count; i++)
            {
                smashed[i] = false;
            }
            // Clearing spawnedcab is what lets the spawn block at the top of onTick run again.
            robberyactive = AlarmTrigger = begintimer = timerout = CutterActive = grabbedglass = NumberHackActive = HackDoor = HackFailed = addblips = false;
            spawnedcab = spawnedglass = spawnedhostage1 = spawnedhostage2 = counterladycower = hostage1cower = hostage2cower = false;
            take = 0;
            // Restores the countdown to the configured length.
            timeleft = timeamount;
        }
    }
}
