/*
 * Each frame, while the static Panel is set and open, attaches the tooltip to the panel root's
 * parent and ticks it.
 */
using UnityEngine;

namespace Elrivia.AdminHammer
{
    /// <summary>
    /// Order -10000 runs this Update before scripts left at the default order of zero.
    /// </summary>
    [DefaultExecutionOrder(-10000)]
    internal sealed class TooltipTicker : MonoBehaviour
    {
        internal static Panel? Panel;

        private void Update()
        {
            // With no panel assigned or the panel closed, the tooltip is neither attached nor
            // ticked.
            if (Panel == null || !Panel.Open)
                return;
            SeneaLUI.Components.Tooltip.Attach(Panel.Root.parent);
            SeneaLUI.Components.Tooltip.Tick(true);
        }
    }
}
