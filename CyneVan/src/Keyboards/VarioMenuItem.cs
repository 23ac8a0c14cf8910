namespace CyneVan.Keyboards
{
    /// <summary>
    /// What a display row is in the handheld's menu: no menu item, an item that is not selected, or
    /// the selected item, with or without submenus.
    /// </summary>
    public enum VarioMenuItem
    {
        NONE,
        UNSELECTED,
        SELECTED_NO_SUBMENUS,
        SELECTED_HAS_SUBMENUS
    }
}
