using System.Collections;
using System.Collections.Generic;
using PrimeTween;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UnityEngine.UIElements;

/// <summary>
/// Drives the tutorial from the inspector list of steps; each step may move Cross, toggle arrows
/// and play several localized lines, advanced by a click or TutorialSubmit once a line is fully
/// written.
/// </summary>
public class TutorialManager : MonoBehaviour
{
    [SerializeField] private Texture2D firstPuzzle;
    [SerializeField] private Transform arrowParent;
    [SerializeField] private Transform dialogueBoxTransform;
    [SerializeField] private Transform dialogueArrowTransofrm;
    [SerializeField] private TextMeshProUGUI dialogueText;
    [SerializeField] private Animator crossBoyAnimator;
    [SerializeField] private RectTransform crossBoyRectTransform;
    [SerializeField] private ParticleSystem disappearBurst;
    [SerializeField] private ParticleSystem trail;
    //Get the cache Transform to reset the boxDailog as child and make is invisible
    [SerializeField] private Transform invisibleCache;
    //Get the TutorialSetps info
    [SerializeField] private List<TutorialStep> tutorialSteps;
    /// <summary>
    /// One tutorial step. closeDialogue decides whether the step ends by hiding Cross and waiting
    /// for an outside call to LoadTutorialStep, or chains straight into the next step.
    /// </summary>
    [System.Serializable]
    public struct TutorialStep{
        public bool closeDialogue;
        public Vector2 crossPos;
        public List<LocalizedString> dialogueList;
        public List<GameObject> arrowsToActivate;
        public List<GameObject> arrowsToDesactivate;
    }
    //Write a dialogue letter after letter for a custom duration
    [SerializeField] private float textWritingDuration = 1f;
    //The index of the current tutorial step
    private int tutorialStepIndex;
    //The index of the current tutorial step's dialogue step
    private int tutorialStepDialogueIndex;
    //Track if Cross is speaking or not
    private bool isSpeaking;
    //The target dialougue to say by the cross
    private string targetDialogueText = string.Empty;
    //The target dialougue to say by the cross without the text mesh formatting
    private string targetDialogueTextWithoutTextMeshExtra = string.Empty;
    //Record the time at the beginning of a dialogue to monitor its display
    private float startTime;
    //Prevent the input of when a dialogue is skipped
    private bool clickPressed = true;

    //To disable or enable the PlayerInput hodling the input
    private PlayerInput playerInput;
    /// <summary>
    /// Kept here so the boss of the tutorial puzzle can read its HP through GetTutorialBossHP.
    /// </summary>
    [SerializeField] private int tutorialBossHP = 30;

    /// <summary>
    /// Starts hidden: dialogue box scaled to zero, Cross in its Disappear state and the
    /// tutorial-only input off, so normal menu input works until a step opens a dialogue.
    /// </summary>
    private void Awake() {
        playerInput = FindFirstObjectByType<PlayerInput>();
        invisibleCache.gameObject.SetActive(false);
        SetTutorialPlayerInput(false);
        isSpeaking = false;
        dialogueBoxTransform.localScale = Vector2.zero;
        crossBoyAnimator.SetTrigger("Disappear");
        trail.Stop();
    } 
    /**
    * Start the tutorial by initializing the tuptorialStepIndex to 0 to not start at the middle of it
    **/
    public void StartTutorial() {
        // Only the step index is reset; tutorialStepDialogueIndex is assumed to be 0 already,
        // which holds after any step that finished through the closing branch.
        tutorialStepIndex = 0;
        LoadTutorialStep();
    }
    /**
    * Getter to get the firstPuzzle 
    **/
    public Texture2D GetFirstPuzzle() {
        return firstPuzzle;
    }
    /**
    * Getter to get the tutorialBossHP 
    **/
    public int GetTutorialBossHP() {
        return tutorialBossHP;
    }

    /**
    * The main function of the TutorialManager, takes the data in each tutorialStep in the inspector
    * Display arrow, call the Cross boy, open a dialogue box and make the Cross speak with the right animation
    **/
    public void LoadTutorialStep() {
        //Chek if the tutorial step is valid
        if(tutorialStepIndex < tutorialSteps.Count) {
            //Only do it at the beginnig of the step no the dialogue step
            if(tutorialStepDialogueIndex == 0) {
                //Activate the arrows of the tutorial step
                foreach (GameObject arrow in tutorialSteps[tutorialStepIndex].arrowsToActivate) {
                    // Activated arrows whose grandparent is arrowParent get the looping wiggle;
                    // others are simply shown.
                    arrow.SetActive(true);
                    //If the arrow is in the famous arrowParent do the little wiggle coroutine
                    if(arrow.transform.parent.parent == arrowParent) {
                        // The wiggle coroutine restarts itself while the arrow stays active, so
                        // deactivating it later in arrowsToDesactivate ends the loop after the
                        // current half-second pair.
                        StartCoroutine(ArrowWiggle(arrow));
                    }
                }
                //Desactivate the arrows of the tutorial step
                foreach (GameObject arrow in tutorialSteps[tutorialStepIndex].arrowsToDesactivate) {
                    arrow.SetActive(false);
                }
                //Use a tween smooth the Cross movement to its target position
                Tween.Custom(crossBoyRectTransform.anchoredPosition, tutorialSteps[tutorialStepIndex].crossPos, 1f, val => crossBoyRectTransform.anchoredPosition = val, Ease.InOutQuad, 1, CycleMode.Restart);
            }
            //If the dialogue is not open and contain dialogue
            if(isSpeaking == false && tutorialSteps[tutorialStepIndex].dialogueList.Count > 0) {
                // First line of a step with dialogue: shows Cross and the box and switches to
                // tutorial input before writing line 0.
                Appear();
                LoadDialogueText(0);
            }
            //Check if the dialogue is already open or if the dialogue is fully written
            else if(isSpeaking == true && tutorialStepDialogueIndex < tutorialSteps[tutorialStepIndex].dialogueList.Count) {
                // Later lines of the same step reuse the open box; LoadDialogueText increments the
                // dialogue index.
                LoadDialogueText(tutorialStepDialogueIndex);
            }
            //Skip to the next step if the tutorial step dont have any dialogue
            else {
                //Disapear the dialogue box
                if(tutorialSteps[tutorialStepIndex].closeDialogue == true) {
                    // Closing step: the index advances but the next step is not loaded, so
                    // something outside must call LoadTutorialStep to continue.
                    Disappear();
                    tutorialStepIndex++;
                    tutorialStepDialogueIndex = 0;
                }
                //Directly goes to the next tutorial step
                else {
                    tutorialStepIndex++;
                    tutorialStepDialogueIndex = 0;
                    // Recursive advance for steps with no dialogue left and no close; stops
                    // silently once the index passes the last step.
                    LoadTutorialStep();
                }
            }
        }
    }
    /**
    * Getter to get the tutorialStepIndex
    **/
    public int GetTutorialStepIndex() {
        return tutorialStepIndex;
    }

    /**
    * Function to set True or False the PlayerInput of the current scene
    * It Set an action map and disable the other ones
    **/
    void SetTutorialPlayerInput(bool active) {
        // While a dialogue is open only TutorialSubmit is live, so the menu navigation and face
        // buttons cannot act behind the tutorial.
        if(active == true) {
            playerInput.actions["Navigate"].Disable();
            playerInput.actions["Submit"].Disable();
            playerInput.actions["Start"].Disable();
            playerInput.actions["B"].Disable();
            playerInput.actions["X"].Disable();
            playerInput.actions["Y"].Disable();
            playerInput.actions["TutorialSubmit"].Enable();
        }
        else {
            playerInput.actions["Navigate"].Enable();
            playerInput.actions["Submit"].Enable();
            playerInput.actions["Start"].Enable();
            playerInput.actions["B"].Enable();
            playerInput.actions["X"].Enable();
            playerInput.actions["Y"].Enable();
            playerInput.actions["TutorialSubmit"].Disable();
        }
    }

    /**
    * Localized the tutorial string for the input matter (mouse or controller)
    **/
    private LocalizedString GetSmartLocalizedString(LocalizedString localizedString) {
        // Default sprites are the mouse ones; the controller check swaps them so the localized
        // text names the right button.
        string idLeftClick = "<sprite name=\"Controls_Mouse_LeftClick\">";
        string idRightClick = "<sprite name=\"Controls_Mouse_RightClick\">";
        if(ManageOnlyController.IsControllerActive() == true) {
            idLeftClick = "<sprite name=\"SteamDeck_Controls_A\">";
            idRightClick = "<sprite name=\"SteamDeck_Controls_X\">";
        }
        // A fresh LocalizedString is built from the same table and entry so the leftClick and
        // rightClick variables are not added to the serialized one in the step list.
        LocalizedString tutorialString = new LocalizedString(localizedString.TableReference, localizedString.TableEntryReference);
        tutorialString.Add("leftClick", new UnityEngine.Localization.SmartFormat.PersistentVariables.StringVariable{Value = idLeftClick});
        tutorialString.Add("rightClick", new UnityEngine.Localization.SmartFormat.PersistentVariables.StringVariable{Value = idRightClick});
        return tutorialString;
    }

    /**
    * Start a little dance when an arrow is actived
    **/
    IEnumerator ArrowWiggle(GameObject arrow) {
        //Get the rect transform of the arrow to do a tween change his anchored position
        RectTransform arrowRectTransform = arrow.GetComponent<RectTransform>();
        //Get the euler angle and convert the euler angle direction into a comprehensible vector direction
        float euler = arrow.transform.eulerAngles.z * Mathf.Deg2Rad;
        // Adding PI reverses the arrow's facing direction; e.g. an arrow at 0° moves toward (-1,
        // 0), 5 units away, then back.
        Vector2 tweenMove = new Vector2(Mathf.Cos(euler + Mathf.PI), Mathf.Sin(euler + Mathf.PI));
        Vector2 arrowAnchoredPos = arrowRectTransform.anchoredPosition;
        //Tween the arrow by a small forward and backward
        Tween.Custom(arrowAnchoredPos, arrowAnchoredPos + tweenMove * 5, 0.5f, val => arrowRectTransform.anchoredPosition = val, Ease.InOutQuad, 1, CycleMode.Restart);
        // Waits match the 0.5 s tweens so the return tween starts from where the first ended.
        yield return new WaitForSeconds(0.5f);
        Tween.Custom(arrowAnchoredPos + tweenMove * 5, arrowAnchoredPos, 0.5f, val => arrowRectTransform.anchoredPosition = val, Ease.InOutQuad, 1, CycleMode.Restart);
        yield return new WaitForSeconds(0.5f);
        //Check if the arrow is still active if it is loop the dance
        if(arrow.activeSelf == true) {
            StartCoroutine(ArrowWiggle(arrow));
        }
    }

    /**
    * Load the dialogue by starting the writing process and launch the cross speaking animation
    **/
    void LoadDialogueText(int index) {
        //Set the starter time
        startTime = Time.time;
        //Start the cross talking animation
        crossBoyAnimator.SetTrigger("Swing");
        //Set the target text with the good Localization
        targetDialogueText = GetSmartLocalizedString(tutorialSteps[tutorialStepIndex].dialogueList[index]).GetLocalizedString();
        //Get the target text without TextMeshPro feature to split the string char by char
        targetDialogueTextWithoutTextMeshExtra = TextWithoutTextMeshProFeature(targetDialogueText);
        // Advanced here so the next LoadTutorialStep call sees how many lines of the step have
        // already been shown.
        tutorialStepDialogueIndex++;
    }
    /**
    * Fonction to disappear the dialogue box and the Cross boy
    **/
    void Disappear() {
        //Set the dialogue and the cross boy box invisible
        invisibleCache.gameObject.SetActive(false);
        //Set the keyboards input back on
        SetTutorialPlayerInput(false);
        // Restores menu input and clears isSpeaking, which makes Update blank the text and stop
        // reading clicks.
        disappearBurst.Play();
        isSpeaking = false;
        //Make the dialogue box disappear with tween
        Tween.Scale(dialogueBoxTransform, Vector2.one, Vector2.zero, 0.5f, Ease.InOutQuad, 1, CycleMode.Restart);
        crossBoyAnimator.SetTrigger("Disappear");
        trail.Stop();
        SoundManager.Instance.PlaySound2D("TutorialCross_Leave");
    }
    /**
    * Function to appear the dialogue box and the Cross boy
    **/
    void Appear() {
        // Set first so LoadTutorialStep's following call to LoadDialogueText and Update treat the
        // dialogue as open.
        isSpeaking = true;
        //Set the dialogue and the cross bot[ visible
        invisibleCache.gameObject.SetActive(true);
        //Disable the keyboard and controller input
        SetTutorialPlayerInput(true);
        //Make the dialogue box appear with tween
        Tween.Scale(dialogueBoxTransform, Vector2.zero, Vector2.one, 0.5f, Ease.InOutQuad, 1, CycleMode.Restart);
        Tween.Scale(crossBoyRectTransform, Vector2.zero, Vector2.one, 0.5f, Ease.InOutQuad, 1, CycleMode.Restart);
        crossBoyAnimator.SetTrigger("Appear");
        trail.Play();
        SoundManager.Instance.PlaySound2D("TutorialCross_Appear");
    }
    /**
    * Fonction to set the activation of the dialogue end arrow
    **/
    void SetArrowActive(bool active) {
        dialogueArrowTransofrm.gameObject.SetActive(active);
    }
    /**
    * Fonction to unformat the text to have the real number of char to write fot the speaking coroutine
    **/
    string TextWithoutTextMeshProFeature(string preText) {
        //To compute the rea string of the text 
        string textWithoutTheTextMeshProFeature = "";
        //A variable to track if we are reading a Text Mesh formating or not
        bool isReading = false;
        //Iterate each chat to unformat the text
        for(int charIndex = 0; charIndex < preText.Length; charIndex++) {
            // Drops everything from '<' to the next '>', so a sprite tag becomes no visible
            // characters; e.g. "Press <b>A</b>" becomes "Press A". Tags are only restored when the
            // full text is shown.
            char charTest = preText[charIndex];
            //The char is a normal one so add it to the final string
            if(isReading == false && charTest != '<') {
                textWithoutTheTextMeshProFeature += charTest.ToString();
            }
            //The char mean we are on the end of a formatting text mesh
            else if(isReading == true && charTest == '>') {
                isReading = false;
            }
            //The char mean the start of a text mesh formatting
            else if(charTest == '<') {
                isReading = true;
            }
        }
        //Return the final string
        return textWithoutTheTextMeshProFeature;
    }
    /**
    * Update function to manage the speaking coroutine and the input to navigate the dialogue
    **/
    private void Update() {
        //Stop the prevention input
        if(clickPressed == true && (Mouse.current == null || Mouse.current.leftButton.isPressed == false) && !playerInput.actions["TutorialSubmit"].IsPressed()) {
            // Input is released only once both mouse and TutorialSubmit are up, so one held press
            // cannot skip several lines.
            clickPressed = false;
        }   
        //Check if the cross is speakinbg
        if(isSpeaking == true) {
            //Check if the text writing coroutine time is over
            if(Time.time < startTime + textWritingDuration) {
                // Starts the speaking loop only if it is not already playing, since this runs
                // every frame during writing.
                if(SoundManager.Instance.LoopingSoundPlayingByName("TutorialCross_Speak") == false){
                    SoundManager.Instance.PlaySoundLoop2D("TutorialCross_Speak");
                }
                //Make the text write character by character (Always refresh and trim the end of the text with the "..." due to the original word lenght)
                dialogueText.text = Unity.VisualScripting.StringUtility.Truncate(targetDialogueTextWithoutTextMeshExtra, (int)(targetDialogueTextWithoutTextMeshExtra.Length / (textWritingDuration / (Time.time - startTime))), "...");
                //Desactivate the input hint
                SetArrowActive(false);
            }
            else {
                // Writing time is over: the full text with its TextMeshPro tags replaces the plain
                // one.
                SoundManager.Instance.StopSoundLoop2D("TutorialCross_Speak");
                //Activate the input hint
                SetArrowActive(true);
                //Set the dialogue text
                dialogueText.text = targetDialogueText;
                //Check if the click is pressed and launch the next dialogue if it is
                if(((Mouse.current != null && Mouse.current.leftButton.isPressed) || playerInput.actions["TutorialSubmit"].IsPressed()) && clickPressed == false) {
                    // Marks the press as used before advancing so the same held click is ignored
                    // by the next line.
                    clickPressed = true;
                    LoadTutorialStep();
                }
            }
        }
        //Set the dialogue empty to a player can't see the text white if not speaking
        else {
            // Cleared every frame while not speaking so no old line shows when the box reappears.
            dialogueText.text = string.Empty;
        }
    }
}
