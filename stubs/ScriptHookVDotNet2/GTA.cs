// Stand-in for GTA V and its script hook (Script Hook V .NET, v2 API): no registry serves them and the game
// cannot run here. It keeps the state a script's result rests on (player, entities, blips, cameras, controls,
// clock) and records every native; StandIn is the game's side, which the host drives.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GTA.Math;
using GTA.Native;

namespace GTA
{
    public static class StandIn
    {
        public static List<Script> Scripts = new List<Script>();
        public static List<string> Natives = new List<string>();
        public static List<string> Screen = new List<string>();
        public static List<string> Events = new List<string>();
        public static List<Control> Pressed = new List<Control>();
        internal static string Label;
        internal static List<string> Parts = new List<string>();

        // One frame: the clock moves 100 ms, every script ticks, then the frame's input is over.
        public static void Tick()
        {
            Game.GameTime += 100;
            Screen.Clear();
            foreach (Script script in Scripts.ToList()) script.OnTick();
            Pressed.Clear();
            Game.Player.Character.IsShooting = false;
            Game.Player.Character.IsDead = false;
        }
    }

    public abstract class Script
    {
        public event EventHandler Tick;
        public event KeyEventHandler KeyDown;

        protected Script() { StandIn.Scripts.Add(this); }
        /// <summary>
        /// Wait and Yield only move the clock here, by the given ms or by 100; in Script Hook V
        /// .NET they suspend the script so the game runs on in the meantime.
        /// </summary>
        public static void Wait(int ms) { Game.GameTime += ms; }
        public static void Yield() { Game.GameTime += 100; }
        internal void OnTick() { if (Tick != null) Tick(this, EventArgs.Empty); }
        public void OnKeyDown(Keys key) { if (KeyDown != null) KeyDown(this, new KeyEventArgs(key)); }
    }

    public class ScriptSettings
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static ScriptSettings Load(string filename)
        {
            ScriptSettings settings = new ScriptSettings();
            string section = "";
            if (File.Exists(filename))
                foreach (string raw in File.ReadAllLines(filename))
                {
                    string line = raw.Trim();
                    if (line.StartsWith("[")) section = line.Trim('[', ']');
                    else if (line.Contains("=")) settings.values[section + "]" + line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
                }
            return settings;
        }

        public T GetValue<T>(string section, string name, T defaultvalue)
        {
            string value;
            if (!values.TryGetValue(section + "]" + name, out value)) return defaultvalue;
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    public enum Control { Context }
    public enum BlipSprite { Standard = 1 }
    public enum BlipColor { White, Red, Green }

    public struct Model
    {
        public int Hash;
        public string Name;

        /// <summary>
        /// The hash comes from string.GetHashCode of the lowercased name, not the game's joaat hash
        /// that the library's Model(string) uses, so the numbers differ from the real model hashes.
        /// </summary>
        public Model(string name) { Name = name; Hash = name.ToLowerInvariant().GetHashCode(); }
        public Model(PedHash hash) { Name = hash.ToString(); Hash = (int)hash; }
        public Model(int hash) { Name = hash.ToString(); Hash = hash; }
        /// <summary>
        /// IsInCdImage, IsValid and IsLoaded always answer true here, and Request returns true at
        /// once; in the game they depend on whether the model exists and has streamed in.
        /// </summary>
        public bool IsInCdImage { get { return true; } }
        public bool IsValid { get { return true; } }
        public bool IsLoaded { get { return true; } }
        public bool Request(int timeout) { return true; }
        public static implicit operator Model(int hash) { return new Model(hash); }
        public static bool operator ==(Model left, Model right) { return left.Hash == right.Hash; }
        public static bool operator !=(Model left, Model right) { return left.Hash != right.Hash; }
        public override bool Equals(object obj) { return obj is Model && (Model)obj == this; }
        public override int GetHashCode() { return Hash; }
    }

    public class Entity
    {
        public Model Model;
        public Vector3 Position;
        public float Heading;
        public bool IsDead { get; set; }
        public Entity DamagedBy;

        public bool Exists() { return World.Entities.Contains(this); }
        public void Delete() { World.Entities.Remove(this); }
        public bool HasBeenDamagedBy(Entity entity) { return DamagedBy == entity; }
        public override string ToString() { return Model.Name + " " + Position; }
    }

    public class Ped : Entity
    {
        public bool IsShooting { get; set; }
    }

    public class Prop : Entity { }

    public class Player
    {
        public Ped Character = new Ped { Model = new Model(PedHash.Franklin) };
        public int Money;
        public int WantedLevel;
    }

    public class Blip
    {
        public Vector3 Position;
        public BlipSprite Sprite;
        public BlipColor Color;
        public bool IsShortRange;
        public string Name;
        public bool ShowRoute;

        public void Remove() { World.Blips.Remove(this); }
        public override string ToString() { return (Name + " " + Position).Trim(); }
    }

    public class Camera
    {
        public Vector3 Position;
        public Vector3 Target;

        public void PointAt(Vector3 target) { Target = target; }
        /// <summary>
        /// Destroy does nothing here; the library frees the game camera.
        /// </summary>
        public void Destroy() { }
    }

    public static class Game
    {
        public static Player Player = new Player();
        public static int GameTime;

        /// <summary>
        /// The input group is ignored, and a control counts as just pressed for the whole frame in
        /// which it sits in StandIn.Pressed.
        /// </summary>
        public static bool IsControlJustPressed(int inputGroup, Control control) { return StandIn.Pressed.Contains(control); }
    }

    public static class UI
    {
        public static void Notify(string message) { StandIn.Events.Add("notification: " + message); }
    }

    public static class World
    {
        public static List<Entity> Entities = new List<Entity>();
        public static List<Blip> Blips = new List<Blip>();
        private static Camera renderingCamera;

        public static Ped CreatePed(Model model, Vector3 position)
        {
            Ped ped = new Ped { Model = model, Position = position };
            Entities.Add(ped);
            return ped;
        }

        /// <summary>
        /// dynamic and placeOnGround are ignored, so the prop stays exactly at the given position.
        /// </summary>
        public static Prop CreateProp(Model model, Vector3 position, bool dynamic, bool placeOnGround)
        {
            Prop prop = new Prop { Model = model, Position = position };
            Entities.Add(prop);
            return prop;
        }

        public static Blip CreateBlip(Vector3 position)
        {
            Blip blip = new Blip { Position = position };
            Blips.Add(blip);
            return blip;
        }

        /// <summary>
        /// No game camera is made; rotation and fov are dropped and only the position is kept.
        /// </summary>
        public static Camera CreateCamera(Vector3 position, Vector3 rotation, float fov) { return new Camera { Position = position }; }

        public static Camera RenderingCamera
        {
            get { return renderingCamera; }
            set
            {
                if ((value == null) != (renderingCamera == null)) StandIn.Events.Add(value == null ? "camera: gameplay" : "camera: scripted at " + value.Position);
                renderingCamera = value;
            }
        }
    }
}

namespace GTA.Math
{
    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
        public float DistanceTo(Vector3 position) { return (float)System.Math.Sqrt((X - position.X) * (X - position.X) + (Y - position.Y) * (Y - position.Y) + (Z - position.Z) * (Z - position.Z)); }
        public static Vector3 operator +(Vector3 left, Vector3 right) { return new Vector3(left.X + right.X, left.Y + right.Y, left.Z + right.Z); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0:0.0}, {1:0.0}, {2:0.0})", X, Y, Z); }
    }
}

namespace GTA.Native
{
    public enum Hash
    {
        REMOVE_IPL, REQUEST_IPL, BEGIN_TEXT_COMMAND_DISPLAY_HELP, ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, END_TEXT_COMMAND_DISPLAY_HELP,
        HAS_ANIM_DICT_LOADED, REQUEST_ANIM_DICT, REQUEST_STREAMED_TEXTURE_DICT, HAS_STREAMED_TEXTURE_DICT_LOADED, DRAW_SPRITE,
        BEGIN_TEXT_COMMAND_DISPLAY_TEXT, SET_TEXT_COLOUR, SET_TEXT_WRAP, END_TEXT_COMMAND_DISPLAY_TEXT, ADD_TEXT_COMPONENT_INTEGER,
        ADD_TEXT_COMPONENT_FORMATTED_INTEGER, ADD_TEXT_COMPONENT_SUBSTRING_TIME, SET_PED_COMPONENT_VARIATION, GET_PED_DRAWABLE_VARIATION,
        GET_PED_TEXTURE_VARIATION, REQUEST_AMBIENT_AUDIO_BANK, RELEASE_AMBIENT_AUDIO_BANK, DRAW_MARKER, TASK_COWER, TASK_COMBAT_PED,
        GET_SOUND_ID, PLAY_SOUND_FROM_COORD, HAS_PED_GOT_WEAPON, GIVE_WEAPON_TO_PED, SET_CURRENT_PED_WEAPON, TASK_PLAY_ANIM,
        ATTACH_ENTITY_TO_ENTITY, GET_PED_BONE_INDEX, PLAY_SOUND_FROM_ENTITY, STOP_SOUND, SET_STATE_OF_CLOSEST_DOOR_OF_TYPE,
        TASK_GO_TO_ENTITY, RELEASE_SOUND_ID, CLEAR_PED_TASKS
    }

    public enum WeaponHash { CarbineRifle, AssaultRifle, AdvancedRifle, SpecialCarbine, BullpupRifle, CompactRifle }

    public enum PedHash { Franklin, Michael, Trevor, FreemodeMale01, FreemodeFemale01, ShopHighSFM, Bevhills01AFY, Bevhills01AMY, Security01SMM, ArmGoon01GMM, ArmGoon02GMY, ArmBoss01GMM }

    public class InputArgument
    {
        public object Value;

        public static implicit operator InputArgument(int value) { return new InputArgument { Value = value }; }
        public static implicit operator InputArgument(uint value) { return new InputArgument { Value = value }; }
        public static implicit operator InputArgument(float value) { return new InputArgument { Value = value }; }
        public static implicit operator InputArgument(double value) { return new InputArgument { Value = value }; }
        public static implicit operator InputArgument(bool value) { return new InputArgument { Value = value }; }
        public static implicit operator InputArgument(string value) { return new InputArgument { Value = value }; }
        public static implicit operator InputArgument(Entity value) { return new InputArgument { Value = value }; }
        public override string ToString() { return Convert.ToString(Value, CultureInfo.InvariantCulture); }
    }

    public static class Function
    {
        private static int soundIds;

        // Records the native; the text and sprite natives compose what is on screen this frame.
        public static void Call(Hash hash, params InputArgument[] arguments)
        {
            StandIn.Natives.Add(hash + "(" + string.Join(", ", arguments.Select(a => a.ToString())) + ")");
            switch (hash)
            {
                case Hash.BEGIN_TEXT_COMMAND_DISPLAY_HELP:
                case Hash.BEGIN_TEXT_COMMAND_DISPLAY_TEXT:
                    StandIn.Label = arguments[0].ToString();
                    StandIn.Parts.Clear();
                    break;
                case Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME:
                case Hash.ADD_TEXT_COMPONENT_INTEGER:
                case Hash.ADD_TEXT_COMPONENT_FORMATTED_INTEGER:
                    StandIn.Parts.Add(arguments[0].ToString());
                    break;
                case Hash.ADD_TEXT_COMPONENT_SUBSTRING_TIME:
                    int ms = (int)arguments[0].Value;
                    StandIn.Parts.Add(string.Format("{0}:{1:00}", ms / 60000, ms / 1000 % 60));
                    break;
                case Hash.END_TEXT_COMMAND_DISPLAY_HELP:
                case Hash.END_TEXT_COMMAND_DISPLAY_TEXT:
                    string text = StandIn.Label == "ESDOLLA" ? "$" + StandIn.Parts[0] : string.Join("", StandIn.Parts);
                    StandIn.Screen.Add((hash == Hash.END_TEXT_COMMAND_DISPLAY_HELP ? "help: " : "text: ") + text);
                    break;
                case Hash.DRAW_SPRITE:
                    StandIn.Screen.Add(string.Format(CultureInfo.InvariantCulture, "sprite: {0}/{1} at {2:0.000}, {3:0.000} size {4:0.000} x {5:0.000} colour {6} {7} {8}",
                        arguments[0], arguments[1], arguments[2].Value, arguments[3].Value, arguments[4].Value, arguments[5].Value, arguments[7], arguments[8], arguments[9]));
                    break;
            }
        }

        /// <summary>
        /// Apart from true for HAS_..._LOADED natives and rising ids from GET_SOUND_ID, every
        /// native answers default(T) here, where the game returns its real value.
        /// </summary>
        public static T Call<T>(Hash hash, params InputArgument[] arguments)
        {
            Call(hash, arguments);
            string name = hash.ToString();
            if (name.StartsWith("HAS_") && name.EndsWith("_LOADED")) return (T)(object)true;
            if (hash == Hash.GET_SOUND_ID) return (T)(object)++soundIds;
            return default(T);
        }
    }
}
