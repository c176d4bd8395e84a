using System;
using System.Collections.Generic;

namespace RALROZA.Utility
{
    /// <summary>
    /// A simple utility class to provide forward and backward navigation in lists.
    /// Similar to a browser history system.
    /// </summary>
    /// <typeparam name="T">Any type is allowed</typeparam>
    public class DualStack<T>
    {
        /// <summary>
        /// Holds a collection of items in the backward direction.
        /// </summary>
        private Stack<T> backStack;

        /// <summary>
        /// Holds a collection of items in the forward direction.
        /// </summary>
        private Stack<T> forwardStack;


        /// <summary>
        /// Retrieves the currently selected item.
        /// </summary>
        public T CurrentItem { get; private set; }


        /// <summary>
        /// Initializes a new instance of the DualStack class.
        /// </summary>
        public DualStack()
        {
            this.backStack = new Stack<T>();
            this.forwardStack = new Stack<T>();
            this.CurrentItem = default(T);
        }


        /// <summary>
        /// Clears the current dual stack. Also sets CurrentItem to default.
        /// </summary>
        public void Clear()
        {
            this.backStack.Clear();
            this.forwardStack.Clear();
            this.CurrentItem = default(T);
        }


        /// <summary>
        /// Moves a level back in the backstack.
        /// </summary>
        /// <returns>CurrentItem after the move.</returns>
        public T GoBack()
        {
            if (this.backStack.Count == 0 || object.Equals(this.CurrentItem, default(T)))
            {
                return default(T);
            }

            this.forwardStack.Push(this.CurrentItem);
            this.CurrentItem = this.backStack.Pop();

            return this.CurrentItem;
        }


        /// <summary>
        /// Moves a level forward in the stack.
        /// </summary>
        /// <returns>CurrentItem after the move.</returns>
        public T GoForward()
        {
            if (this.forwardStack.Count == 0)
            {
                return default(T);
            }

            this.backStack.Push(this.CurrentItem);
            this.CurrentItem = this.forwardStack.Pop();

            return this.CurrentItem;
        }


        /// <summary>
        /// Adds an item to the current stack.
        /// </summary>
        /// <param name="item">Item to add.</param>
        public void Add(T item)
        {
            if (!object.Equals(this.CurrentItem, default(T)))
            {
                this.backStack.Push(this.CurrentItem);
            }

            this.forwardStack.Clear();

            this.CurrentItem = item;
        }


        /// <summary>
        /// Retrieves the items used in this stack.
        /// </summary>
        /// <returns>An enumberable list</returns>
        public IEnumerable<T> GetItems()
        {
            List<T> items = new List<T>();

            if (this.forwardStack != null)
            {
                foreach (var i in this.forwardStack)
                {
                    items.Insert(0, i);
                }
            }

            if (!object.Equals(this.CurrentItem, default(T)))
            {
                items.Add(this.CurrentItem);
            }

            foreach (var i in this.backStack)
            {
                items.Add(i);
            }

            return items;
        }


        /// <summary>
        /// Returns a true value if the stack contains backitems
        /// </summary>
        /// <returns>true if there are backitems, false if there are no items</returns>
        public bool HasBackItems()
        {
            return this.backStack.Count > 0;
        }


        /// <summary>
        /// Returns a true value if the stack contains forwarditems
        /// </summary>
        /// <returns>true if there are forwarditems, false if there are no items</returns>
        public bool HasForwardItems()
        {
            return this.forwardStack.Count > 0;
        }


        /// <summary>
        /// Doesn't change the current item - Peeks at the current item.
        /// </summary>
        /// <returns>The current item</returns>
        public T Peek()
        {
            return this.CurrentItem;
        }
    }
}
