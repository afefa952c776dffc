// The host's part, and no more: loads AdminHammer as BepInEx would into the stand-in game, then
// reads typed lines as the user's keyboard and mouse. Arguments: elrivia-ui, addon, client.
using System;
using Out = System.Console;
using System.IO;
using System.Linq;
using StandIn;
using UnityEngine;

// Frames run once the plug-ins and world are loaded, and again after each command that ends in
// break, so what a command sets off has time to play out before the next line is read.
const int Settle = 15;
Host.Start(Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config"));
// The look plug-in, when asked for, is loaded ahead of AdminHammer, and the add-on after it, in
// line with the add-on's declared dependency on AdminHammer.
if (args.Contains("elrivia-ui")) Host.Load(typeof(Elrivia.UI.LookPlugin));
Host.Load(typeof(Elrivia.AdminHammer.Plugin));
if (args.Contains("addon")) Host.Load(typeof(AddonExample));
World.Load(client: args.Contains("client"));
Host.Frames(Settle);
Out.WriteLine("Ready. Type help for the commands.");

string line;
while ((line = Out.ReadLine()) != null)
{
    // Splits off only the first word and keeps the rest whole: "click Clear skies" gives the
    // command "click" and rest "Clear skies".
    var words = line.Trim().Split(' ', 2);
    var rest = words.Length > 1 ? words[1].Trim() : "";
    switch (words[0])
    {
        // A blank line goes straight to reading the next one without running any frames.
        case "": continue;
        case "quit": return;
        case "key":
            if (Enum.TryParse<KeyCode>(rest, true, out var key)) Host.Key(key);
            else Out.WriteLine($"no key {rest}");
            break;
        case "click":
        case "rclick":
        case "dclick":
            // Right click is button 1; click and dclick both use button 0, and dclick differs only
            // in the double flag passed for text targets. With no argument the click lands on the
            // crosshair, and "@300,200" parses to the screen point (300, 200).
            var button = words[0] == "rclick" ? 1 : 0;
            if (rest.Length == 0) Host.Click(Host.Crosshair, button);
            // @X,Y: a screen position, for what shows no text (the switches)
            else if (rest.StartsWith("@")) Host.Click(new Vector2(float.Parse(rest.Substring(1).Split(',')[0]), float.Parse(rest.Split(',')[1])), button);
            else if (!Host.Click(rest, button, words[0] == "dclick")) Out.WriteLine($"nothing on screen shows \"{rest}\"");
            break;
        case "aim":
            // Expects X and Z separated by a single space, so "aim 10 -4" calls World.Aim(10, -4).
            var at = rest.Split(' ').Select(float.Parse).ToArray();
            World.Aim(at[0], at[1]);
            break;
        case "scroll": Host.Scroll(float.Parse(rest)); break;
        case "type":
            if (!Host.Type(rest)) Out.WriteLine("no text field has focus");
            break;
        case "console":
            // s_visible is set only for the length of this one command and cleared right after it.
            global::Console.s_visible = true;
            global::Console.instance.TryRunCommand(rest);
            global::Console.s_visible = false;
            break;
        case "chat": Chat.instance.SendText(rest); break;
        case "equip":
            if (!Host.Equip(rest)) Out.WriteLine($"no {rest} in the bag");
            break;
        case "unequip": Host.Unequip(); break;
        // Continues past the settling frames, so exactly the given number of frames run.
        case "frames": Host.Frames(int.Parse(rest)); continue;
        case "screen":
            // Lists the texts row by row from the top of the screen down: highest top edge (y plus
            // height, rounded up) first, then left to right by x.
            foreach (var (text, rect) in Host.Screen().OrderByDescending(s => Mathf.CeilToInt(s.Rect.y + s.Rect.height)).ThenBy(s => s.Rect.x))
                Out.WriteLine($"  {text.Replace("\n", " ")}  {rect}");
            continue;
        case "world":
            foreach (var row in World.Describe()) Out.WriteLine("  " + row);
            continue;
        default:
            Out.WriteLine("commands: key K, click|rclick|dclick [TEXT|@X,Y], aim X Z, scroll N, type TEXT, console LINE, chat LINE, equip PREFAB, unequip, frames N, screen, world, quit");
            continue;
    }
    // Reached only by commands that end in break; frames, screen, world, blank lines and unknown
    // commands continue past it.
    Host.Frames(Settle);
}
