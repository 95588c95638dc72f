/*
 * Keeps a reusable list of game objects to hand to a RenderFrame: active counts the entries used
 * this round and total the slots ever allocated, so after Clear, Add overwrites old slots before
 * growing the list. Slots past active keep their old objects until overwritten; Purge empties the
 * list.
 */
using System.Collections.Generic;

using aldeTor.GameObjects;
using aldeTor.Assets;

namespace aldeTor.Render
{
    public class RenderQueue
    {
        private List<GameObject> queue;

        private int active;
        private int total;

        public RenderQueue()
        {
            queue = new List<GameObject>();
            total = 0;
            active = 0;
        }

        public void Add(GameObject obj)
        {
            if (active < total)
            {
                queue[active] = obj;
                active++;
            }
            else
            {
                queue.Add(obj);
                active++;
                total++;
            }
        }

        public void Clear()
        {
            active = 0;
        }

        public void Purge()
        {
            active = 0;
            total = 0;
            queue.Clear();
        }

        public void AddToRenderFrame(RenderFrame frame)
        {
            int i, count;
            count = active;
            for (i=0;i<count;i++)
            {
                frame.Add(queue[i]);
            }
        }
    }
}
