// The host's part of GTA V and its script hook, on the stand-in: started from a game folder, it creates each
// Script class of scripts/*.dll, then plays the game from commands on standard input (100 ms a tick) and
// prints what changed after each.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using GTA;
using GTA.Math;

namespace ScriptHost
{
    public static class Host
    {
        private static List<Entity> entities = new List<Entity>();
        private static List<Blip> blips = new List<Blip>();
        private static List<string> screen = new List<string>();
        private static int money, wanted;

        public static void Main()
        {
            foreach (string file in Directory.GetFiles("scripts", "*.dll"))
                foreach (Type type in Assembly.LoadFrom(file).GetTypes())
                    if (type.IsSubclassOf(typeof(Script)) && !type.IsAbstract) Activator.CreateInstance(type);
            Console.Write(Changes());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                Run(line);
                Console.Write(Changes());
            }
        }

        public static void Run(string command)
        {
            string[] words = command.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            Ped player = Game.Player.Character;
            switch (words.Length == 0 ? "" : words[0])
            {
                case "at":
                    player.Position = Point(words);
                    break;
                case "shoot":
                    player.IsShooting = true;
                    Vector3 target = Point(words);
                    foreach (Entity entity in World.Entities.Where(entity => entity.Position.DistanceTo(target) < 1f)) entity.DamagedBy = player;
                    break;
                case "press":
                    StandIn.Pressed.Add((GTA.Control)Enum.Parse(typeof(GTA.Control), words[1], true));
                    break;
                case "key":
                    foreach (Script script in StandIn.Scripts.ToList()) script.OnKeyDown((Keys)Enum.Parse(typeof(Keys), words[1], true));
                    break;
                case "wait":
                    // Ticks come on a fixed 100 ms step rather than once per rendered frame as in
                    // the game: wait 250 ticks at 100 and 200, then Run adds one more, three in
                    // all.
                    for (int ms = 100; ms < int.Parse(words[1]); ms += 100) StandIn.Tick();
                    break;
                case "wanted":
                    Game.Player.WantedLevel = int.Parse(words[1]);
                    break;
                case "die":
                    player.IsDead = true;
                    break;
                case "natives":
                    foreach (var native in StandIn.Natives.GroupBy(native => native)) Console.WriteLine(native.Key + (native.Count() > 1 ? " x" + native.Count() : ""));
                    StandIn.Natives.Clear();
                    return;
                default:
                    Console.WriteLine("commands: at X Y Z, shoot X Y Z, press NAME, key NAME, wait MS, wanted N, die, natives");
                    return;
            }
            StandIn.Tick();
        }

        private static Vector3 Point(string[] words)
        {
            return new Vector3(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture), float.Parse(words[3], CultureInfo.InvariantCulture));
        }

        // The screen of the last tick when it differs from the one printed before, then what happened since.
        public static string Changes()
        {
            StringBuilder output = new StringBuilder();
            if (!StandIn.Screen.SequenceEqual(screen))
            {
                screen = StandIn.Screen.ToList();
                output.AppendLine(screen.Count == 0 ? "screen: empty" : string.Join(Environment.NewLine, screen));
            }
            foreach (string happened in StandIn.Events) output.AppendLine(happened);
            StandIn.Events.Clear();
            foreach (Entity entity in World.Entities.Except(entities)) output.AppendLine("+ " + entity.GetType().Name.ToLower() + " " + entity);
            foreach (Entity entity in entities.Except(World.Entities)) output.AppendLine("- " + entity.GetType().Name.ToLower() + " " + entity);
            foreach (Blip blip in World.Blips.Except(blips)) output.AppendLine("+ blip " + blip + (blip.ShowRoute ? " with route" : ""));
            foreach (Blip blip in blips.Except(World.Blips)) output.AppendLine("- blip " + blip);
            entities = World.Entities.ToList();
            blips = World.Blips.ToList();
            if (Game.Player.Money != money) output.AppendLine("money: " + (money = Game.Player.Money));
            if (Game.Player.WantedLevel != wanted) output.AppendLine("wanted level: " + (wanted = Game.Player.WantedLevel));
            return output.ToString();
        }
    }
}
