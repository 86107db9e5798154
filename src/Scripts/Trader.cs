/*
 * An NPC whose visit starts the DialogueManager on the same GameObject.
 */
using KinematicCharacterController.Examples;
using alrilix.core;
using alrilix.economy;
using alrilix.yarn;
using UnityEngine;

namespace alrilix.game
{
    public class Trader : NPC
    {


        public override void Visit()
        {
            this.GetComponent<DialogueManager>().Run();
        }
    }
}
