/*
 * Casts a ray from the mouse into contextLayers. When the hit object carries an IHandVisitable
 * component, it maps the hit's layer name to a use context. Init must run first, since it builds
 * the contexts the mapping returns.
 */
using alrilix.economy;
using alrilix.core;
using KinematicCharacterController.Examples;
using UnityEngine;

namespace alrilix.game
{
    public class Hand : MonoBehaviour
    {
        [SerializeField]
        private LayerMask contextLayers;
        private TerrainContext terrainContext;
        private LootContext lootContext;
        private RaycastHit hit;
        private UseContext currentContext;
        private UseContext previousContext;
        private IHandVisitable currentVisitable;
        public void Init(ExamplePlayer player, TerrainWorld terrain)
        {
            this.terrainContext = new TerrainContext() { amount = 1, brushSize = 1, terrain = terrain};
            // The loot context's player is the ExamplePlayer on this same GameObject, not the
            // player argument.
            this.lootContext = new LootContext() { player = this.GetComponent<ExamplePlayer>() };
        }
        public void UpdateContext()
        {
            // The ray reaches 100 units and stores its result in the hit field, which
            // GetContextByLayer reads.
            if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out this.hit, 100, contextLayers))
            {
                if (this.hit.collider.gameObject.TryGetComponent<IHandVisitable>(out var visitable))
                    this.GetContextByLayer(this.hit.collider.gameObject.layer);
            }
        }
        UseContext GetContextByLayer(int layer)
        {
            // The layer is read from the stored hit rather than the layer argument. "Terrain"
            // yields the terrain context, and every other name, "Loot" included, yields null.
            string name = LayerMask.LayerToName(this.hit.collider.gameObject.layer);
            switch (name)
            {
                case "Terrain":
                    return terrainContext;
                case "Loot":
                    break;
            }
            return null;
        }

        private void Accept(IHandVisitable handVisitable)
        {
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (collision.gameObject.TryGetComponent<IHandVisitable>(out var visitable))
            {
            }

        }
        private void OnTriggerExit2D(Collider2D collision)
        {
            if (collision.gameObject.TryGetComponent<IHandVisitable>(out var visitable))
            {
            }
        }
        private void LookUnderneath()
        {
        }
    }
}
