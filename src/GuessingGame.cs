/*
 * Runs a "guess the colour" round on the slime. Init picks a correct colour and a clearly
 * different decoy from a hidden palette, puts them on the buttons, and swaps the slime's material
 * for a readable 256x256 mask texture. A button press reaches OnGuessMade, which locks the
 * buttons, spends one guess and starts GuessSlimeAnimation. That coroutine lets the player stir
 * the slime to paint over the mask, then runs an automatic spiral that fades in the correct hue
 * and reveals the result panel. Guesses refill one per GUESS_MINUTES up to GUESS_COUNT, and the
 * count and refill clock live in PlayerPrefs. OnGuessCancel or OnGuessDone clears isGuessActive,
 * which also ends the animation loop on its next frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using Lean;

public class GuessingGame : MonoBehaviour {
    private Slimer slimer;
    private GameObject MainPanel;
    private GameObject StirExamplePanel;
    private Transform GuessColorOptions;
    private Slider ProgressSlider;

    /// <summary>
    /// True from a completed Init until OnGuessFinalize; GuessSlimeAnimation polls it every frame
    /// and stops as soon as it turns false.
    /// </summary>
    private bool isGuessActive = false;
    /// <summary>
    /// Holds "init" until a button is pressed, then "correct" or "wrong"; it is sent with the
    /// cancel or done analytics event.
    /// </summary>
    private string guessStatus;
    /// <summary>
    /// GUESS_MINUTES is the refill period for one guess and GUESS_COUNT the most guesses that can
    /// be stored.
    /// </summary>
    const int GUESS_MINUTES = 20;
    const int GUESS_COUNT = 2;

    /// <summary>
    /// Both panels start hidden; GuessColorOptions only supplies palette colours and names and is
    /// never shown by this class.
    /// </summary>
    void Awake() {
        Transform tx = GameObject.Find("Canvas").transform;
        MainPanel = GameUtils.FindDeepChild(tx, "GuessPanel").gameObject;
        MainPanel.SetActive(false);
        
        GuessColorOptions = GameUtils.FindDeepChild(tx, "GuessColorOptions");
        GuessColorOptions.gameObject.SetActive(false);
        
        ProgressSlider = GameUtils.FindDeepChild(MainPanel, "ProgressSlider").GetComponent<Slider>();
        StirExamplePanel = GameUtils.FindDeepChild(MainPanel, "StirExamplePanel");
    }

    void Start() {
        slimer = GetComponent<Slimer>();
    }

    public void Init() {
        guessStatus = "init";
        slimer.EnableSlimeGraphics();
        string[] slime_choices = { "__guess" };
        AppTimer.Instance.Start(TimerSection.challengeTime);
        
        int correctIndex = UnityEngine.Random.Range(0, GuessColorOptions.childCount);
        // The decoy is drawn from childCount-3 slots and shifted past the correct option and its
        // neighbours, treating the palette as a ring so the first and last count as adjacent. With
        // 8 options and correct 3, guessIndex 0..4 keeps 0 and 1 and turns 2..4 into 5..7, so 2, 3
        // and 4 are never used; correct 7 gives 1..5 and correct 0 gives 2..6. The indices stay in
        // range when there are at least four options.
        int guessIndex = UnityEngine.Random.Range(0, GuessColorOptions.childCount - 3);
        if (correctIndex == GuessColorOptions.childCount - 1) {
            guessIndex++;
        } else if (correctIndex == 0) {
            guessIndex += 2;
        } else if (guessIndex >= correctIndex - 1) {
            guessIndex += 3;
        }

        Image imageCorrect = GuessColorOptions.GetChild(correctIndex).GetComponent<Image>();
        Image imageGuess = GuessColorOptions.GetChild(guessIndex).GetComponent<Image>();
        
        Transform GuessColors = GameUtils.FindDeepChild(MainPanel, "GuessColors").transform;
        // randomUI is 0 or 1, so the correct colour goes on the child at index 0 or 1 and every
        // other button shows the decoy.
        int randomUI = UnityEngine.Random.Range(0, 2);

        for (int i = 0; i < GuessColors.childCount; i++) {
            Button childBtn = GuessColors.GetChild(i).GetComponent<Button>();
            if (childBtn == null) {
                continue;
            }
            // Init runs again for each round; removing the old listeners keeps a press from also
            // firing earlier rounds' handlers.
            childBtn.onClick.RemoveAllListeners();

            // imageOption is declared inside the loop, so each lambda captures its own button's
            // image while all of them share imageCorrect.
            Image imageOption = (i == randomUI) ? imageCorrect : imageGuess;
            childBtn.interactable = true;
            childBtn.onClick.AddListener(() => {
                OnGuessMade(imageCorrect, imageOption);
            });
            GameUtils.FindDeepChild(childBtn.transform, "Color").GetComponent<Image>().color = imageOption.color;
            GameUtils.FindDeepChild(childBtn.transform, "Text").GetComponent<Text>().text = imageOption.name;
        }

        // slime_choices has a single entry, so this always selects "__guess".
        slimer.ChangeSlime(slime_choices[UnityEngine.Random.Range(0, slime_choices.Length)]);
        
        var slimeRenderer = GetComponent<Renderer>();
        // If any of these checks fails, Init logs and returns with the timer already started, the
        // panel hidden and isGuessActive still false.
        if (slimeRenderer.materials.Length != 1) {
            Debug.LogError("Expected material count is 1");
            return;
        }
        if (slimeRenderer.material.mainTexture == null) {
            Debug.LogError("Missing texture");
            return;
        }
        if (slimeRenderer.material.mainTexture.width != 512 || slimeRenderer.material.mainTexture.height != 512) {
            Debug.LogError("Expected main texture dimensions are 512x512");
            return;
        }

        // Create a new material using the same texture.
        var maskMaterial = UnityEngine.Object.Instantiate(slimeRenderer.material);
        maskMaterial.name = "GuessMaterial";
        // Render queue 2450 is Unity's AlphaTest queue, matching the TransparentCutout tag. Offset
        // and scale are reset so the mask covers the whole UV range whatever tiling the copied
        // material had.
        maskMaterial.SetOverrideTag("RenderType", "TransparentCutout");
        maskMaterial.renderQueue = 2450;
        maskMaterial.mainTextureOffset = Vector2.zero;
        maskMaterial.mainTextureScale = Vector2.one;

        // The mask is made readable and shrunk to 256x256 because GuessSlimeAnimation reads and
        // rewrites its pixels each frame and indexes them against a 256x256 copy of the target
        // colour.
        var userMask = GameUtils.TextureToReadable(Resources.Load<Texture>("Textures/GuessTheColor"));
        userMask.name = "__user";
        TextureScaler.scale(userMask, 256, 256, false, false, FilterMode.Trilinear); // convert to 256x256
        maskMaterial.mainTexture = userMask;
        slimeRenderer.material = maskMaterial;

        slimer.Bowl.SetActive(true);
        Application.targetFrameRate = 30;
        isGuessActive = true;
        slimer.DisableMainUI();
        // Doubling the orthographic size shows twice as much of the scene vertically for the
        // round.
        slimer.MainCamera.orthographicSize = slimer.initialCameraSize * 2;
        MainPanel.SetActive(true);

        GameUtils.FindDeepChild(MainPanel, "GuessColorStartPanel").SetActive(true);
        GameUtils.FindDeepChild(MainPanel, "StirSlimePanel").SetActive(false);
        GameUtils.FindDeepChild(MainPanel, "GuessCorrectPanel").SetActive(false);
        GameUtils.FindDeepChild(MainPanel, "GuessWrongPanel").SetActive(false);

        // LastGuessTime passes UtcNow as its fallback, so with no stored time this reports roughly
        // zero minutes.
        TimeSpan elapsed = DateTime.UtcNow.Subtract(LastGuessTime);
        Slimer.AnalyticsEvent("GuessStart", new Dictionary<string, System.Object>{
            { "MinutesSinceLast", elapsed.TotalMinutes }
        });
    }

    /// <summary>
    /// Disabling every button first limits a round to one guess and one charge. The result rests on
    /// exact equality of the two hues, so it is "correct" when the pressed button carries the
    /// correct option, or when two palette colours yield the same hue.
    /// </summary>
    public void OnGuessMade(Image imageCorrect, Image imageGuess) {
        Transform GuessColors = GameUtils.FindDeepChild(MainPanel, "GuessColors").transform;
        for (int i = 0; i < GuessColors.childCount; i++) {
            Button childBtn = GuessColors.GetChild(i).GetComponent<Button>();
            if (childBtn == null) {
                continue;
            }
            childBtn.interactable = false;
        }

        GameUtils.FindDeepChild(MainPanel, "GuessedColor").GetComponent<Image>().color = imageGuess.color;

        float hue = GameUtils.GetColorHue(imageCorrect.color);
        float guessHue = GameUtils.GetColorHue(imageGuess.color);

        guessStatus = (hue == guessHue) ? "correct" : "wrong";
        // The guess is charged before the animation starts, so cancelling during the stir still
        // uses it up.
        ChargeGuess();
        StartCoroutine(GuessSlimeAnimation(hue, guessHue));
    }

    /// <summary>
    /// The stored count defaults to GUESS_COUNT when absent, and the setter clamps to
    /// 0..GUESS_COUNT, so crediting a full count or charging at zero leaves it unchanged.
    /// </summary>
    private int AvailableGuesses {
        get {
            return PlayerPrefs.GetInt("GuessAvailableCount", GUESS_COUNT);
        }
        set {
            PlayerPrefs.SetInt("GuessAvailableCount", Mathf.Clamp(value, 0, GUESS_COUNT));
        }
    }

    /// <summary>
    /// Start of the current refill period; GetAvailableGuessCount moves it forward in GUESS_MINUTES
    /// steps.
    /// </summary>
    private DateTime LastGuessTime {
        get {
            return GameUtils.GetPrefsDate("LastChallengeTime", DateTime.UtcNow);
        }
        set {
            GameUtils.SetPrefsDate("LastChallengeTime", value);
        }
    }

    /// <summary>
    /// Adds one guess per whole GUESS_MINUTES since LastGuessTime and moves LastGuessTime forward
    /// by the same step, so leftover minutes carry into the next period; once full it stops moving.
    /// Example: 0 guesses and a last time 50 minutes ago gives 1 guess with 30 minutes left over,
    /// then 2 with 10, and the loop ends. It writes PlayerPrefs as a side effect.
    /// </summary>
    public int GetAvailableGuessCount() {
        DateTime now = DateTime.UtcNow;
        int elapsedMinutes = (int)(now - LastGuessTime).TotalMinutes;
        while (elapsedMinutes >= GUESS_MINUTES && AvailableGuesses < GUESS_COUNT) {
            AvailableGuesses++;
            LastGuessTime = LastGuessTime.AddMinutes(GUESS_MINUTES);
            elapsedMinutes -= GUESS_MINUTES;
        }
        return AvailableGuesses;
    }

    public int GetSecondsToNextGuess() {
        // Seconds left in the current period, clamped to 0..1200: a LastGuessTime 5 minutes ago
        // gives -300 + 1200 = 900, and anything older than 20 minutes gives 0. It does no refill
        // itself.
        return Mathf.Clamp((int)(LastGuessTime - DateTime.UtcNow).TotalSeconds + GUESS_MINUTES * 60, 0, GUESS_MINUTES * 60);
    }

    public void CreditGuess() {
        AvailableGuesses++;
    }

    private void ChargeGuess() {
        // The refill runs first so earned guesses are counted and LastGuessTime is current before
        // one guess is taken. With 900 seconds left, the new time is now minus 300 seconds, the
        // same point as before to the whole second.
        int available = GetAvailableGuessCount();
        AvailableGuesses = available - 1;
        // If a refill was already running it keeps its countdown; charging from a full count
        // starts the period from now.
        LastGuessTime = (available >= GUESS_COUNT) ? DateTime.UtcNow : DateTime.UtcNow.AddSeconds(GetSecondsToNextGuess() - GUESS_MINUTES * 60);
    }

    /// <summary>
    /// Called once, on the first spiral frame; it swaps the stir panel for the matching result
    /// panel using the same hue test as OnGuessMade.
    /// </summary>
    public void OnGuessDiscovered(float hue, float guessHue) {
        GameUtils.FindDeepChild(MainPanel, "StirSlimePanel").SetActive(false);
        if (hue == guessHue) {
            GameUtils.FindDeepChild(MainPanel, "GuessCorrectPanel").SetActive(true);
        } else {
            GameUtils.FindDeepChild(MainPanel, "GuessWrongPanel").SetActive(true);
        }
    }

    public void OnGuessCancel() {
        OnGuessFinalize();
        // guessStatus is still "init" here when the round is cancelled before any button press.
        Slimer.AnalyticsEvent("GuessCancel", new Dictionary<string, System.Object>{
            { "guessStatus", guessStatus },
        });
    }

    public void OnGuessDone() {
        OnGuessFinalize();
        Slimer.AnalyticsEvent("GuessDone", new Dictionary<string, System.Object>{
            { "guessStatus", guessStatus },
        });
    }

    void OnGuessFinalize() {
        // Clearing isGuessActive ends GuessSlimeAnimation's loop on its next frame, and its
        // finally block then restores the slime settings.
        isGuessActive = false;
        MainPanel.SetActive(false);
        slimer.Bowl.SetActive(false);
        slimer.FunShow();
    }

    IEnumerator GuessSlimeAnimation(float hue, float guessHue) {
        // The three settings are saved so the finally block can put them back after stirring
        // loosens them.
        float tmpRelativeMovementConstraint = slimer.relativeMovementConstraint;
        float tmpPhysicsSpeed = slimer.physicsSpeed;
        bool tmpFixedDuringSwipe = slimer.isFixedDuringSwipe;
        try {
            slimer.relativeMovementConstraint = 0.04f;
            slimer.isFixedDuringSwipe = false;
            slimer.physicsSpeed = Mathf.Max(tmpPhysicsSpeed, 0.38f);

            GameUtils.FindDeepChild(MainPanel, "StirSlimePanel").SetActive(true);
            GameUtils.FindDeepChild(MainPanel, "GuessColorStartPanel").SetActive(false);
            ProgressSlider.value = 0;
            StirExamplePanel.SetActive(true);

            // create final texture reference
            Texture2D finalTx = new Texture2D(512, 512, TextureFormat.ARGB32, false);
            var finalPixels = new Color[slimer.defaultHSVs.Length];
            slimer.ChangeArrayHueSaturation(finalPixels, hue, 0f, 0f);
            finalTx.SetPixels(finalPixels);
            TextureScaler.scale(finalTx, 256, 256, false, false, FilterMode.Trilinear);
            finalPixels = finalTx.GetPixels();
            Destroy(finalTx);

            Renderer rend = GetComponent<Renderer>();
            // The cast relies on Init having put a Texture2D mask on the material; its pixels are
            // read once, edited in place and re-uploaded on each painted frame.
            Texture2D guessTx = (Texture2D)rend.material.mainTexture;
            Color[] pixels = guessTx.GetPixels();
            int txWidth = guessTx.width;
            int txHeight = guessTx.height;

            // progress counts seconds of active stirring and only grows on frames with a moving
            // finger, except past 0.9 of 15 seconds (13.5), when it grows every frame. Once it
            // reaches 16, a synthetic finger traces the spiral for MAX_SPIRAL_FRAMES frames, which
            // is also when the loop exits.
            float progress = 0;
            int frame = 0;
            float MAX_SPIRAL_FRAMES = 145;
            float INIT_DURATION = 5; // slow erase with nice animation
            float FADE_DURATION = 10; // fade-out complete exposure

            // max radius for each touch position
            int RADIUS = 25;
            // faded pixels radius is 60% of the original radius
            int FADE_RADIUS = (int)(RADIUS * 0.6f);
            // With RADIUS 25 and SQR_FADE_RADIUS 225, sqr exceeds 225 only within 20 pixels of the
            // touch, so those pixels get full weight and the 20..25 ring tapers to zero.
            int SQR_FADE_RADIUS = FADE_RADIUS * FADE_RADIUS;

            while (frame < MAX_SPIRAL_FRAMES) {
                if (!isGuessActive) {
                    break; // if the guess was canceled, just quit the process
                }

                // While slimer.IsEditorKey accepts LeftShift, each frame adds 5 seconds to skip
                // the stirring.
                if (slimer.IsEditorKey(KeyCode.LeftShift)) {
                    progress += 5f;
                }

                LeanFinger finger = null;

                if (progress < INIT_DURATION + FADE_DURATION + 1) {
                    // observe fingers only in the beginning
                    if (LeanTouch.Fingers.Count > 0 && !LeanTouch.Fingers[0].StartedOverGui) {
                        finger = LeanTouch.Fingers[0];
                        // A finger that did not move this frame is dropped, so holding still does
                        // not advance progress.
                        if (finger.DeltaScreenPosition.magnitude == 0) {
                            finger = null;
                        }
                    }
                } else if (frame < MAX_SPIRAL_FRAMES) {
                    // stop timer and start FadeInGuess animation
                    if (frame == 0) {
                        // frame is 0 here only on the first spiral frame, so the result panel is
                        // shown once.
                        OnGuessDiscovered(hue, guessHue);
                    }
                    finger = new LeanFinger();
                    var framesLeft = MAX_SPIRAL_FRAMES - 1 - frame;
                    // framesLeft counts down from 144 to 0, so the point spirals from half the screen
                    // width into the centre over 8 turns.
                    float distance = Mathf.Pow(framesLeft / MAX_SPIRAL_FRAMES, 0.7f) * Screen.width * 0.5f;
                    float angle = Mathf.Pow(framesLeft / MAX_SPIRAL_FRAMES, 0.3f) * 8 * Mathf.PI * 2;
                    finger.ScreenPosition = new Vector2(Screen.width / 2f + Mathf.Cos(angle) * distance, Screen.height / 2f + Mathf.Sin(angle) * distance);
                    // Incrementing before the painting code means frame is above 0 there for every
                    // spiral frame and stays 0 throughout stirring.
                    frame++;
                }

                if (finger != null) {
                    StirExamplePanel.SetActive(false);
                    
                    // distance of the slime surface from Camera
                    float distanceToCamera = Vector3.Distance(transform.position, Camera.main.transform.position);

                    Vector3 lfPosition = transform.InverseTransformPoint(finger.GetWorldPosition(distanceToCamera));
                    lfPosition.z = 0; // force 2d springs
                    // These normalise the touch into the mesh bounds, 0 at the minimum and 1 at
                    // the maximum, and they fall outside that range when the touch is off the
                    // slime.
                    float xlerp = (lfPosition.x - slimer.mesh.bounds.min.x) / slimer.mesh.bounds.size.x;
                    float ylerp = (lfPosition.y - slimer.mesh.bounds.min.y) / slimer.mesh.bounds.size.y;
                    // Only spiral frames push the slime grid.
                    if (frame > 0) {
                        Vector3 diff = new Vector3(xlerp - 0.5f, ylerp - 0.5f, 1.2f) * 0.3f;
                        // 3x3 influence around touch position
                        int ix = Mathf.Clamp(Mathf.RoundToInt(xlerp * (slimer.xmax - 1)), 1, slimer.xmax - 2);
                        int iy = Mathf.Clamp(Mathf.RoundToInt(ylerp * (slimer.ymax - 1)), 1, slimer.ymax - 2);
                        for (int j = -1; j <= 1; j++) {
                            for (int i = -1; i <= 1; i++) {
                                slimer.vecData[slimer.vi(ix + i, iy + j)].velocity -= diff / (1 + Mathf.Sqrt(i * i + j * j));
                            }
                        }
                    }

                    int xpos = Mathf.RoundToInt((txWidth - 1) * xlerp);
                    int ypos = Mathf.RoundToInt((txHeight - 1) * ylerp);
                    Vector3 dragVector = finger.GetDeltaWorldPosition(0f).normalized * 4;
                    dragVector.z = 0;
                    
                    // Nothing is painted during the first INIT_DURATION seconds of stirring.
                    if (progress > INIT_DURATION) {
                        // The ranges are cut to the texture, so touches near or past an edge paint
                        // only pixels that exist.
                        int xend = Mathf.Min(txWidth, xpos + RADIUS + 1);
                        int yend = Mathf.Min(txHeight, ypos + RADIUS + 1);
                        for (int x = Mathf.Max(0, xpos - RADIUS); x < xend; x++) {
                            for (int y = Mathf.Max(0, ypos - RADIUS); y < yend; y++) {
                                int sqr = RADIUS*RADIUS - (x-xpos)*(x-xpos) - (y-ypos)*(y-ypos);
                                if (sqr < 0) {
                                    continue;
                                }

                                int index = x + y * txWidth;

                                // determine blend factor for hue fade-in
                                float factor;
                                if (frame == 0) {
                                    // In stirring frames the ring weight tops out at 0.6, so edges
                                    // blend more softly than during the spiral.
                                    factor = sqr > SQR_FADE_RADIUS ? 1f : (0.6f * sqr / SQR_FADE_RADIUS);
                                } else {
                                    // during fade-out, set higher fade-in factor to all pixels
                                    factor = sqr > SQR_FADE_RADIUS ? 1f : (sqr / (float)SQR_FADE_RADIUS);
                                }

                                // brightness stays 0 until progress passes about 13.33 and reaches
                                // 1 at 15; at progress 14 it is 0.9 * 6 - 5 = 0.4.
                                float brightness = Mathf.Max(0, Mathf.Clamp((progress - INIT_DURATION) / FADE_DURATION, 0, 1) * 6 - 5);

                                // animate accumulation
                                pixels[index].r = pixels[index].r * (1 - factor) + (1 - (1 - finalPixels[index].r) * brightness) * factor;
                                pixels[index].g = pixels[index].g * (1 - factor) + (1 - (1 - finalPixels[index].g) * brightness) * factor;
                                pixels[index].b = pixels[index].b * (1 - factor) + (1 - (1 - finalPixels[index].b) * brightness) * factor;
                            }
                        }
                    }

                    progress += Time.deltaTime;
                    guessTx.SetPixels(pixels);
                    guessTx.Apply();
                } else if (progress / (INIT_DURATION + FADE_DURATION) > 0.9f) {
                    // spiral animation is at the end
                    progress += Time.deltaTime;
                }

                // The slider shows progress against INIT_DURATION + FADE_DURATION, 15 seconds.
                ProgressSlider.value = progress / (INIT_DURATION + FADE_DURATION);
                yield return null;
            }
        } finally {
            // This runs when the loop finishes or breaks on cancel, restoring the saved settings
            // and calling slimer.DisableFingers.
            slimer.relativeMovementConstraint = tmpRelativeMovementConstraint;
            slimer.isFixedDuringSwipe = tmpFixedDuringSwipe;
            slimer.physicsSpeed = tmpPhysicsSpeed;
            slimer.DisableFingers();
        }
    }
}
