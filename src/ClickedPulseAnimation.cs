/*
 * Produces click ripples on UI. Start adds a PulsePool to this GameObject and fills it with
 * PoolSize copies of WaveObject. CreateWave takes a free copy, places it at the pointer and plays
 * its EasyTween animation, while CreateChildWave replays a fixed ClickedRound child instead.
 * UiHitted finds the UI object under the pointer.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ClickedPulseAnimation : MonoBehaviour {
    public GameObject WaveObject; 
    public int PoolSize;

    private PulsePool pool;

    void Start()
    {
        pool = gameObject.AddComponent<PulsePool>();
        pool.CreatePool(WaveObject, PoolSize);
    }

    public void CreateWave(Transform Parent)
    {
        GameObject wave = pool.GetObject();
        // GetObject returns null when every pooled copy is active, and then no ripple is made.
        if (wave)
        {
            Vector2 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition); // mouse position

            Vector2 localPos = transform.worldToLocalMatrix.MultiplyPoint(mousePos); // mousePos to RectTransform
            Vector2 localParentPos = transform.parent.transform.worldToLocalMatrix.MultiplyPoint(mousePos); // mousePos to RectTransform

            Debug.Log("Input.mousePosition: " + Input.mousePosition);
            Debug.Log("mousePos.x: " + localPos.x);
            Debug.Log("mousePos.y: " + localPos.y);
            
            wave.GetComponent<RectTransform>().localPosition = localPos;

            wave.transform.SetParent(this.transform);
            
            wave.GetComponent<EasyTween>().OpenCloseObjectAnimation();
        }
    }

    public void CreateChildWave(Transform Parent) {
        GameObject wave = transform.Find("ClickedRound").gameObject;
        if (wave) {
            Vector2 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition); // mouse position

            Vector2 localPos = transform.worldToLocalMatrix.MultiplyPoint(mousePos); // mousePos to RectTransform

            wave.GetComponent<RectTransform>().localPosition = localPos;
            wave.GetComponent<EasyTween>().OpenCloseObjectAnimation();
        }
    }

    public GameObject UiHitted() {
        PointerEventData pe = new PointerEventData(EventSystem.current);
        pe.position = Input.mousePosition;
        List<RaycastResult> hits = new List<RaycastResult>();
        // RaycastAll sorts hits nearest first, so the loop returns the topmost match.
        EventSystem.current.RaycastAll(pe, hits);

        // A hit counts only if the same GameObject has both a Button and a Mask; other hits, even
        // ones above it, are skipped, and null means none matched.
        for (int i = 0; i < hits.Count; i++) {
            if (hits[i].gameObject.GetComponent<Button>()) {
                if (hits[i].gameObject.GetComponent<Mask>()) {
                    return hits[i].gameObject;
                }
            }
        }

        return null;
    }
}
