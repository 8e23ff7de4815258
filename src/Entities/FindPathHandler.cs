/*
 * Callback signature with the same shape as the standard EventHandler.
 */
using System;

namespace Minecolony.Entities
{
    public delegate void FindPathHandler(object sender, EventArgs e);
}
