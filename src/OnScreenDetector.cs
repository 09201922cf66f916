/*
 * Reports when UI elements enter or leave a region, using 2D trigger physics. BecomeObserver gives
 * a RectTransform a trigger collider, a gravity-free dynamic Rigidbody2D and an OnScreenObserver.
 * OnScreenDetector sizes its own BoxCollider2D to its rect plus padding and notifies any observer
 * it overlaps.
 */
using UnityEngine;

public class OnScreenObserver : MonoBehaviour {

    public System.Action OnEnteredScreen, OnExitedScreen;

    public void EnteredScreen() {
        if (OnEnteredScreen != null) OnEnteredScreen();
    }

    public void ExitedScreen() {
        if (OnExitedScreen != null) OnExitedScreen();
    }
}

public class OnScreenDetector : MonoBehaviour {

    [SerializeField] private Vector2 padding;
    [SerializeField] private Vector2 offset;

    void Start() {
        // Requires a BoxCollider2D and a RectTransform on this object. The size is set only once,
        // so later rect changes are not picked up.
        BoxCollider2D collider2D = GetComponent<BoxCollider2D>();
        RectTransform rectTransform = GetComponent<RectTransform>();
        collider2D.size = rectTransform.rect.size + padding;
        collider2D.offset = offset;
    }

    void OnTriggerEnter2D(Collider2D other) {
        OnScreenObserver observer = other.gameObject.GetComponent<OnScreenObserver>();
        if (observer != null) {
            observer.EnteredScreen();
        }
    }

    void OnTriggerExit2D(Collider2D other) {
        OnScreenObserver observer = other.gameObject.GetComponent<OnScreenObserver>();
        if (observer != null) {
            observer.ExitedScreen();
        }
    }

    public static void BecomeObserver(RectTransform other) {
        BoxCollider2D collider = other.gameObject.AddComponent<BoxCollider2D>();
        collider.isTrigger = true;
        collider.size = other.rect.size;

        // Unity needs a dynamic body on one side to raise trigger callbacks, and zero gravity
        // keeps the body from falling.
        Rigidbody2D rigidbody2D = other.gameObject.AddComponent<Rigidbody2D>();
        rigidbody2D.bodyType = RigidbodyType2D.Dynamic;
        rigidbody2D.gravityScale = 0;

        other.gameObject.AddComponent<OnScreenObserver>();
    }

}
