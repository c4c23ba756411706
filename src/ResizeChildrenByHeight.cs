/* Script to make square graphics responsive. */

using UnityEngine;


/// <summary>
/// Runs in edit mode as well, so layout updates in the editor view.
/// </summary>
[ExecuteInEditMode()]
public class ResizeChildrenByHeight : MonoBehaviour {
    
    private RectTransform rt;
    private Rect rect;

    // Start is called before the first frame update
    void Start() {
        this.rt = GetComponent<RectTransform>();
        this.rect = Rect.zero;
    }

    // Update is called once per frame
    void Update() {    
        // Sizes are only rewritten when the rect changes; Rect.zero at start forces the first
        // pass.
        if (this.rt.rect != this.rect) {
            this.rect = this.rt.rect;
            foreach (Transform child in transform) {
                RectTransform crt = child.GetComponent<RectTransform>();
                // Each child becomes a square with side equal to this rect's height, and every
                // child must have a RectTransform.
                crt.sizeDelta = new Vector2(rect.height, rect.height);
            }
        }
    }
}
