/*
 * Asset that expands a source prefab hierarchy into WorldObjectData records placed around a world
 * position. Each WorldObject found in the source becomes an Exist record with a fresh id taken
 * from the supplied generator.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace alrilix.core
{
    [CMSCategoryAttribute("Blueprints")]
    [CreateAssetMenu(fileName = "Blueprint", menuName = "Dacha/blueprint")]
    public class WorldObjectBlueprint : ScriptableObject
    {
        [SerializeField]
        private string key;
        [SerializeField] 
        private GameObject source;

        public string Key { get { return key; } }
        public List<WorldObjectData> GetBlueprint(Vector3 position, IDGenerator idGen)
        {
            // Includes the root and, with the default argument, only active children. A child at
            // local (1,0,2) placed at (10,0,0) ends at (11,0,2), since localPosition is relative
            // to its direct parent. Rotation is copied from the prefab unchanged.
            List<WorldObject> wos = source.GetComponentsInChildren<WorldObject>().ToList();
            List<WorldObjectData> res = new List<WorldObjectData>();

            foreach (WorldObject wo in wos)
            {
                WorldObjectData wod = new WorldObjectData
                {
                    id = idGen.GetUniqueId(),
                    Key = wo.GetKey(),
                    CurrentState = WorldObjectData.State.Exist,
                    position = wo.transform.localPosition + position,
                    rotation = wo.transform.rotation
                };

                res.Add(wod);
            }

            return res;
        }
    }

}
