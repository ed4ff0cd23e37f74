/*
 * Clears surrogate keys across an object graph.
 */
using RENLEREN.Common.Helpers;

namespace RENLEREN.Common.Types
{
    public static class SurrogateKeyCleaner
    {
        public static void CascadeClear(object targetObj)
        {
            // CascadeClear gives ObjectProcessor a callback that sets ID to 0 on any visited
            // ISurrogateKey; ObjectProcessor decides which objects are visited.
            ObjectProcessor processor = new ObjectProcessor((obj) =>
            {
                if (obj is ISurrogateKey) ((ISurrogateKey)obj).ID = 0;
            });

            processor.Process(targetObj);
        }
    }
}
