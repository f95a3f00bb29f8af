/*
 * Popup window whose only behaviour is its flags: important, open regardless of player state, and
 * blocking background actions.
 */
using UnityEngine;

namespace fs
{
    public class WindowGamepad : UIPopupWindow
    {
        public override bool isImportant
        {
            get { return true; }
        }

        public override bool isOpenedOnlyWhilePlayerAlive
        {
            get { return false; }
        }

        public override bool blockBackgroundActions
        {
            get { return true; }
        }
    }
}
