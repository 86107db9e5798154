/*
 * Grows a planted object by one iteration per in-game hour. Once the iteration reaches growTime,
 * it removes the object and creates the resulting loot object at the same position. Grow states
 * are mapped by iteration so that reaching a listed value raises a grow-state change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using alrilix.core;
using UnityEngine;

namespace alrilix.game
{
    [CMSCategoryAttribute("Plant")]
    public class Plant : WorldObject
    {
        [SerializeField] private int growTime;
        [CMSKey("Loot")]
        [SerializeField] private string resultPlant;
        [SerializeField] private List<GrowState> growStates;
        /// <summary>
        /// Keyed by GrowState.iteration; ToDictionary throws if two grow states share an iteration.
        /// </summary>
        private Dictionary<int, GrowState> growStatesMap = new Dictionary<int, GrowState>();
        public Dictionary<int, GrowState> GrowStatesMap => this.growStatesMap;
        public event Action<GrowState> OnGrowStateChanged;
        protected override void OnIterationChanged(int oldValue, int newValue)
        {
            base.OnIterationChanged(oldValue, newValue);

            // Iterations with no listed grow state raise nothing.
            if (growStatesMap.TryGetValue(newValue, out var growState))
            {
                OnGrowStateChanged?.Invoke(growState);
            }
        }
        public override void OnStartClient()
        {
            base.OnStartClient();
            // The client sorts the list before building the map, while Init builds the map without
            // sorting.
            this.growStates.Sort((a, b) => a.iteration.CompareTo(b.iteration));
            this.growStatesMap = this.growStates.ToDictionary(g => g.iteration);
        }
        public override void Init(WorldObjectData objectData)
        {
            base.Init(objectData);
            this.growStatesMap = this.growStates.ToDictionary(g => g.iteration);
            SunPositionController.instance.OnHourPassed += OnHourPassed;
        }

        private void OnHourPassed()
        {
            this.iteration = this.iteration + 1;
            // Example: with growTime 3, the third hour sets iteration to 3 and triggers the swap.
            // The old object is terminated before the new one is created.
            if (iteration >= growTime)
            {
                this.Terminate();
                IWorldManager.instance.Create(new WorldObjectData() { Key = resultPlant, position = this.transform.position });
            }
        }
        void SetView(int iteration)
        {
            if (this.growStatesMap.ContainsKey(iteration))
            {
                // A listed iteration also switches the view to that grow state's viewKey. Other
                // iterations report only the iteration number.
                this.CallStateChanged(new WorldObjectData() { iteration = iteration, View = new ViewPrefabEntry(this.growStatesMap[iteration].viewKey) });
            }
            else
            {
                this.CallStateChanged(new WorldObjectData() { iteration = iteration });
            }
        }
        private void OnDestroy()
        {
            if (SunPositionController.instance != null)
                SunPositionController.instance.OnHourPassed -= OnHourPassed;
        }


    }
}
