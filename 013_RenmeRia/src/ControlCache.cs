/*
 * Maps id strings to controls through weak references, so cached controls can still be garbage
 * collected. One lazily created instance holds the dictionary; static Store and GetControlById
 * reach it through Instance, while GetControls and ClearControls act on that instance.
 * GetControlId reads a DOM element's id attribute and turns an empty one into null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MonoMac.WebKit;
using RenmeRia.HtmlControls;
using Utilities;

namespace RenmeRia
{
    public class ControlCache
    {
        public class WeakWrapper<T> where T : Control
        {
            WeakReference weakReference;

            public WeakWrapper(T target)
            {
                weakReference = new WeakReference(target);
            }

            public T Value
            {
                // Yields null once the target is collected, so a stored id can still return null.
                get { return (weakReference.IsAlive) ? weakReference.Target as T : null; }
            }

        }

        private Dictionary<string, WeakWrapper<Control>> controlById = new Dictionary<string, WeakWrapper<Control>>();

        static ControlCache instance = null;

        private ControlCache() { }

        public static ControlCache Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ControlCache();
                }
                return instance;
            }
        }

        public static void Store(string id, Control controlToStore)
        {
            Control item = GetControlById(id);
            // A collected earlier entry reads as null here, so only a live, different control is
            // logged; the new control replaces the entry either way.
            if (item != controlToStore && item != null)
            {
                SystemOutput.WriteLine("Dublicate id " + id + ", first item: " + item.Name);
            }
            Instance.controlById[id] = new WeakWrapper<Control>(controlToStore);
        }

        public static string GetControlId(DomElement domElement)
        {
            string id = domElement.GetAttribute("id");
            return string.IsNullOrEmpty(id) ? null : id;
        }

        public static Control GetControlById(string id)
        {
            if (!Instance.controlById.ContainsKey(id))
            {
                return null;
            }
            var wrapper = Instance.controlById[id];
            return wrapper.Value;
        }

        public IEnumerable<Control> GetControls()
        {
            // Entries whose control was collected appear as null items.
            return controlById.Select(x => x.Value.Value);
        }

        public void ClearControls()
        {
            this.controlById = new Dictionary<string, WeakWrapper<Control>>();
        }
    }
}
