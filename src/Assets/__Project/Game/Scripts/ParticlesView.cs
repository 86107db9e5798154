/*
 * Places a particle view at the position in its data and destroys it two seconds later.
 */
using alrilix.core;
using UnityEngine;

namespace alrilix.game
{
    public class ParticlesView : core.View
    {
        public override void Init(core.WorldObject worldObject, core.WorldObjectData data)
        {
            transform.position = data.position.Value;
            Destroy(gameObject, 2f);
        }
    }
}
