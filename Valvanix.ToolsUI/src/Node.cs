/*
 * Named tree node whose children point back to it through Parent. Add and Insert set Parent, and
 * the removal methods clear it. Names need not be unique, so lookups return the first match by
 * ordinal, case-sensitive comparison.
 */
using System.Collections.Generic;
using System.Linq;

namespace Valvanix.ToolsUI
{
    public class Node
    {
        public string Name;
        public Node Parent;
        public List<Node> Children = new List<Node>();

        public void Add(Node child)
        {
            Children.Add(child);
            child.Parent = this;
        }

        public void Insert(int index, Node child)
        {
            Children.Insert(index, child);
            child.Parent = this;
        }

        public int IndexOf(string name)
        {
            // Returns -1 when no direct child has the name.
            return Children.FindIndex(n => n.Name == name);
        }

        public void RemoveAt(int index)
        {
            // Parent is cleared so the detached node no longer points into this tree.
            Children[index].Parent = null;
            Children.RemoveAt(index);
        }

        public bool Remove(string name)
        {
            var idx = Children.FindIndex(n => n.Name == name);
            if (idx < 0)
                return false;

            Children[idx].Parent = null;
            Children.RemoveAt(idx);
            return true;
        }

        public bool Remove(Node child)
        {
            var idx = Children.IndexOf(child);
            if (idx < 0)
                return false;

            Children[idx].Parent = null;
            Children.RemoveAt(idx);
            return true;
        }

        public Node Find(string name)
        {
            return Children.FirstOrDefault(child => child.Name == name);
        }

        /// <summary>
        /// Checks all direct children first, then searches each child's subtree fully, in order,
        /// before trying the next child. The node itself is never compared.
        /// </summary>
        public Node FindInAll(string name)
        {
            var f = Find(name);
            if (f != null)
                return f;

            foreach (var n in Children)
            {
                f = n.FindInAll(name);
                if (f != null)
                    return f;
            }

            return null;
        }
    }
}
