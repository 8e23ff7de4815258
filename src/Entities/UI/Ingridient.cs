/*
 * Describes one recipe requirement: entity type, needed count and a match flag.
 */
using System;
using Minecolony.Entities.GameEntities;

namespace Minecolony.Entities.UI
{
    public class Ingridient
    {
        #region Auto-props

        public bool Checked;
        public Type EntityType;
        public int Count;

        #endregion
    }
}
