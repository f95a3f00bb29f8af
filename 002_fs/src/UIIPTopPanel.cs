/*
 * Abstract top panel of the interaction panel, registered and looked up by panelName.
 */
namespace fs
{
    public abstract class UIIPTopPanel : UIEntityWindow
    {
        public abstract string panelName
        {
            get;
        }
    }
}
