/*
 * Routes a back click by AppContext.currentScene: LaunchView and SelectView show the end canvas,
 * GameView calls GameController.EndScreen, and any other scene is ignored.
 */
using UnityEngine.EventSystems;
using UnityEngine;

public class BackButton : MonoBehaviour, IPointerClickHandler {
    public void OnPointerClick(PointerEventData eventData) {
       if ( AppContext.currentScene.Equals("LaunchView")
          || AppContext.currentScene.Equals("SelectView")) {
            GameObject.Find("EndCanvas").GetComponent<EndCanvasController>().Show();

        } else if (AppContext.currentScene.Equals("GameView") ) {
            GameObject.Find("GameController").GetComponent<GameController> ().EndScreen ();

        }
    }
}
