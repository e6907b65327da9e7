using UnityEngine;

// handles input for each menu item that has a click script attached
public class MenuHandler : MonoBehaviour {

    private void OnClick() {
        // resume button
        if (UICamera.selectedObject.name.ToLower().Contains("resume")) {
            GameBrain.instance.togglePause();
        }

        // exit button
        if (UICamera.selectedObject.name.ToLower().Contains("exit")) {
            Application.Quit();
        }
    }
}
