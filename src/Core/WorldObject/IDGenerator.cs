/*
 * Hands out increasing ids, starting one above the seed: a seed of 5 yields 6, then 7.
 * RegisterExistingId raises the seed so that later ids skip past any known id.
 */
namespace alrilix.core
{
    public class IDGenerator
    {
        private int currentMaxId;

        public IDGenerator(int initialMaxId)
        {
            currentMaxId = initialMaxId;
        }

        public void Destroy()
        {
        }

        public int GetUniqueId()
        {
            return ++currentMaxId;
        }

        public void RegisterExistingId(int id)
        {
            if (id > currentMaxId)
            {
                currentMaxId = id;
            }
        }
    }

}
