// A short add-on: another plug-in that adds its own tab to the admin panel through AdminHammerApi.
using System.Linq;
using BepInEx;
using Elrivia.AdminHammer;
using TMPro;
using UnityEngine;

[BepInPlugin("example.adminhammer.weather", "Weather tab", "1.0.0")]
[BepInDependency(Plugin.Guid)]
public class AddonExample : BaseUnityPlugin
{
    /// <summary>
    /// Filled in by Build and written by Show, so Show relies on Build having run at least once
    /// before it.
    /// </summary>
    private TextMeshProUGUI _who;
    /// <summary>
    /// Raised before the label is written, so the first showing reads "shown 1 times", the second
    /// "shown 2 times".
    /// </summary>
    private int _shown;

    private void Awake()
    {
        AdminHammerApi.AddTab(new AdminHammerApi.Tab
        {
            Name = "Weather",
            Targets = true,
            Build = page =>
            {
                AdminHammerUi.Text(page, "Weather", "bold", 18f, Color.white, 18f, 18f, 400f, 28f);
                _who = AdminHammerUi.Text(page, "", "medium", 13f, AdminHammerUi.C("dim"), 18f, 52f, 600f, 22f);
                AdminHammerUi.Tile(page, null, "Clear skies", false, 18f, 90f, 220f,
                    () => AdminHammerApi.Status("Clear skies for " + Who),
                    () => AdminHammerApi.Status("Clear skies, twice, for " + Who),
                    () => AdminHammerApi.Toast("Clear skies: no change for " + Who));
                AdminHammerUi.Primary(page, "Make it rain", 18f, 170f, 220f, 42f, () => AdminHammerApi.Status("Rain for " + Who));
            },
            Show = () => { _shown++; _who.text = $"Weather for {Who} (shown {_shown} times)"; },
            Footer = foot => AdminHammerUi.Key(foot, "Right click", "on a tile: only a toast", 16f, 43f),
        });
        // Logs the current target whenever AdminHammer reports a change, going through Who so an
        // empty target logs as "me".
        AdminHammerApi.TargetChanged += () => Logger.LogInfo("weather target: " + Who);
    }

    /// <summary>
    /// Stands for the selected target, or "me" when Target is empty; for example a Target of ""
    /// makes the first tile report "Clear skies for me".
    /// </summary>
    private static string Who => AdminHammerApi.Target.Length > 0 ? AdminHammerApi.Target : "me";
}
