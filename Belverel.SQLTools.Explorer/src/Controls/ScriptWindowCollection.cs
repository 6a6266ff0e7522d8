/*
 * Keeps the open script windows in a list whose titles are unique when case is ignored. It tracks
 * which window is active through each window's ActiveWindow flag.
 */
using System;
using System.Collections;

namespace Belverel.SQLTools.Controls
{
    public class ScriptWindowCollection : CollectionBase
    {
        public ScriptWindow this[int index]
        {
            get
            {
                return (ScriptWindow)this.List[index];
            }
        }
        public ScriptWindow this[Guid id]
        {
            get
            {
                foreach (ScriptWindow window in this.List)
                {
                    if (window.ID == id) return window;
                }
                return null;
            }
        }
        public ScriptWindowCollection() { }

        public void Add(ScriptWindow w)
        {
            // A window whose title matches an existing one, ignoring case, is quietly not added.
            if (!this.Exists(w.Title))
            {
                this.List.Add(w);
            }
        }

        public void Remove(ScriptWindow w)
        {
            try
            {
                // Exists matches by title, but List.Remove matches by reference. A same-titled
                // window that is not in the list makes CollectionBase throw, and the empty catch
                // swallows that.
                if (this.Exists(w.Title)) this.List.Remove(w);
            }
            catch { }
        }

        public void SetActiveWindow(ScriptWindow window)
        {
            foreach (ScriptWindow window2 in this.List)
            {
                // Clears every other flag, so at most one window ends up active. Passing null, or
                // a window not in the list, leaves none active.
                window2.ActiveWindow = window2 == window;
            }
        }

        public ScriptWindow GetActiveWindow()
        {
            foreach (ScriptWindow window in this.List)
            {
                // Returns the first flagged window, because the public ActiveWindow setter can
                // flag several.
                if (window.ActiveWindow) return window;
            }
            return null;
        }

        public bool Exists(string title)
        {
            foreach (ScriptWindow t in List)
            {
                if (string.Compare(t.Title, title, true) == 0) return true;
            }
            return false;
        }
    }
}
