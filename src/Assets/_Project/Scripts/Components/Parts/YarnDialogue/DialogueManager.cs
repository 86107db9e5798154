/*
 * Connects the DialogueRunner on the same GameObject to the shared FullScreenDialogueView and the
 * game's VariableStorage, and starts the configured node on request. Start takes the "ru"
 * localization as base, makes the full-screen view the only presenter, and forwards its hurry-up
 * and next-line requests to the runner. Start relies on that view's static instance being set
 * already. A marker bubble is shown or hidden whenever the variable storage reports a change.
 */
using System.Collections.Generic;
using alrilix.core;
using alrilix.ui;
using UnityEngine;
using Yarn;
using Yarn.Unity;
using YarnProject = Yarn.Unity.YarnProject;

namespace alrilix.yarn
{
    public class DialogueManager : MonoBehaviour
    {
        private DialogueRunner dialogueRunner;
        [SerializeField] private string startNode;
        [SerializeField] private List<string> keysForDialogue;
        [SerializeField] private GameObject bubble;


        private void Start()
        {
            dialogueRunner = GetComponent<DialogueRunner>();

            YarnProject project = dialogueRunner.YarnProject;
            dialogueRunner.YarnProject.baseLocalization = project.GetLocalization("ru");
            dialogueRunner.VariableStorage = alrilix.core.VariableStorage.instance;
            dialogueRunner.DialoguePresenters = new List<FullScreenDialogueView> { FullScreenDialogueView.instance };
            
            FullScreenDialogueView.instance.OnHurryUpRequest += HurryUpRequestHandler;
            FullScreenDialogueView.instance.OnNextLineRequest += NextLineRequestHandler;
            alrilix.core.VariableStorage.instance.OnDataChanged += VariableStoreDataChangedHandler;
            SetBubble();
        }

        private void VariableStoreDataChangedHandler(VariableStorageData obj)
        {
            SetBubble();
        }

        /// <summary>
        /// The bubble stays visible until every listed key reads true. The loop stops at the first
        /// false, so with keys a = true and b = false it ends false and the bubble is shown. An
        /// empty key list hides the bubble and unsubscribes, so it is never re-evaluated.
        /// </summary>
        private void SetBubble()
        {
            if(bubble == null) return;
            if (keysForDialogue.Count == 0)
            {
                bubble.SetActive(false);
                alrilix.core.VariableStorage.instance.OnDataChanged -= VariableStoreDataChangedHandler;
                return;
            }

            bool result = false;

            foreach (var key in keysForDialogue)
            {
                alrilix.core.VariableStorage.instance.TryGetValue(key, out result);
                if(result == false) break;
            }
            
            bubble.SetActive(!result);
        }

        private void HurryUpRequestHandler()
        {
            dialogueRunner.RequestHurryUpLine();
        }

        private void NextLineRequestHandler()
        {
            dialogueRunner.RequestNextLine();
        }

        public void Run()
        {
            dialogueRunner.StartDialogue(startNode);
        }

        private void Update()
        {
        }

        public void Visit()
        {
            dialogueRunner.StartDialogue(startNode);
        }
    }
}
