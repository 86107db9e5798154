/*
 * Animates a hero from state updates: an update carrying a position restarts the speed parameter
 * at 1, and a non-zero direction turns the model to face it.
 */
using alrilix.core;
using UnityEngine;
using static Unity.Mathematics.math;

namespace alrilix {
public class HeroView:View {
    private float speed=1;
    private Animator animator;

    public override void Init (WorldObject worldObject, WorldObjectData data) {
        animator=GetComponent<Animator>();
        base.Init (worldObject,data);
    }

    protected override void StateChangedHandler (int id, WorldObjectData data) {
        if(data.position!=null){
            speed=1;
        }
        if(data.direction!=null&&data.direction!=Vector3.zero){
            var d=data.direction.Value;
            transform.rotation=Quaternion.LookRotation(d,Vector3.up);
        }
    }
    private void Update(){
        if(animator==null)return;
        animator.SetFloat("speed",speed);
        // Speed falls by 5 per second, so with no new position it goes from 1 to 0 in 0.2 seconds.
        speed-=Time.deltaTime*5;
        speed=clamp(speed,0,1);
    }
}
}
