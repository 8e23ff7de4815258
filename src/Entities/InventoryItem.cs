/*
 * Holds one inventory slot's item type, count, index, selection flag and entity, plus the nodes
 * that draw it. The constructor calls Initialize, which puts a draw node under Node and builds a
 * count label that UpdateLabel fills from Count.
 */
using System;
using CocosSharp;
using Minecolony.Utils;

namespace Minecolony.Entities
{
    [Serializable]
    public class InventoryItem
    {
        [NonSerialized]
        CCNode node;

        public CCNode Node
        {
            // The node is made on first read, so Node is never null, even when the non-serialized
            // field was left unset.
            get
            {
                if (node == null)
                    node = new CCNode();
                return node;
            }
        }

        public GameEntity Entity { get; set; }

        public string ItemType { get; set; }

        public int Count { get; set; }

        public int Index { get; internal set; }

        public bool IsSelected;

        [NonSerialized]
        public CCDrawNode DrawNode;

        [NonSerialized]
        public CCLabel ItmCountLabel;

        public InventoryItem()
        {
            Initialize();
        }

        public void Initialize()
        {
            DrawNode = new CCDrawNode();
            Node.AddChild(DrawNode);
            ItmCountLabel = MC.Curr.GetLabel("", 30);
            ItmCountLabel.IsAntialiased = true;
        }

        public void UpdateLabel()
        {
            // A single item shows no number: Count 3 shows "3", while Count 1 or 0 shows empty
            // text.
            if (Count > 1)
            {
                ItmCountLabel.Text = Count.ToString();
            }
            else
            {
                ItmCountLabel.Text = "";
            }
        }


        internal InventoryItem Clone()
        {
            return ObjectCopier.Clone(this);
        }
    }
}
