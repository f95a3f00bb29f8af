/*
 * Popup windows register themselves in a static list while open. The scene UI state switches from
 * InGame to PopupWindow when the first one opens and back when the last one closes. CloseAll
 * closes them from the newest, optionally sparing important ones, and instancesContainer lazily
 * creates one shared parent object under the scene UI pool root.
 */
using UnityEngine;
using System.Collections.Generic;

namespace fs {
public abstract class UIPopupWindow : UIWindow {
    public abstract bool isImportant { get; }

    public abstract bool isOpenedOnlyWhilePlayerAlive { get; }

    public abstract bool blockBackgroundActions { get; }

    private static List<UIPopupWindow> s_openedPopups = new List<UIPopupWindow>();
    private static GameObject s_instancesContainer = null;

    public override void Open()
    {
        base.Open();
        ShowForward();

        if (SceneUIManager.state == UIState.InGame)
            SceneUIManager.state = UIState.PopupWindow;

        s_openedPopups.Add(this);
    }

    public override void Close()
    {
        s_openedPopups.Remove(this);
        // InGame is restored only if the state is still PopupWindow, so a state set elsewhere in
        // the meantime is kept.
        if (s_openedPopups.Count == 0 && SceneUIManager.state == UIState.PopupWindow)
            SceneUIManager.state = UIState.InGame;

        base.Close();
    }

    public static int CloseAll(bool notImportantOnly = false, bool forceImmediate = false)
    {
        int count = 0;
        for (int i = s_openedPopups.Count - 1; i >= 0; --i)
        {
            // Closing one popup can remove more than one entry, so indexes past the shrunken list
            // are skipped.
            if (i >= s_openedPopups.Count)
                continue;

            if (notImportantOnly && s_openedPopups[i].isImportant)
                continue;

            s_openedPopups[i].Close();
            ++count;
        }

        return count;
    }

    public static int openedPopupsCount
    {
        get { return s_openedPopups.Count; }
    }

    public static GameObject instancesContainer
    {
        get
        {
            if (s_instancesContainer == null)
            {
                // Without a manager or pool root nothing is cached and null is returned, so a
                // later call tries again.
                if (SceneUIManager.instance != null && SceneUIManager.instance.poolRoot != null)
                {
                    s_instancesContainer = NGUITools.AddChild(SceneUIManager.instance.poolRoot.gameObject);
                    s_instancesContainer.name = "PopupInstances";
                }
                else
                    return null;
            }

            return s_instancesContainer;
        }
    }
}
}
