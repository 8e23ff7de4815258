using System;

namespace Minecolony.Entities.UI
{
    /// <summary>
    /// Click callback signature with the same shape as the standard EventHandler.
    /// </summary>
    public delegate void ClickEventHandler(object sender, EventArgs e);
}
