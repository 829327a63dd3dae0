/*
 * Holds one static flag that starts false and that the license check sets before it ends the
 * process.
 */
namespace DisableContextMenuItems
{
    public class SettingsHelper
    {
        public static bool RenMove = false;
    }
}
