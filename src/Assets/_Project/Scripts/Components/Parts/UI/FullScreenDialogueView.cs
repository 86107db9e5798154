/*
 * Presents Yarn dialogue on a full-screen canvas that is shown when dialogue starts and hidden,
 * with any portrait removed, when it ends. Lines are typed out one character at a time, options
 * become buttons whose first click decides the result, and a "portrait" Yarn command places a
 * prefab at a named anchor. Awake publishes the component in a static field and builds the name
 * lookups. Screen clicks become hurry-up or next-line events that a listener forwards to the
 * runner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Yarn;
using Yarn.Unity;

namespace alrilix.ui
{
    public class FullScreenDialogueView : DialoguePresenterBase
    {
        public static FullScreenDialogueView instance;
        public event System.Action OnHurryUpRequest;
        public event System.Action OnNextLineRequest;

        [SerializeField] private GameObject optionView;
        [SerializeField] private TextMeshProUGUI textField;
        [SerializeField] private TextMeshProUGUI nameField;
        [Header("UI Prefabs")]
        [SerializeField] private List<GameObject> portraitPrefabs = new List<GameObject>();

        private LineCancellationToken? currentToken;
        [SerializeField] private List<Transform> anchors;
        private Dictionary<string, GameObject> portraits;
        private Dictionary<string, Transform> anchorsMap;
        private GameObject currentPortrait;

        /// <summary>
        /// A first click during a line asks to hurry it, and once hurry-up has been requested the
        /// next click asks for the next line. With no line running nothing is raised.
        /// </summary>
        public void OnClick()
        {
            if (currentToken?.HurryUpToken.IsCancellationRequested == true) OnNextLineRequest?.Invoke();
            else if (currentToken != null) OnHurryUpRequest?.Invoke();
        }

        public void Init()
        {
            instance = this;
            GetComponent<Canvas>().enabled = false;
            BuildPortraits();
        }

        /// <summary>
        /// Replaces any shown portrait; an unknown portrait or anchor key makes the dictionary
        /// lookup throw KeyNotFoundException.
        /// </summary>
        [YarnCommand("portrait")]
        public void SetPortrait(string key, string anchorKey)
        {
            if (currentPortrait != null)
            {
                Destroy(currentPortrait);
            }

            var anchor = anchorsMap[anchorKey];

            var prefab = portraits[key];
            var instance = Instantiate(prefab, anchor);
            currentPortrait = instance;
        }

        private void ClearPortraits()
        {
            if (currentPortrait != null)
            {
                Destroy(currentPortrait);
            }
        }

        private void BuildPortraits()
        {
            // Both maps are keyed by GameObject name, so two prefabs or two anchors with the same
            // name make ToDictionary throw.
            portraits = this.portraitPrefabs.ToDictionary(a => a.name);
            anchorsMap = anchors.ToDictionary(a => a.name, a =>  a.transform);
        }


        private void Awake()
        {
            Init();
        }

        public override YarnTask OnDialogueStartedAsync()
        {
            GetComponent<Canvas>().enabled = true;

            return YarnTask.CompletedTask;
        }

        public override YarnTask OnDialogueCompleteAsync()
        {
            GetComponent<Canvas>().enabled = false;
            ClearPortraits();

            return YarnTask.CompletedTask;
        }

        public override async YarnTask RunLineAsync(LocalizedLine line, LineCancellationToken token)
        {
            currentToken = token;

            nameField.text = line.CharacterName ?? string.Empty;
            textField.text = string.Empty;
            var input = line.TextWithoutCharacterName.Text;
            
            // Each character waits 10 ms, so a 50-character line types out in roughly half a
            // second; a hurry-up request cancels the wait and ends the loop early.
            foreach (var c in input)
            {
                textField.text += c;
                await YarnTask.Delay(10, token.HurryUpToken).SuppressCancellationThrow();
                if (token.HurryUpToken.IsCancellationRequested) break;
            }
            // Writes the full text in case typing was cut short, then holds for 2 s unless a
            // next-line request cancels the wait.
            textField.text = line.TextWithoutCharacterName.Text;
            await YarnTask.Delay(2000, token.NextLineToken).SuppressCancellationThrow();

            currentToken = null;
        }

        public override async YarnTask<DialogueOption> RunOptionsAsync(DialogueOption[] dialogueOptions,
            CancellationToken cancellationToken)
        {
            textField.text = string.Empty;
            nameField.text = string.Empty;

            var completionSource = new YarnTaskCompletionSource<DialogueOption>();
            // Cancellation resolves the choice as null; TrySetResult lets only the first click or
            // cancellation set the result.
            cancellationToken.Register(() => completionSource.TrySetResult(null));
            var optionButtons = new List<DialogueOptionButton>();

            foreach (var option in dialogueOptions)
            {
                // Unavailable options get no button.
                if (option.IsAvailable)
                {
                    var optionInstance = Instantiate(optionView, GetComponentInChildren<LayoutGroup>().transform)
                        .GetComponent<DialogueOptionButton>();
                    optionInstance.SetText(option.Line.Text.Text);
                    optionInstance.OnClick = () => { completionSource.TrySetResult(option); };
                    optionButtons.Add(optionInstance);
                }
            }

            var completedTask = await completionSource.Task;

            // Removes every button created for this prompt once a result exists.
            foreach (var optionButton in optionButtons)
            {
                optionButton.Terminate();
            }

            return completedTask;
        }
    }
}
