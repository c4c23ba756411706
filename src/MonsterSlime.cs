/*
 * Turns the slime into a monster with two eyes and a mouth that reacts to touch with sounds. Init
 * swaps the slime, clones the hidden eye and mouth templates onto grid nodes of the slime, and
 * starts RunAnimation on the Slimer component. That coroutine checks fingers every frame and plays
 * a stretch, ouch or yawn sound, opening the mouth only when a sound actually starts. OnClose
 * clears isActive, which ends the loop on its next frame, and returns to the saved slime.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using Lean;

public class MonsterSlime: MonoBehaviour {
    private Slimer slimer;
    private bool isActive = false;

    private GameObject MainPanel;
    
    private GameObject MonsterEye;
    private GameObject MonsterMouth;
    private GameObject Eye1;
    private GameObject Eye2;
    private GameObject Mouth;
    private float paintHue;

    public AudioSource audioStretch;
    public AudioSource audioYawn;
    public AudioSource audioOuch;

    void Awake() {
        Transform tx = GameObject.Find("Canvas").transform;
        // The eye and mouth templates are found by name and hidden; Clone makes visible copies of
        // them.
        MonsterEye = GameObject.Find("MonsterEye");
        MonsterEye.SetActive(false);
        MonsterMouth = GameObject.Find("MonsterMouth");
        MonsterMouth.SetActive(false);
        MainPanel = GameUtils.FindDeepChild(tx, "MonsterPanel").gameObject;
        MainPanel.SetActive(false);
    }

    void Start() {
        slimer = GetComponent<Slimer>();
    }

    public void Init() {
        Application.targetFrameRate = 30;
        slimer.EnableSlimeGraphics();
        slimer.ChangeSlime("__monster");
        CreateChildObjects();
        slimer.DisableMainUI();
        isActive = true;
        MainPanel.SetActive(true);
        
        // The coroutine is started on slimer, so it belongs to the Slimer component rather than
        // this one.
        slimer.StartCoroutine(RunAnimation());
    }

    public void OnClose() {
        isActive = false;
        MainPanel.SetActive(false);
        slimer.ChangeToSavedSlime();
    }

    IEnumerator RunAnimation() {

        float lastTouch = Time.time;
        try {
            while (isActive) {
                bool isStretch = false;
                bool isTap = false;
                bool isYawn = false;

                foreach (LeanFinger finger in LeanTouch.Fingers) {
                    if (finger.StartedOverGui) {
                        continue;
                    }

                    // A finger counts as a stretch once it is more than a fifth of the screen
                    // width from where it started. Any finger not started over the GUI also resets
                    // the idle clock.
                    if ((finger.StartScreenPosition - finger.ScreenPosition).magnitude > Screen.width * 0.2f) {
                        isStretch = true;
                    }

                    if (finger.Tap) {
                        isTap = true;
                    }

                    lastTouch = Time.time;
                }

                if (Time.time - lastTouch > 5) {
                    isYawn = true; // yawn every 5s
                }

                // play sound with mouth open
                if (isStretch && PlayAudio(audioStretch)) {
                    Mouth.GetComponent<Animator>().SetTrigger("Open");
                }
                if (isTap && PlayAudio(audioOuch)) {
                    Mouth.GetComponent<Animator>().SetTrigger("Open");
                }
                if (isYawn) {
                    // The idle clock resets even when the yawn clip is still playing, so the next
                    // yawn check comes 5 seconds later.
                    lastTouch = Time.time;
                    if (PlayAudio(audioYawn)) {
                        Mouth.GetComponent<Animator>().SetTrigger("Open");
                    }
                }

                yield return null;
            }
        } finally {
            slimer.DisableFingers();
        }
    }

    /// <summary>
    /// Returns false while that source is still playing, so a held stretch neither restarts its
    /// clip nor re-triggers the mouth each frame. Each new play gets a random pitch between 1.4 and
    /// 1.8.
    /// </summary>
    bool PlayAudio(AudioSource audio) {
        if (!audio.isPlaying) {
            audio.pitch = UnityEngine.Random.Range(1.4f, 1.8f);
            audio.Play();
            return true;
        }
        return false;
    }

    public void CreateChildObjects() {
        // Old children are destroyed and the list cleared first, so repeated Init calls do not
        // stack eyes and mouths.
        if (slimer.children != null) {
            foreach (var c in slimer.children) {
                c.Destroy();
            }
            slimer.children.Clear();
        }
        var childs = new List<ChildSlime>(3);

        // The eyes sit a tenth of the grid width either side of the middle column on row ymax/3,
        // and the mouth sits on the middle column at row ymax/4. The second eye is rotated 180
        // degrees.
        int vecIndex1 = slimer.vi(slimer.xmid + slimer.xmax / 10, slimer.ymax / 3);
        int vecIndex2 = slimer.vi(slimer.xmid - slimer.xmax / 10, slimer.ymax / 3);
        int vecIndex3 = slimer.vi(slimer.xmid, slimer.ymax / 4);
        Eye1 = Clone(MonsterEye);
        Eye2 = Clone(MonsterEye);
        Mouth = Clone(MonsterMouth);
        childs.Add(CreateChild(Eye1, vecIndex1, 1.0f, -0.7f, 0f));
        childs.Add(CreateChild(Eye2, vecIndex2, 1.0f, -0.8f, 180f));
        childs.Add(CreateChild(Mouth, vecIndex3, 1.0f, -0.52f, 0f));
        slimer.children = childs;

        Resources.UnloadUnusedAssets();
    }

    private ChildSlime CreateChild(GameObject obj, int ix, float scale, float zdelta, float zrotation) {
        ChildSlime c = new ChildSlime(obj, ix, slimer.xmax, scale, false, zdelta, zrotation);
        // Each new child is updated once with slimer.newPos as soon as it is made.
        c.Update(slimer.newPos);
        return c;
    }

    GameObject Clone(GameObject obj) {
        GameObject copy = UnityEngine.Object.Instantiate(obj, slimer.SlimeChildren.transform);
        copy.SetActive(true);
        return copy;
    }
}
